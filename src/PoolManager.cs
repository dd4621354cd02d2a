/*
 * Keeps one SubPool per full name in a dictionary and routes requests to it. Spawn creates a pool
 * for a name on first use and asks it for an object, UnSpawn searches the pools for the one that
 * contains the given object, and UnSpawnAll returns objects for every pool or for one named pool.
 * Pools are never removed once created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DigitalColoring
{
    /// <summary>
    /// 对象池管理器
    /// </summary>
    public class PoolManager : BaseManager {
        /// <summary>
        /// 所有具体对象池的集合
        /// </summary>
        private Dictionary<string, SubPool> allPools;

        public PoolManager(GlobalControl globalControl) : base(globalControl)
        {
            //实例化该集合
            allPools = new Dictionary<string, SubPool>();
        }

        public override void Awake() {
            base.Awake();
        }

        public override void Start() {
            base.Start();
        }

        public override void Update() {
            base.Update();
        }
        
        /// <summary>
        /// 具体对象池对象生成方法
        /// </summary>
        public GameObject Spawn(string fullName, Transform parent = null)
        {
            SubPool pool = null;
            // A name seen for the first time gets a new SubPool, so Spawn accepts any name.
            if (!allPools.ContainsKey(fullName))
            {
                allPools.Add(fullName, new SubPool(fullName));
            }
            pool = allPools[fullName];
            return pool.Spawn(parent);
        }

        /// <summary>
        /// 具体对象池对象回收方法
        /// </summary>
        public void UnSpawn(GameObject go)
        {
            SubPool pool = null;
            // Linear search over all pools; the first pool whose Contains returns true receives
            // the object.
            foreach (var item in allPools.Values)
            {
                if (item.Contains(go))
                {
                    pool = item;
                    break;
                }
            }
            pool.UnSpawn(go);
        }

        /// <summary>
        /// 回收所有对象
        /// </summary>
        public void UnSpawnAll()
        {
            foreach (var item in allPools.Values)
            {
                item.UnSpawnAll();
            }
        }

        /// <summary>
        /// 回收所有对象
        /// </summary>
        public void UnSpawnAll(string fullName)
        {
            // Indexes the dictionary directly, so a name that was never passed to Spawn throws
            // KeyNotFoundException.
            allPools[fullName].UnSpawnAll();
        }
    }
}
