/*
 * Keeps reusable instances of one prefab loaded from Resources by path. Spawn hands out the first
 * inactive instance or instantiates a new one, while UnSpawn and UnSpawnAll deactivate instances
 * and move them under a holder object that each pool creates for itself. Inactivity is the only
 * marker of a free instance, so anything that deactivates a pooled object elsewhere also makes it
 * available to Spawn again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DigitalColoring
{
    public class SubPool
    {
        public string ObjFullName { get; private set; }

        private GameObject objPrefab;
        private List<GameObject> objectsList;

        private Transform defaultParent;

        public SubPool(string fullName)
        {
            this.ObjFullName = fullName;

            objPrefab = Resources.Load<GameObject>(fullName);
            if (objPrefab == null)
            {
                Debug.LogError("resources is not find:" + fullName);
            }

            objectsList = new List<GameObject>();

            // Created once per pool; idle instances are parented here so they leave the caller's
            // hierarchy.
            defaultParent = new GameObject("_defaultParent-" + fullName).transform;
        }

        public GameObject Spawn(Transform parent = null)
        {
            GameObject go = null;
            foreach (GameObject item in objectsList)
            {
                if (!item.activeSelf)
                {
                    go = item;
                    break;
                }
            }
            if (go == null)
            {
                go = Object.Instantiate(objPrefab);
                objectsList.Add(go);
            }

            // Passing false keeps the instance's local position, rotation and scale rather than
            // its world placement when it is reparented.
            go.transform.SetParent(parent ?? defaultParent, false);
            go.SetActive(true);

            return go;
        }

        public void UnSpawn(GameObject go)
        {
            // Objects this pool did not create are only logged and left untouched.
            if (!objectsList.Contains(go))
            {
                Debug.LogError("当前池不包含该对象");
                return;
            }

            go.SetActive(false);
            go.transform.SetParent(defaultParent, false);
        }

        public void UnSpawnAll()
        {
            foreach (GameObject go in objectsList)
            {
                if (!go.activeSelf)
                    continue;

                go.SetActive(false);
                go.transform.SetParent(defaultParent, false);
            }
        }

        public bool Contains(GameObject go)
        {
            return objectsList.Contains(go);
        }
    }
}
