/*
 * Turns a ScrollRect into a snapping horizontal carousel whose content children carry ItemView
 * components filled from ItemData. Start finds or adds an EventListener on the scroller, hooks its
 * begin, drag and end-drag events, and sizes the content. FloodFillChilds matches the child count
 * to the data, re-sizes, binds each view and sets viewsCount, which the end-drag index math
 * depends on. While dragging or tweening, the content x position becomes a fractional index
 * published through NearestIndex. On drag end a target index is chosen from the normalized
 * position plus a swipe-distance rule, and SnapToIndex tweens the content there with LeanTween.
 * currentIndex is shared by dragging, snapping and the ScrollLeft/ScrollRight buttons, but
 * OnCurrentIndexChanged is raised only from drag end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.Common;
using Core;
using RenbeVik.InfinityScrollView;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using View;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// ExecuteInEditMode makes Unity also call Awake, Start and Update in the editor.
    /// </summary>
    [ExecuteInEditMode]
    public class SimpleScroller<ItemView, ItemData> : MonoBehaviour where ItemView : MonoBehaviour, IScrollItem<ItemData>
    {
        [SerializeField] private Transform itemPrefab;
        /// <summary>
        /// Finger travel in inches, measured as pixels divided by Screen.dpi, beyond which a drag
        /// that still rounds to the current item moves one item on.
        /// </summary>
        [SerializeField] private float InchesToSwipe = 0.25f;
        /// <summary>
        /// Gap as a fraction of item width: 0.5 with a 994 px item gives 497 px.
        /// </summary>
        [SerializeField] private float spacingRelatedToItemWidth = 0.5f;

        protected ScrollRect scroller;
        private EventListener listener;

        /// <summary>
        /// Start-up values only; AdjustScrollerContent overwrites all four from the actual children
        /// and root rect.
        /// </summary>
        private int itemWidth = 994;
        private int spacing = 300;
        private int sidePadding = 256;
        private int itemsAmount = 5;
        /// <summary>
        /// -1 means no item is selected yet. ScrollRight treats it as 0, and CurrentInedx clamps
        /// it.
        /// </summary>
        protected int currentIndex = -1;

        /// <summary>
        /// Set only by FloodFillChilds and stays 0 before that.
        /// </summary>
        private int viewsCount = 0;
        private float lastXPositions;

        /// <summary>
        /// Fractional index of the item at the content's start edge, for example content x -2982
        /// with pitch 1491 gives 2.0.
        /// </summary>
        private FloatReactiveProperty nearestIndexReactiveProperty = new FloatReactiveProperty(0f);

        private float startDragNormalizedPosition;
        private float endDragNormalizedPosition;
        /// <summary>
        /// Screen x of the pointer when the drag began, compared at drag end to get direction and
        /// distance.
        /// </summary>
        private float startDragClickPosition;

        public IReadOnlyReactiveProperty<float> NearestIndex => nearestIndexReactiveProperty;

        public event Action<int> OnCurrentIndexChanged;
        public event Action OnClick;

        void Awake()
        {
            scroller = gameObject.GetComponent<ScrollRect>();
        }

        /// <summary>
        /// Fetches the component lazily, so calls that arrive before Awake still find it.
        /// </summary>
        protected ScrollRect Scroller
        {
            get
            {
                if (scroller == null)
                {
                    scroller = gameObject.GetComponent<ScrollRect>();
                }

                return scroller;
            }
        }

        /// <summary>
        /// Rebinds the existing children to data by position without adding or removing any.
        /// childsInfo needs at least as many entries as there are children, or indexing throws. The
        /// ItemView must sit on the child itself here, not on a descendant.
        /// </summary>
        public void ForceUpdateChilds(List<ItemData> childsInfo)
        {
            var childs = Scroller.content.GetChildren().ToList();

            for (var i = 0; i < childs.Count; i++)
            {
                var child = childs[i];

                var view = child.GetComponent<ItemView>();
                if (view != null)
                {
                    view.UpdateView(childsInfo[i]);
                    view.SetClickListener(Li_OnClickedEventHandler);
                }
                else
                {
                    Debug.LogError("Something wrong! Expected only " + typeof(ItemView) + " as children");
                }
            }
        }

        /// <summary>
        /// Derives the layout from the first child's width and the root rect of the scene's
        /// DefaultInputContext, which must exist. For example, a 1500 px root, 994 px items, factor
        /// 0.5 and 5 items give sidePadding 3+253=256, spacing 497 and content width
        /// 4970+512+1988=7470. The padding lets the first and last items sit centred.
        /// </summary>
        private void AdjustScrollerContent()
        {
            var container = FindObjectOfType<DefaultInputContext>().RootRect;
            var scroller = gameObject.GetComponent<ScrollRect>();
            var childs = scroller.content.GetChildren().ToList();
            itemsAmount = childs.Count;
            if (childs.Count > 0)
            {
                itemWidth = (int) childs[0].GetComponent<RectTransform>().rect.width;
            }
            else
            {
                itemWidth = 0;
            }

            // The int cast truncates the half-difference before the extra 3 px is kept.
            sidePadding = (int) (3 + (container.width - itemWidth) / 2);
            spacing = (int) (spacingRelatedToItemWidth * itemWidth);
            scroller.content.GetComponent<HorizontalLayoutGroup>().spacing = spacing;
            scroller.content.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(sidePadding, sidePadding, 0, 0);
            // Matches the width the HorizontalLayoutGroup needs, so the tween targets below line
            // up with the items.
            float contentWidth = itemWidth * itemsAmount + sidePadding * 2 + spacing * (itemsAmount - 1);
            scroller.content.GetComponent<RectTransform>().SetWidth(contentWidth);
        }

        protected virtual void Update()
        {
        }

        /// <summary>
        /// The handlers added here are removed in OnDestroy. The content is sized from whatever
        /// children exist at this point.
        /// </summary>
        void Start()
        {
            var scrollerRect = Scroller.GetComponent<RectTransform>();
            listener = scrollerRect.GetComponent<EventListener>();
            if (listener == null)
            {
                listener = scrollerRect.gameObject.AddComponent<EventListener>();
            }
            listener.OnEndDragExHandler += Scroller_OnEndDragExHandler;
            listener.OnDragExHandler += Listener_OnDragExHandler;
            listener.OnBeginDragExHandler += Listener_OnBeginDragExHandler;
            AdjustScrollerContent();
        }

        /// <summary>
        /// Stops any running snap tween so it doesn't fight the finger, then records where the drag
        /// started.
        /// </summary>
        private void Listener_OnBeginDragExHandler(BaseEventData obj)
        {
            LeanTween.cancel(Scroller.content.gameObject);
            startDragNormalizedPosition = Scroller.normalizedPosition.x;
            startDragClickPosition = Input.mousePosition.x;
        }

        private void Scroller_OnEndDragExHandler(BaseEventData obj)
        {
            endDragNormalizedPosition = Scroller.normalizedPosition.x;
            float childPosition = Scroller.content.localPosition.x;
            float nearestIndex = Scroller.normalizedPosition.x;
            float endDraggingClickPosition = Input.mousePosition.x;

            int startIndex = Mathf.RoundToInt(startDragNormalizedPosition * (viewsCount - 1));
            // Rounds the end position onto the item grid: with 5 views a normalized 0.6 gives
            // 0.6*4=2.4, which rounds to 2.
            int endDraggingIndex = Mathf.RoundToInt(endDragNormalizedPosition * (viewsCount - 1));

            // Past either end of the range, the index is pinned to the first or last item and the
            // method returns without starting a snap tween.
            if (nearestIndex < 0 || nearestIndex > 1)
            {
                if (nearestIndex < 0)
                {
                    endDraggingIndex = 0;
                }
                else
                {
                    endDraggingIndex = viewsCount - 1;
                }

                if (currentIndex != endDraggingIndex)
                {
                    currentIndex = endDraggingIndex;

                    if (OnCurrentIndexChanged != null)
                    {
                        OnCurrentIndexChanged(endDraggingIndex);
                    }
                }
                return;
            }

            float scrollerDelta = (nearestIndex - startDragNormalizedPosition) * (viewsCount - 1);

            var dragInPixels = Math.Abs(endDraggingClickPosition - startDragClickPosition);
            // Holds the drag distance in inches: pixel travel divided by Screen.dpi.
            float dragInSeconds = Math.Abs(endDraggingClickPosition - startDragClickPosition) / Screen.dpi;

            // A long drag that still rounds back to the current item steps one item in the
            // finger's direction, clamped to the range. Leftward travel goes to the next item and
            // rightward to the previous one. At 320 dpi and 0.25 inches, that takes more than 80
            // px.
            if (dragInSeconds > InchesToSwipe && currentIndex == endDraggingIndex)
            {
                if (endDraggingClickPosition < startDragClickPosition)
                {
                    endDraggingIndex = Mathf.Clamp(endDraggingIndex + 1, 0, viewsCount - 1);
                }
                else
                {
                    endDraggingIndex = Mathf.Clamp(endDraggingIndex - 1, 0, viewsCount - 1);
                }
            }

            if (currentIndex != endDraggingIndex)
            {
                currentIndex = endDraggingIndex;
                if (OnCurrentIndexChanged != null)
                {
                    OnCurrentIndexChanged(endDraggingIndex);
                }
            }

            // Snaps even when the index is unchanged, so a short drag settles back onto the
            // current item.
            SnapToIndex(endDraggingIndex);
        }

        /// <summary>
        /// Maps content x to a fractional index. Positive x, with content pulled past its start,
        /// becomes 0. Negative x is divided by the item pitch and capped at the last item.
        /// SnapToIndex also calls this every tween frame with null event data.
        /// </summary>
        private void Listener_OnDragExHandler(BaseEventData obj)
        {
            var positionX = Scroller.content.localPosition.x;
            positionX = positionX > 0 ? 0 : Mathf.Abs(positionX);
            var viewIndex = positionX / (itemWidth + spacing);
            viewIndex = viewIndex > itemsAmount - 1 ? itemsAmount - 1 : viewIndex;
            nearestIndexReactiveProperty.Value = viewIndex;
        }

        /// <summary>
        /// Clones the first existing child, or the prefab when there are none, to cover a shortage;
        /// surplus children are removed from the front. For example, 3 children and 5 data entries
        /// append 2 clones, while 6 children and 4 entries destroy the first 2. Views are then
        /// bound by position.
        /// </summary>
        public void FloodFillChilds(List<ItemData> childsInfo)
        {
            var childs = Scroller.content.GetChildren().ToList();
            if (childs.Count != childsInfo.Count)
            {
                var example = childs.Count > 0 ? childs[0] : itemPrefab;

                int difference = childsInfo.Count - childs.Count;
                int totalWeCouldAddViews = Mathf.Min(Mathf.Abs(difference), childs.Count);

                if (difference > 0)
                {
                    for (int i = 0; i < difference; i++)
                    {
                        Transform child = Instantiate(example, Scroller.content, false);
                        childs.Add(child);
                    }
                }
                else
                {
                    for (var i = 0; i < totalWeCouldAddViews; i++)
                    {
                        // Destroy is deferred to the end of the frame, so the child is detached
                        // first to keep it out of the re-read child list.
                        childs[i].transform.SetParent(null);
                        Destroy(childs[i].gameObject);
                    }

                    childs = Scroller.content.GetChildren().ToList();
                }

                AdjustScrollerContent();
            }

            viewsCount = childs.Count;
            for (var i = 0; i < childs.Count; i++)
            {
                var child = childs[i];

                // Unlike ForceUpdateChilds, this also finds an ItemView on a descendant of the
                // child.
                var view = child.GetComponentInChildren<ItemView>();
                if (view != null)
                {
                    view.UpdateView(childsInfo[i]);
                    view.SetClickListener(Li_OnClickedEventHandler);
                }
                else
                {
                    Debug.LogError("Something wrong! Expected only " + typeof(ItemView) + " as children");
                }
            }
        }

        private void Li_OnClickedEventHandler()
        {
            if (OnClick != null)
            {
                OnClick();
            }
        }

        /// <summary>
        /// Tweens content x to -index*(itemWidth+spacing), for example index 2 with pitch 1491
        /// gives -2982. It takes 0.3 s with easeOutBack, or 0 s when instant. currentIndex is set
        /// immediately, without raising OnCurrentIndexChanged, and NearestIndex is refreshed on
        /// each tween update.
        /// </summary>
        public void SnapToIndex(int index, bool isInstant = false, Action callBack = null)
        {
            currentIndex = index;
            // Cancels earlier tweens on the content so only this snap runs.
            LeanTween.cancel(Scroller.content.gameObject);

            LeanTween
                .moveLocalX(Scroller.content.gameObject, -index * (itemWidth + spacing), isInstant ? 0f : 0.3f)
                .setEase(LeanTweenType.easeOutBack)
                .setOnUpdateRatio((x, y) =>
                {
                    Listener_OnDragExHandler(null);
                })
                .setOnComplete(() =>
                {
                    callBack.SafeInvoke();
                    lastXPositions = Scroller.content.localPosition.x;
                });
        }
        
        /// <summary>
        /// Snaps to the first child whose ItemView reports the id, skipping the tween when it is
        /// already current. Nothing happens when no child matches.
        /// </summary>
        public void SnapToItemId(string itemId, bool isInstant = false)
        {
            var childs = Scroller.content.GetChildren().ToList();

            for (var i = 0; i < childs.Count; i++)
            {
                var view = childs[i].GetComponent<ItemView>();
                if (view != null && view.ItemId() == itemId)
                {
                    if (i != currentIndex)
                    {
                        SnapToIndex(i, isInstant);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Takes a child position, not an item id, and returns null when it is out of range.
        /// </summary>
        public ItemView GetItemViewById(int index)
        {
            var childs = Scroller.content.GetChildren().ToList();
            if (childs == null || childs.Count == 0 || index < 0 || index >= childs.Count)
            {
                return null;
            }
            var view = childs[index].GetComponent<ItemView>();
            return view;

        }

        /// <summary>
        /// Does nothing at index 0 or while no item is selected (-1).
        /// </summary>
        public void ScrollLeft()
        {
            if (currentIndex - 1 >= 0)
            {
                SnapToIndex(currentIndex - 1);
            }
        }

        /// <summary>
        /// An unset index counts as 0, so the first call moves to item 1.
        /// </summary>
        public void ScrollRight()
        {
            if (currentIndex < 0)
            {
                currentIndex = 0;
            }

            if (currentIndex + 1 < viewsCount)
            {
                SnapToIndex(currentIndex + 1);
            }
        }

        /// <summary>
        /// Clamps the -1 start value and any stale index into the current view range.
        /// </summary>
        public int CurrentInedx => Mathf.Clamp(currentIndex, 0, viewsCount - 1);
        public bool IsCurrentItemFirst => currentIndex <= 0;
        public bool IsCurrentItemLast => currentIndex >= viewsCount - 1;

        /// <summary>
        /// Detaches the drag handlers added in Start from the listener.
        /// </summary>
        private void OnDestroy()
        {
            if (listener != null)
            {
                listener.OnEndDragExHandler -= Scroller_OnEndDragExHandler;
                listener.OnDragExHandler -= Listener_OnDragExHandler;
                listener.OnBeginDragExHandler -= Listener_OnBeginDragExHandler;
            }
        }
    }
}
