/*
 * Shows and hides a loading overlay by toggling its own GameObject. Visibility is read from
 * activeSelf, so the panel reports itself as shown even while a parent is inactive.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class LoadingPanel : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        /// <summary>
        /// 获取窗口是否显示
        /// </summary>
        /// <returns></returns>
        public bool GetIsShowLoading()
        {
            return gameObject.activeSelf;
        }
        /// <summary>
        /// 显示界面
        /// </summary>
        public void ShowLoading()
        {
            gameObject.SetActive(true);
        }
        /// <summary>
        /// 隐藏界面
        /// </summary>
        public void HideLoading()
        {
            gameObject.SetActive(false);
        }
    }
}
