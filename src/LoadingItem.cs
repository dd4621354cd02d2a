/*
 * Spinner overlay. ShowLoading activates the object and starts a coroutine that turns img_Loading
 * every frame, and HideLoading stops it and deactivates both. Awake must have run first so
 * img_Loading is found.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalColoring;
using UnityEngine;

namespace DigitalColoring
{
    public class LoadingItem : MonoBehaviour
    {
        private Transform img_Loading;

        private Coroutine showLoadingCoroutine;

        private void Awake()
        {
            img_Loading = transform.Find("img_Loading");
        }

        public void ShowLoading()
        {
            gameObject.SetActive(true);
            img_Loading.gameObject.SetActive(true);

            showLoadingCoroutine = StartCoroutine(ShowLoadingIEnumerator());
        }

        private IEnumerator ShowLoadingIEnumerator()
        {
            while (true)
            {
                // Rotates -1 degree about z each frame, so the speed follows the frame rate: 60
                // fps gives 60 degrees per second.
                img_Loading.Rotate(-Vector3.forward);
                yield return null;
            }
        }
        public void HideLoading()
        {
            // The null check lets HideLoading run safely before any ShowLoading.
            if (showLoadingCoroutine != null)
            {
                StopCoroutine(showLoadingCoroutine);
                showLoadingCoroutine = null;
            }
            img_Loading.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

    }

}
