/*
 * Turns a horizontal ScrollRect into a paged swiper whose pages are the children of content. At
 * drag end, the new normalized position is compared with the one saved at drag start, and
 * CurrentPage moves by at most one. LateUpdate then eases the view toward that page every frame
 * until it snaps into place. Show resets the view to the first page.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace DigitalColoring
{
    public class HelpScroll : ScrollRect
    {
        public int CurrentPage
        {
            get;
            private set;
        }

        private bool isSlide = false;
        private float lastHorizontalNormalizedPosition = 0;

        protected override void Awake()
        {
            base.Awake();
            Text tip;
            string text = string.Empty;
            foreach (Transform item in base.content)
            {
                tip = item.GetComponentInChildren<Text>();
                text = tip.text.Trim();
            }
            tip = null;
            text = null;
        }

        /// <summary>
        /// show the first page
        /// </summary>
        public void Show()
        {
            CurrentPage = 0;
            base.horizontalNormalizedPosition = 0;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            isSlide = false;
            lastHorizontalNormalizedPosition = horizontalNormalizedPosition;
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);

            // The page-change threshold is a fifth of one page's share of the normalized range.
            // With 6 pages, one page spans 0.2, so a drag must move at least 0.04; a smaller drag
            // only re-centers on the current page.
            float deltaHorizontalNormalizedPosition = horizontalNormalizedPosition - lastHorizontalNormalizedPosition;
            //滑动偏移大于1/（总页数-1）的1/5才触发滑动
            if (deltaHorizontalNormalizedPosition > 0 && Mathf.Abs(deltaHorizontalNormalizedPosition) >= (1f / (content.childCount - 1)) * (1f / 5f))
            {
                CurrentPage = Mathf.Min(CurrentPage + 1, content.childCount - 1);
            }
            else if (deltaHorizontalNormalizedPosition < 0 && Mathf.Abs(deltaHorizontalNormalizedPosition) >= (1f / (content.childCount - 1)) * (1f / 5f))
            {
                CurrentPage = Mathf.Max(CurrentPage - 1, 0);
            }
            isSlide = true;
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (isSlide)
            {
                // Page p sits at p/(childCount-1) in normalized space. The lerp covers 10% of the
                // remaining gap per frame and snaps once the view is within a tenth of a page,
                // which is 0.02 for 6 pages.
                float target = (float)CurrentPage / (content.childCount - 1);
                horizontalNormalizedPosition = Mathf.Lerp(horizontalNormalizedPosition, target, 0.1f);
                if (Mathf.Abs(horizontalNormalizedPosition - target) < (1f / (content.childCount - 1)) / 10f)
                {
                    horizontalNormalizedPosition = target;
                    isSlide = false;
                }
            }
        }
    }
}
