/*
 * Extends ScrollRect so nested scroll views can share one drag: a parent scrolls along one axis,
 * and each child scrolls along the other. At drag start a child checks which axis the pointer
 * moved more along, then either keeps the drag or forwards begin, drag and end to its parent. In
 * the Normal panel mode the parent snaps to whole pages. OnEndDrag picks the next or previous
 * page, SlideToPage eases toward a page in LateUpdate, and a second ScrollRect set with
 * SetBtn_Scroll is kept at the same position and has its page button clicked. SetAsParent,
 * SetAsChildren and SetBtn_Scroll must run before dragging, because drags and LateUpdate use
 * scroll_Parent and btnScroll.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DigitalColoring
{
    public class VHScrollRect : ScrollRect
    {
        //滑动到第几个页面
        public int CurrentPage { get; private set; }

        /// <summary>
        /// Selects LateUpdate behaviour and is the value passed to the injected drag events.
        /// </summary>
        private SelectionPanelEnum panelEnum;
        private bool isParent = false;
        private Action<SelectionPanelEnum> scroll_AlbumParentDragEvent;
        /// <summary>
        /// isDrag is true between the parent's begin and end of drag; isSlide is true while easing
        /// toward CurrentPage.
        /// </summary>
        private bool isDrag = false;
        private bool isSlide = false;
        /// <summary>
        /// The parent's position at drag start, compared at drag end to decide a page change.
        /// </summary>
        private float lastHorizontalNormalizedPosition;
        private ScrollRect btnScroll;

        private bool isHorizontal;
        private VHScrollRect scroll_Parent;
        private Action<SelectionPanelEnum> scroll_AlbumChildrenDragEvent;
        /// <summary>
        /// Set at each child drag start: true keeps the drag on this view, and false forwards all
        /// three drag calls to scroll_Parent.
        /// </summary>
        private bool isSelf;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (isParent)
            {
                switch (panelEnum)
                {
                    case SelectionPanelEnum.Normal:
                        if (isSlide)
                        {
                            // The target for page p of n children is p/(n-1); with 5 children,
                            // page 2 is 0.5. Each frame closes 10% of the gap. Once within a tenth
                            // of a page (0.025 here), the position snaps exactly and sliding
                            // stops.
                            float targetPosition = (CurrentPage * 1f) / ((content.childCount - 1) * 1f);
                            horizontalNormalizedPosition = Mathf.Lerp(horizontalNormalizedPosition, targetPosition, 0.1f);
                            if (Mathf.Abs(horizontalNormalizedPosition - targetPosition) < ((1f / ((content.childCount - 1) * 1f))) / 10f)
                            {
                                horizontalNormalizedPosition = targetPosition;
                                isSlide = false;
                            }
                            // Keeps the button strip at the same normalized position as the pages.
                            btnScroll.horizontalNormalizedPosition = horizontalNormalizedPosition;
                        }
                        else
                        {
                            // Outside a slide, the parent event fires every frame unless a drag is
                            // in progress. In Themes mode it fires every frame, even during a
                            // drag.
                            if (isDrag == false && scroll_AlbumParentDragEvent != null)
                                scroll_AlbumParentDragEvent(panelEnum);
                        }
                        break;
                    case SelectionPanelEnum.Themes:
                        if (scroll_AlbumParentDragEvent != null)
                            scroll_AlbumParentDragEvent(panelEnum);
                        break;
                    case SelectionPanelEnum.Discover:
                        if (isDrag == false && scroll_AlbumParentDragEvent != null)
                            scroll_AlbumParentDragEvent(panelEnum);
                        break;
                }
            }
            else
            {
                // Children drop their inertia once speed falls below 888 instead of coasting down,
                // and they report to the injected child event every frame.
                if (velocity.magnitude < 888)
                    velocity = Vector2.zero;

                if (scroll_AlbumChildrenDragEvent != null)
                    scroll_AlbumChildrenDragEvent(panelEnum);
            }
        }

        public void SetAsParent(SelectionPanelEnum panelEnum, bool isHorizontal)
        {
            this.isParent = true;
            this.panelEnum = panelEnum;
            this.isHorizontal = isHorizontal;
            // Sets ScrollRect's own axis flags so the parent moves along one axis only.
            this.horizontal = isHorizontal;
            this.vertical = !isHorizontal;
        }

        public void InjectScroll_ParentDragEvent(Action<SelectionPanelEnum> action)
        {
            scroll_AlbumParentDragEvent = action;
        }

        public void SlideToPage(VHScrollRect children, bool slide = true)
        {
            for (int i = 0; i < content.childCount; i++)
            {
                // Finds the page index of the given child among content's children; if none
                // matches, CurrentPage stays as it was.
                if (content.GetChild(i).GetComponent<VHScrollRect>().Equals(children))
                {
                    CurrentPage = i;
                    break;
                }
            }
            // true only starts the easing done in LateUpdate; false jumps at once, syncs the
            // button strip and invokes that page's button click.
            if (slide)
            {
                isSlide = true;
            }
            else
            {
                float targetPosition = CurrentPage * 1f / ((content.childCount - 1) * 1f);
                horizontalNormalizedPosition = targetPosition;

                btnScroll.horizontalNormalizedPosition = horizontalNormalizedPosition;
                isSlide = false;

                btnScroll.content.GetChild(CurrentPage).GetComponent<Button>().onClick.Invoke();
            }
        }


        public void SetBtn_Scroll(ScrollRect scrollRect)
        {
            this.btnScroll = scrollRect;
        }

        public void SetAsChildren(SelectionPanelEnum panelEnum, VHScrollRect scroll_Parent)
        {
            this.isParent = false;
            this.panelEnum = panelEnum;
            this.scroll_Parent = scroll_Parent;
            // The child always takes the axis opposite its parent's, so SetAsParent must run on
            // the parent first.
            this.isHorizontal = !scroll_Parent.isHorizontal;
            this.horizontal = isHorizontal;
            this.vertical = !isHorizontal;
        }

        public void InjectScroll_ChildrenDragEvent(Action<SelectionPanelEnum> action)
        {
            scroll_AlbumChildrenDragEvent = action;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (isParent)
            {
                base.OnBeginDrag(eventData);
                // Drags forwarded from children also land here, so isDrag covers them too.
                isDrag = true;

                if (panelEnum == SelectionPanelEnum.Normal)
                {
                    isSlide = false;
                    // Stops any slide so easing does not fight the drag, and records the start
                    // position for OnEndDrag.
                    lastHorizontalNormalizedPosition = horizontalNormalizedPosition;
                }
            }
            else
            {
                //Horizontal 当前父节点方向 Horizontal true
                isSelf = isHorizontal ? Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y) : Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y);
                // For a horizontal child, a first delta of (5, 2) keeps the drag here, while (2,
                // 5) sends it to the parent; for a vertical child it is the reverse. Ties go to
                // the parent.
                if (isSelf)
                    base.OnBeginDrag(eventData);
                else
                    scroll_Parent.OnBeginDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (isParent)
            {
                base.OnDrag(eventData);
            }
            else
            {
                // The isSelf decision from OnBeginDrag holds for the whole drag.
                if (isSelf)
                    base.OnDrag(eventData);
                else
                    scroll_Parent.OnDrag(eventData);
            }
        }


        public override void OnEndDrag(PointerEventData eventData)
        {
            if (isParent)
            {
                base.OnEndDrag(eventData);

                if (panelEnum == SelectionPanelEnum.Normal)
                {
                    float dragDelta = horizontalNormalizedPosition - lastHorizontalNormalizedPosition;
                    // A drag changes the page when it covers at least a fifth of a page: with 5
                    // children, that is 0.05 in normalized position. Longer drags still move only
                    // one page, clamped to the first and last.
                    if (dragDelta > 0 && Mathf.Abs(dragDelta) >= ((1f / ((content.childCount - 1) * 1f)) / 5f))
                    {
                        CurrentPage = Mathf.Min(CurrentPage + 1, content.childCount - 1);
                    }
                    else if (dragDelta < 0 && Mathf.Abs(dragDelta) >= ((1f / ((content.childCount - 1) * 1f)) / 5f))
                    {
                        CurrentPage = Mathf.Max(CurrentPage - 1, 0);
                    }
                    // Invoked even when the page is unchanged, so the button handler runs after
                    // every drag in Normal mode.
                    btnScroll.content.GetChild(CurrentPage).GetComponent<Button>().onClick.Invoke();
                }
                isDrag = false;
            }
            else
            {
                if (isSelf)
                    base.OnEndDrag(eventData);
                else
                    scroll_Parent.OnEndDrag(eventData);
            }
        }
    }
}
