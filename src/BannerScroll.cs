/*
 * Turns a horizontal ScrollRect into a paged banner carousel. A drag moves at most one page. A
 * coroutine jumps to a random page every five seconds while no drag is in progress. LateUpdate
 * eases horizontalNormalizedPosition toward the current page, snaps once close, and then lights
 * the matching marker under the markcontent child.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class BannerScroll : ScrollRect
    {
        private bool isSlide;
        private bool isDrag;
        /// <summary>
        /// Normalized position at drag start, compared in OnEndDrag to get the drag distance.
        /// </summary>
        private float lastHorizontalNormalizedPosition;
        private Transform markContent;
        private bool isInitMarkContent;
        private Coroutine carouselCoroutine;

        public int CurrentPage { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            CurrentPage = 0;
            horizontalNormalizedPosition = 0;
            //水平方向标记
            markContent = transform.Find("markcontent");

            if (carouselCoroutine != null)
            {
                StopCoroutine(carouselCoroutine);
                carouselCoroutine = null;
            }
            carouselCoroutine = StartCoroutine(CarouselIEnumerator());
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            isDrag = true;
            isSlide = false;
            lastHorizontalNormalizedPosition = horizontalNormalizedPosition;
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);

            // A page change needs a drag of at least a fifth of one page's span. With 5 children,
            // pages sit 0.25 apart, so the threshold is 0.05; a shorter drag keeps CurrentPage and
            // slides back. The new page is clamped to the first and last child.
            float disPlacement = horizontalNormalizedPosition - lastHorizontalNormalizedPosition;
            //0.2f代表滑动值低于就还原
            if (disPlacement > 0 && Mathf.Abs(disPlacement) >= 1f / (content.childCount - 1) * 1f / 5)
            {
                CurrentPage = Mathf.Min(CurrentPage + 1, content.childCount - 1);
            }
            else if (disPlacement < 0 && Mathf.Abs(disPlacement) >= 1f / (content.childCount - 1) * 1f / 5)
            {
                CurrentPage = Mathf.Max(CurrentPage - 1, 0);
            }
            isSlide = true;
            isDrag = false;
        }

        IEnumerator CarouselIEnumerator()
        {
            while (true)
            {
                yield return new WaitForSeconds(5f);
                // Random.Range with ints excludes the upper bound, so any child index can be
                // picked, including the current page.
                CurrentPage = Random.Range(0, content.childCount);
                isSlide = true;
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            // Dragging stops the carousel, and the first frame after a drag starts it again, so
            // the five-second wait restarts from zero.
            if (isDrag)
            {
                if (carouselCoroutine != null)
                {
                    StopCoroutine(carouselCoroutine);
                    carouselCoroutine = null;
                }
            }
            else
            {
                if (carouselCoroutine == null)
                {
                    carouselCoroutine = StartCoroutine(CarouselIEnumerator());
                }
            }

            if (isSlide)
            {
                // 目标值
                var targetHorizontalPosition = content.childCount > 1 ? (float)CurrentPage / (content.childCount - 1) : 0;//这里获取整个子物体有几个来进行计算

                // The target is the page's share of the scroll: with 5 children, page 2 maps to
                // 0.5. Each frame closes 10% of the remaining gap. Once within a tenth of a page
                // span (0.025 with 5 children), the position snaps and sliding ends.
                horizontalNormalizedPosition = Mathf.Lerp(horizontalNormalizedPosition, targetHorizontalPosition, 0.1f);

                if (Mathf.Abs(horizontalNormalizedPosition - targetHorizontalPosition) < 1f / (content.childCount - 1) / 10)
                {
                    horizontalNormalizedPosition = targetHorizontalPosition;
                    isSlide = false;

                    //更新标记点
                    foreach (Transform child in markContent.transform)
                    {
                        // Each marker's first child is its lit indicator. All indicators are
                        // turned off and only CurrentPage's is turned on, so markcontent needs at
                        // least as many children as there are pages.
                        child.GetChild(0).gameObject.SetActive(false);
                    }
                    markContent.GetChild(CurrentPage).GetChild(0).gameObject.SetActive(true);
                }
            }

            //避免第一次自动播放时，First小圆点同时频闪问题
            if (!isInitMarkContent && markContent.childCount > 0)
            {
                // Lights the starting page's marker once markers exist, before any slide has
                // finished.
                isInitMarkContent = true;
                markContent.GetChild(CurrentPage).GetChild(0).gameObject.SetActive(true);
            }
        }
    }
}
