/*
 * Implements a recycling scroll list widget. A fixed set of item views, enough to cover the
 * viewport plus a margin, sits under a scroller child and is rebound to whichever entries of
 * ItemsData are in view. Scroll position is held in one float, m_currentScrollValue. Dragging, the
 * mouse wheel, the prev/next buttons and ScrollTo all change it through SetScrollValue, which
 * moves the scroller and flags LateUpdate to rebind views via UpdateItemElements.
 * UpdateLimitsAndBaseItem then records which view sits at the view start and whether the first or
 * last data entry is bound; drag filtering, BackToLimits and ScrollTo all read those limits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PureGUI
{
    [Serializable]
    [AddComponentMenu("PureGUI/PureScrollList")]
    public class PureScrollList : PureWidget
    {
        /// <summary>
        /// TryFillChildStatesImpl adopts the child with this name as the scroller. When no such
        /// child exists, the Scroller getter creates one.
        /// </summary>
        public const string SCROLLER_CHILD_NAME = "_Scroller";

        private const float OffsetResistance = 2f;
        /// <summary>
        /// Rate for BackToLimits: each frame the list moves overstep * 25 * DeltaTime toward its
        /// limit. For example, 40 units over at DeltaTime 0.02 gives a 20-unit move, then 10, and
        /// so on until the move would be under 1 unit, at which point it snaps.
        /// </summary>
        private const float ReturnSpeed = 25f;
        /// <summary>
        /// Distance the pointer must travel, in AspectDPI-scaled drag units, before a press becomes
        /// a drag. Until then the list does not move, and the press can still end as a click.
        /// </summary>
        private const float ClickDisabledOffset = 20f;
        /// <summary>
        /// Lerp rate for a smooth ScrollTo: each frame covers DeltaTime * 7 of the clamped
        /// remaining distance, which is 0.14 of it at DeltaTime 0.02.
        /// </summary>
        private const float ScrollToSpeed = 7f;

        public static string WidgetName = "ScrollList";
        /// <summary>
        /// This static pool is shared by every PureScrollList and keyed by the runtime type name of
        /// the Item prefab. Lists using the same item type therefore pass spare views to one
        /// another when UsePool is set.
        /// </summary>
        public static Dictionary<string, Stack<PureScrollItem>> ItemsPool = new Dictionary<string, Stack<PureScrollItem>>();

        /// <summary>
        /// Работает всегда, после инициализации списка, даже если элементов нет и список не активен.
        /// </summary>
        public PureCallback ScrollInitializedCallback;
        bool _initialized = false;
        /// <summary>
        /// Setting this does more than store the flag. It shows or hides the scroller, rechecks the
        /// prev/next buttons, and, when becoming true, runs a full rebind and then
        /// ScrollInitializedCallback. _initialized is written first so the nested
        /// UpdateItemElements call sees the list as initialized and InitializeItemElements returns
        /// early instead of adding items again.
        /// </summary>
        public bool Initialized {
            get 
            {
                return _initialized;
            }
            private set
            {
                _initialized = value;
                Scroller.Active = _initialized;

                CheckScrollButtonsVisibility();

                if(_initialized)
                {
                    UpdateItemElements(true);
                    OnScrollInitialized();
                }
            }
        }

        void OnScrollInitialized()
        {
            if(ScrollInitializedCallback != null)
            {
                ScrollInitializedCallback(this);
            }
        }

        public PureCallback OnScrollActived;
        public PureCallback OnOffsetChanged;
        public PureCallback OnItemsUpdated;
        public PureCallback OnSelectedItemChanged;
        
        public PureAutoButton nextPrefab, prevPrefab;
        public float NextButtonOffset, PrevButtonOffset;

        /// <summary>
        /// The bound view whose bounds contain the current scroll value, or the nearest edge view
        /// when none does. Wheel stepping, DoStep, flexible ScrollTo and rebinding all count
        /// indexes from this view.
        /// </summary>
        PureScrollItem m_lastUpdateBaseItem = null;
        /// <summary>
        /// This and the next field are set together in UpdateLimitsAndBaseItem, to the used views
        /// with the lowest and highest PositionOnScroll.
        /// </summary>
        PureScrollItem m_lastUpdateMinVisibleItem = null;
        PureScrollItem m_lastUpdateManVisibleItem = null;

        /// <summary>
        /// Margin added on both sides of the viewport when deciding which views stay bound. It is
        /// also added twice to the area in RealVisibleItemsCount when sizing the view set.
        /// </summary>
        [SerializeField]
        float m_visibleScrollOffset = 0f;

        [SerializeField]
        PureScrollLimitBackMoveEnum m_limitBackMoveType = PureScrollLimitBackMoveEnum.TO_BEGIN;
        [SerializeField]
        bool m_isFlexibleSizeSupport = false;
        /// <summary>
        /// Viewport length along the scroll axis, set in InitializeScrollSize. Its half is used for
        /// the scroller offset, the OverScroll limits and the drag resistance ratio.
        /// </summary>
        float m_scrollViewFieldSize = 1f;
        float m_scrollViewFieldHalfSize = 1f;
        /// <summary>
        /// Content length, set in Refresh to ElementDefaultSize times the data count, or to 0 when
        /// there is no data.
        /// </summary>
        float m_scrollContentSize = 1f;
        /// <summary>
        /// The view covers [m_currentScrollValue, m_currentScrollValue + WidgetAreaSize] in content
        /// units. Only SetScrollValue writes this field.
        /// </summary>
        float m_currentScrollValue = 0f;
        bool m_isDragged = false;
        /// <summary>
        /// Becomes true once the pointer has moved ClickDisabledOffset since the press. Only from
        /// then does dragging move the list and block the click.
        /// </summary>
        bool m_isDraggedTresholdReached = false;
        float m_lastStartDraggScrollValue = 0f;
        /// <summary>
        /// Pointer coordinate that drag deltas are measured from. It is reset when the threshold is
        /// crossed, so the list does not jump by the 20 units already travelled.
        /// </summary>
        float m_lastStartDraggControllerValue = 0f;
        float m_oldDeltaValue = 0f;
        /// <summary>
        /// For the limit fields below, "Found" means the first or last data entry is currently
        /// bound. "Reached" means the view start or end is at or beyond that entry's edge. The
        /// Start value holds that entry's begin or end position.
        /// </summary>
        bool m_minLimitFound = false;
        bool m_minLimitReached = false;
        float m_minLimitStart = 0f;
        bool m_maxLimitFound = false;
        bool m_maxLimitReached = false;
        float m_maxLimitStart = 0f;
        /// <summary>
        /// This field and the next are bounds in scroller coordinates, computed in
        /// InitializeScrollSize. They are read only by OverScroll.
        /// </summary>
        float m_minLimit = 0f;
        float m_maxLimit = 0f;
        float m_maxCurrentVisibleContentValue = 0f;
        /// <summary>
        /// Velocity that InertionRoutine builds while dragging and InertionOffRoutine spends after
        /// release, in scroll units per tick. Positive values decrease the scroll value.
        /// </summary>
        float m_inertion = 0f;
        /// <summary>
        /// Set by SetScrollValue when the value changes. LateUpdate consumes it with one
        /// UpdateItemElements(false) call per frame.
        /// </summary>
        bool m_needUpdate = false;
        /// <summary>
        /// Normalized scroll position, 0 at the start of the content, passed to OnOffsetChanged.
        /// </summary>
        float m_scrollerOffset = 0f;
        bool m_isScrollToNow = false;
        /// <summary>
        /// Pending ScrollTo state: the completion callback, the target scroll value recomputed
        /// every frame, and the target data index, which is -1 when idle.
        /// </summary>
        System.Action m_ScrollToNowFinishedCallback;
        float m_scrollToValue = 0f;
        int m_scrollToElementIndex = -1;
        bool m_isSmoothScrollToEnable = true;
        /// <summary>
        /// Number of views the list wants, RealVisibleItemsCount + 1. AddItems compares the list
        /// count against it to decide when initialization is complete.
        /// </summary>
        int m_placedElements = 0;

        [SerializeField]
        PureScrollItemPivotPosEnum m_itemPivotPosType = PureScrollItemPivotPosEnum.ON_CENTER;

        /// <summary>
        /// m_itemElementList owns every view. The used set holds views that are bound and shown;
        /// the free set holds views available for rebinding. UpdateItemElements and
        /// ClearAllVisibleItems move views between the two sets.
        /// </summary>
        List<PureScrollItem> m_itemElementList = null;
        HashSet<PureScrollItem> m_usedItemElementSet = new HashSet<PureScrollItem>();
        HashSet<PureScrollItem> m_freeItemElementSet = new HashSet<PureScrollItem>();
        List<IScrollItemData> m_itemsDataList = null;
        bool m_NextPrevBtnsIsInited = false;
        public float MinDistanceToRaiseOffsetChangedEvent = 10f;

        [SerializeField]
        bool initializeItemsOnAwake = true;

        public bool UsePool;

        public bool SmoothItemsCreation = true;

        public int maxHorizontalScrollStep = 2;
        public int maxVerticalScrollStep = 3;

        /// <summary>
        /// One-shot step size for a backward flexible ScrollTo when the target view is not bound.
        /// LateUpdate clears it after one use, and Refresh and ResetScrollPosAndBaseItem clear it
        /// too.
        /// </summary>
        float? _scrollToBeginStepValue = null;
        [SerializeField]
        private PureScrollItem item;
        [SerializeField]
        private float delayOnUpdate;
        private PureWidget m_scroller;
        [SerializeField]
        private bool locked;
        [SerializeField]
        private float elementsOffset;
        [SerializeField]
        private PureScrollStyle style;

        public List<PureScrollItem> ElementsList { get { return m_itemElementList; } }
        /// <summary>
        /// The setter only stores the list and rechecks the buttons. It does not rebind views;
        /// Refresh both sets the data and rebuilds.
        /// </summary>
        public List<IScrollItemData> ItemsData
        {
            get { return m_itemsDataList; }
            set
            {
                m_itemsDataList = value;
                if(!PlatformHelper.IsMobilePlatform && m_NextPrevBtnsIsInited)
                {
                    CheckScrollButtonsVisibility();
                }
            }
        }

        public IScrollItemData SelectedItem { get; private set; }
        /// <summary>
        /// Set to -1 by ResetCurrentSelectedItem, meaning nothing is selected.
        /// </summary>
        public int SelectedItemIndex { get; private set; }

        void ResetCurrentSelectedItem()
        {
            SelectedItem = null;
            SelectedItemIndex = -1;
        }

        /// <summary>
        /// Reports how far the scroller has passed its start or end bound, in scroller units. With
        /// a 400-unit field, m_minLimit is -200. A scroll value of -30 puts the scroller at -170,
        /// so OverScroll returns 30.
        /// </summary>
        public float OverScroll
        {
            get
            {
                if (Scroller)
                {
                    float scrollerPos = ScrollOrientation == PureScrollStyle.Vertical ? Scroller.Transform.Y : Scroller.Transform.X;
                    if (scrollerPos > m_minLimit)
                    {
                        return scrollerPos - m_minLimit;
                    }
                    else if(scrollerPos + m_scrollContentSize < m_maxLimit)
                    {
                        return scrollerPos + m_scrollContentSize - m_maxLimit;
                    }
                }
                return 0f;
            }
        }

        public bool IsDragged { get { return m_isDragged; } }

        /// <summary>
        /// IsTriggerEnable is set here and again in Start, so the list receives the child press
        /// messages that begin a drag.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            IsTriggerEnable = true;
        }


        /// <summary>
        /// Order matters here. The viewport size must be known before SetScrollValue positions the
        /// scroller, and views must exist before the button visibility check reads Initialized.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            ResetCurrentSelectedItem();

            InitializeScrollSize();
            SetScrollValue(0f);
            if(InitializeItemsOnAwake)
            {
                InitializeItemElements();
            }

            if(!m_NextPrevBtnsIsInited)
            {
                InitScrollNextPrebButtons();
                if(!PlatformHelper.IsMobilePlatform)
                {
                    CheckScrollButtonsVisibility();
                }
            }
        }

        /// <summary>
        /// Destroys every view outright instead of pooling it, then clears Initialized, which hides
        /// the scroller and the buttons. Refresh with the current data then creates the views
        /// again. Without data, the views come back on the next LateUpdate.
        /// </summary>
        public void ResetScroll()
        {
            InitializeScrollSize();
            SetScrollValue(0f);
            if (m_itemElementList != null)
            {
                for (int i = m_itemElementList.Count - 1; i >= 0 ; i--)
                {
                    var item = m_itemElementList[i];
                    if (item == null) { continue; }
                    if (item.IsTriggerEnable)
                    {
                        item.Clicked -= OnItemClicked;
                    }
                    GameObject.Destroy(item.gameObject);
                }
                m_itemElementList.Clear();
            }
            Initialized = false;
            if (ItemsData != null)
            {
                Refresh(ItemsData);
            }
        }


        

        /// <summary>
        /// With no base view, the next UpdateItemElements call rebinds from data index 0 at
        /// position 0.
        /// </summary>
        public void ResetScrollPosAndBaseItem()
        {
            SetScrollValue(0f);
            m_lastUpdateBaseItem = null;
            _scrollToBeginStepValue = null;
        }

        /// <summary>
        /// Picks up the child named SCROLLER_CHILD_NAME as the scroller while the base class walks
        /// the children.
        /// </summary>
        protected override void TryFillChildStatesImpl(Transform in_childTransform)
        {
            base.TryFillChildStatesImpl(in_childTransform);
            if(in_childTransform.name == SCROLLER_CHILD_NAME)
            {
                m_scroller = in_childTransform.GetComponent<PureWidget>();
            }
        }

        /// <summary>
        /// Called once, from Awake. When both buttons exist, they are placed just outside the
        /// list's two edges, offset by NextButtonOffset and PrevButtonOffset, and start hidden
        /// until CheckScrollButtonsVisibility shows them.
        /// </summary>
        void InitScrollNextPrebButtons()
        {
            m_NextPrevBtnsIsInited = true;
            if (IsPrevNextBtnExist())
            {
                if (style == PureScrollStyle.Vertical)
                {
                    // For a 400-high list with offsets 0, the next button goes to Y 200 and the
                    // prev button to Y -200.
                    nextPrefab.Transform.Y = this.Widget.Transform.Height * 0.5f + NextButtonOffset;
                    prevPrefab.Transform.Y = -this.Widget.Transform.Height * 0.5f + PrevButtonOffset;
                }
                else
                {
                    nextPrefab.Transform.X = this.Widget.Transform.Width * 0.5f + NextButtonOffset;
                    prevPrefab.Transform.X = -this.Widget.Transform.Width * 0.5f + PrevButtonOffset;
                }

                // Both AutoClick and Clicked lead to ClickedHandler, so each event raised by a
                // button steps the list once.
                nextPrefab.AutoClick += ClickedHandler;
                nextPrefab.Clicked += ClickedHandler;
                prevPrefab.AutoClick += ClickedHandler;
                prevPrefab.Clicked += ClickedHandler;

                prevPrefab.Active = false;
                nextPrefab.Active = false;
            }
            else
            {
                string path = PureTransformHelper.GetHierarchyPathToRoot(this.Transform);
                // If only one button is assigned, the list warns and hides that button, so a lone
                // button never shows.
                Debug.LogWarning("PrevNextBtn is Empty on prefab " + this.transform.name + " of root by path:" + path + ". Force turn off exist btns.");
                if (this.nextPrefab != null)
                {
                    this.nextPrefab.Active = false;
                }
                if (this.prevPrefab != null)
                {
                    this.prevPrefab.Active = false;
                }
            }
        }

        bool IsPrevNextBtnExist()
        {
            return nextPrefab != null && prevPrefab != null;
        }

        /// <summary>
        /// With UsePool, views go back to the shared pool here and on disable or deactivation
        /// instead of being destroyed with this list.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (UsePool)
            {
                ReturnItemsToPoolAndUnsubscribe();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (UsePool)
            {
                ReturnItemsToPoolAndUnsubscribe();
            }
        }

        /// <summary>
        /// Deactivating through this property also returns views to the pool. The next LateUpdate
        /// while active takes them back through AddItems.
        /// </summary>
        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                base.Active = value;
                if(!Active && UsePool)
                {
                    ReturnItemsToPoolAndUnsubscribe();
                }
            }
        }

        /// <summary>
        /// Each view is unsubscribed, pushed to the pool under the Item type name, and hidden. The
        /// list is then emptied, and Initialized is cleared so LateUpdate rebuilds the views later.
        /// </summary>
        private void ReturnItemsToPoolAndUnsubscribe()
        {
            if (m_itemElementList != null)
            {
                string itemName = Item.GetType().Name;
                foreach (var item in m_itemElementList)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    if (item.IsTriggerEnable)
                    {
                        item.Clicked -= OnItemClicked;
                    }

                    if (UsePool)
                    {
                        if (!ItemsPool.ContainsKey(itemName))
                        {
                            ItemsPool.Add(itemName, new Stack<PureScrollItem>());
                        }
                        ItemsPool[itemName].Push(item);
                    }

                    item.Active = false;
                    // Views without a RootWidget are still pooled; the list only sends a
                    // breadcrumb message naming this scroll.
                    if (item.RootWidget != null)
                    {
                        item.RootWidget.Active = false;
                    }
                    else
                    {
                        PureCamera_Snapshot.OnSendMintBreadcrumbMessage($"RootWidget is null. Scroll {this}");
                    }
                }

                m_itemElementList.Clear();
            }
            Initialized = false;
        }

        /// <summary>
        /// The prev button steps back one element. Any other sender steps forward one.
        /// </summary>
        private void ClickedHandler(object sender)
        {
            PureAutoButton parrentObject = sender as UnityEngine.Object as PureAutoButton;
            if (parrentObject == prevPrefab)
            {
                DoStep(-1);
            }
            else
            {
                DoStep(1);
            }
        }

        protected override void Start()
        {
            base.Start();
            IsTriggerEnable = true;
        }

        /// <summary>
        /// Applies only on non-mobile platforms, with both buttons assigned and data set. With a
        /// 400 area and 100-unit elements, VisibleItems is 4: four entries show the buttons, three
        /// hide them. Before initialization the buttons stay hidden.
        /// </summary>
        void CheckScrollButtonsVisibility()
        {
            if(!PlatformHelper.IsMobilePlatform && IsPrevNextBtnExist())
            {
                if(this.ItemsData != null)
                {
                    if(this.VisibleItems > this.ItemsData.Count || !this.Initialized)
                    {
                        nextPrefab.Active = false;
                        prevPrefab.Active = false;
                    }
                    else
                    {
                        nextPrefab.Active = true;
                        prevPrefab.Active = true;
                    }
                }
            }
        }

        /// <summary>
        /// Cancels any drag or pending ScrollTo left from before the disable. StopScrollTo still
        /// runs its callback here.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            StopDragg();
            StopScrollTo();
            Scroller.Active = Initialized;
        }

        private void StopDragg()
        {
            m_isDragged = false;
            m_isDraggedTresholdReached = false;
        }

        /// <summary>
        /// A new press cancels any pending ScrollTo, running its callback, and zeroes the inertia
        /// so the old fling stops moving the list.
        /// </summary>
        private void OnStartDragg()
        {
            m_isDragged = true;
            m_isDraggedTresholdReached = false;
            StopScrollTo();
            m_inertion = 0f;
            StopCoroutine("InertionRoutine");
        }

        /// <summary>
        /// Runs only in play mode, and does nothing once Initialized. LateUpdate calls it every
        /// frame until the list is initialized, which lets AddItems create views over several
        /// frames.
        /// </summary>
        void InitializeItemElements()
        {
            if(!Application.isPlaying)
            {
                return;
            }
            if (Initialized)
            {
                return;
            }
            if (m_itemElementList == null)
            {
                m_itemElementList = new List<PureScrollItem>();
            }

            AddItems();
        }

        private void AddItems()
        {
            // For example, a 400 area, a margin of 50 and 100-unit elements give ceil(500/100) = 5
            // views, plus one spare, for 6.
            m_placedElements = RealVisibleItemsCount + 1; 
            float oneElementSize = this.ElementDefaultSize;
            float currentScrollValue = 0f;
            string itemName = Item.GetType().Name;
            m_usedItemElementSet.Clear();
            m_freeItemElementSet.Clear();
            m_lastUpdateBaseItem = null;
            if (UsePool && ItemsPool.ContainsKey(itemName))
            {
                // Drops pooled views whose objects have been destroyed. Reversing before
                // rebuilding keeps the stack order, because the Stack constructor pushes in
                // enumeration order and a stack enumerates top first.
                ItemsPool[itemName] = new Stack<PureScrollItem>(ItemsPool[itemName].Where(p => p != null).Reverse());
            }
            // Each slot reuses a view already in the list, then one popped from the pool, and only
            // then instantiates a new one. Every call repositions all views from 0 in default-size
            // steps and marks them all free and unbound.
            for (int i = 0; i < m_placedElements; ++i)
            {
                var hasAddedBeforeByCounter = false;
                PureScrollItem newParticalScrollItem;
                if (i < m_itemElementList.Count)
                {
                    newParticalScrollItem = m_itemElementList[i];
                    hasAddedBeforeByCounter = true;
                }
                else if (UsePool && ItemsPool.ContainsKey(itemName) && ItemsPool[itemName].Count > 0)
                {
                    newParticalScrollItem = ItemsPool[itemName].Pop();
                    m_itemElementList.Add(newParticalScrollItem);
                    hasAddedBeforeByCounter = true;
                }
                else
                {
                    newParticalScrollItem = MonoBehaviour.Instantiate(Item) as PureScrollItem;
                    m_itemElementList.Add(newParticalScrollItem);
                }

                newParticalScrollItem.Transform.Parent = this.Scroller.Transform;
                newParticalScrollItem.ScrollListOwner = this;
                if (newParticalScrollItem.IsTriggerEnable)
                {
                    // Removing before adding keeps reused views from getting a second Clicked
                    // handler.
                    newParticalScrollItem.Clicked -= OnItemClicked;
                    newParticalScrollItem.Clicked += OnItemClicked;
                }

                SetElementPositionOnScroll(newParticalScrollItem, currentScrollValue);
                newParticalScrollItem.Active = true;
                // The view component stays active while its RootWidget is hidden. Index -1 marks
                // it as unbound until UpdateItemElements assigns data.
                newParticalScrollItem.RootWidget.Active = false;
                newParticalScrollItem.Transform.UpdateTransform();
                newParticalScrollItem.Index = -1;
                m_freeItemElementSet.Add(newParticalScrollItem);
                currentScrollValue += oneElementSize;

                // With SmoothItemsCreation, the loop stops after the first freshly instantiated
                // view, so each frame creates at most one. Reused and pooled views do not count
                // toward that limit.
                if(SmoothItemsCreation && !hasAddedBeforeByCounter)
                {
                    break;
                }
            }

            // Initialization completes only once the list holds exactly m_placedElements views.
            // Setting Initialized then triggers the first full rebind.
            bool allItemsCreated = m_placedElements == m_itemElementList.Count;

            if (!Initialized && allItemsCreated)
            {
                Initialized = true;
            }
        }

        /// <summary>
        /// Clicking the already-selected index changes nothing and raises no event.
        /// </summary>
        private void OnItemClicked(object sender)
        {
            PureScrollItem item = sender as PureScrollItem;
            if(item.Index != SelectedItemIndex)
            {
                SelectedItem = item.ScrollItemData;
                SelectedItemIndex = item.Index;

                if(OnSelectedItemChanged != null)
                {
                    OnSelectedItemChanged(this);
                }
            }
        }

        /// <summary>
        /// The wheel offset becomes a whole number of elements: clamp(|offset*10|, 1, cap) with the
        /// sign of offset. Offset -0.25 on a vertical list gives -2. Offset 0 counts as +1.
        /// </summary>
        void OnMouseWheel_PureMessageInternal(float offset)
        {
            if (Locked)
            {
                return;
            }

            int directionValue = offset < 0f ? -1 : 1;
            var mStep = style == PureScrollStyle.Horizontal ? maxHorizontalScrollStep : maxVerticalScrollStep;
            var step = Mathf.Clamp((int)Mathf.Abs(offset * 10), 1, mStep) * directionValue;
            // While a ScrollTo runs, the pending target is kept within the cap of the base view.
            // With the base at 5, the target at 8, a step of +2 and a cap of 3, the step becomes 0
            // and the target stays at 8.
            if (m_isScrollToNow && m_lastUpdateBaseItem != null)
            {
                var offsetValue = m_scrollToElementIndex - m_lastUpdateBaseItem.Index;
                var correctionValue = Mathf.Clamp(offsetValue + step, -mStep, mStep);
                step = correctionValue - offsetValue;
            }
            DoStep(step);
        }

        /// <summary>
        /// Steps are counted from the pending ScrollTo target if there is one, otherwise from the
        /// base view's index, starting at 0 when there is no base view. The result is clamped in
        /// ScrollTo.
        /// </summary>
        public void DoStep(int step)
        {
            if (Locked)
            {
                return;
            }

            int stepIndex = 0;
            if (m_isScrollToNow)
            {
                stepIndex = m_scrollToElementIndex + step;
            }
            else
            {
                int currentIndex = 0;
                if (m_lastUpdateBaseItem != null)
                {
                    currentIndex = m_lastUpdateBaseItem.Index;

                    // When stepping back while the base view is partly scrolled past the view
                    // start, the step is reduced by one. A step of -1 therefore first aligns that
                    // partly hidden view instead of skipping it.
                    if(step < 0)
                    {
                        float startValue, endValue;
                        GetCurrentScrollRange(out startValue, out endValue);
                        float beginValue, endLimitValue;
                        GetElementBounds(m_lastUpdateBaseItem, out beginValue, out endLimitValue);

                        if(beginValue < startValue)
                        {
                            ++step;
                        }
                    }
                }
                stepIndex = currentIndex + step;
            }

            ScrollTo(stepIndex, true);
        }

        /// <summary>
        /// Records the first view's size as the one-shot backward step. This happens only when
        /// flexible sizes are enabled; otherwise the value stays null.
        /// </summary>
        void SetupScrollToBeginStepValueForFlexible(PureScrollItem firstDataItem)
        {
            _scrollToBeginStepValue = null;
            if (!m_isFlexibleSizeSupport)
            {
                return;
            }

            if (firstDataItem == null)
            {
                return;
            }

            _scrollToBeginStepValue = (ScrollOrientation == PureScrollStyle.Vertical) ? firstDataItem.Transform.Height : firstDataItem.Transform.Width;
        }

        /// <summary>
        /// Only records the target. LateUpdate does the actual movement and stops it. Any earlier
        /// pending callback is dropped without being run, and the drag and inertia are cancelled.
        /// </summary>
        public void ScrollTo(int in_index, bool smooth)
        {
            m_ScrollToNowFinishedCallback = null;
            if (ItemsData != null && ItemsData.Count != 0)
            {
                // With data, the index is clamped into [0, Count - 1]. Without data, it is kept as
                // given.
                in_index = Mathf.Clamp(in_index, 0, ItemsData.Count - 1);
            }
            m_isScrollToNow = true;
            m_scrollToElementIndex = in_index;

            m_isSmoothScrollToEnable = smooth;

            StopDragg();
            m_inertion = 0f;
        }

        public void ScrollTo(int in_index, bool smooth, System.Action cb)
        {
            // The callback is stored after the two-argument call, because that call clears it.
            ScrollTo(in_index, smooth);
            m_ScrollToNowFinishedCallback = cb;
        }

        public void ResetScrollToCallback()
        {
            m_ScrollToNowFinishedCallback = null;
        }

        /// <summary>
        /// The callback field is cleared before the callback is invoked. This lets the callback
        /// start a new ScrollTo with its own callback without having it wiped.
        /// </summary>
        private void StopScrollTo()
        {
            m_isScrollToNow = false;
            m_scrollToValue = 0f;
            m_scrollToElementIndex = -1;
            if (m_ScrollToNowFinishedCallback != null)
            {
                var callback = m_ScrollToNowFinishedCallback;
                m_ScrollToNowFinishedCallback = null;
                callback.Invoke();
            }
        }

        /// <summary>
        /// Clears the selection and the pending step value, makes sure views exist, and stores the
        /// new data. With no data, every view is hidden and the scroll returns to 0. Once
        /// initialized, ScrollInitializedCallback fires and the views are rebound around the
        /// current base view.
        /// </summary>
        public void Refresh(List<IScrollItemData> data)
        {
            _scrollToBeginStepValue = null;
            // Runs before m_scrollContentSize is updated below, so the OverScroll limits are
            // computed from the content size held at this point.
            InitializeScrollSize();
            ResetCurrentSelectedItem();
            InitializeItemElements();
            this.ItemsData = data;
            if (ItemsData == null || ItemsData.Count == 0)
            {
                ClearAllVisibleItems();
                SetScrollValue(0f);
                m_scrollContentSize = 0f;
            }
            else
            {
                // Content size assumes every entry has the default element size. For example,
                // 100-unit elements and 12 entries give 1200.
                m_scrollContentSize = ElementDefaultSize * data.Count;
            }

            if (Initialized)
            {
                OnScrollInitialized();
                UpdateItemElements(true);
            }
        }

        /// <summary>
        /// With a 400 viewport, half is 200 and m_minLimit is -200. Content of 1000 gives
        /// m_maxLimit 200. Content of 250 gives 250 - 200 = 50.
        /// </summary>
        public void InitializeScrollSize()
        {
            switch (ScrollOrientation)
            {
                case PureScrollStyle.Horizontal:
                    m_scrollViewFieldSize = this.Transform.Width;
                    break;
                case PureScrollStyle.Vertical:
                    m_scrollViewFieldSize = this.Transform.Height;
                    break;
            }

            m_scrollViewFieldHalfSize = m_scrollViewFieldSize * 0.5f;
            m_minLimit = -m_scrollViewFieldHalfSize;
            if (m_scrollContentSize >= m_scrollViewFieldSize)
            {
                m_maxLimit = m_scrollViewFieldHalfSize;
            }
            else
            {
                m_maxLimit = m_scrollContentSize - m_scrollViewFieldHalfSize;
            }

            UpdateOffsetPosition();
        }

        /// <summary>
        /// Each frame exactly one mode runs: a pending ScrollTo, an active drag, or coasting and
        /// returning to the limits. Views are then rebound if the value moved, and a drag ends when
        /// the mouse button is up.
        /// </summary>
        void LateUpdate()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            if (!Initialized)
            {
                InitializeItemElements();
                return;
            }
            // Locked stops dragging and coasting, but a ScrollTo that is already pending still
            // finishes.
            if (!m_isScrollToNow && Locked)
            {
                return;
            }

            if (m_isScrollToNow)
            {

                // With flexible sizes, the target moves at most one element per frame relative to
                // the base view. It aims at the target view's position if that view is bound,
                // otherwise one step back or forward. It is recomputed every frame until the base
                // view reaches the target index.
                if(m_isFlexibleSizeSupport)
                {
                    if(m_lastUpdateBaseItem != null)
                    {
                        var posMode = PureScrollLimitBackMoveEnum.TO_CENTER;
                        if(m_lastUpdateBaseItem.Index > m_scrollToElementIndex)
                        {
                            posMode = PureScrollLimitBackMoveEnum.TO_BEGIN;
                        }
                        else if(m_lastUpdateBaseItem.Index < m_scrollToElementIndex)
                        {
                            posMode = PureScrollLimitBackMoveEnum.TO_END;
                        }

                        PureScrollItem toItem = null;
                        foreach(var i in m_usedItemElementSet)
                        {
                            if(i.Index == m_scrollToElementIndex)
                            {
                                toItem = i;
                            }
                        }

                        float oneElementSizeOffset = ElementDefaultSize;
                        float toStepOffset = 0f;
                        switch (posMode)
                        {
                            case PureScrollLimitBackMoveEnum.TO_BEGIN:
                                {
                                    // The stored first-item size is used for a single backward
                                    // step and then discarded.
                                    oneElementSizeOffset = _scrollToBeginStepValue.HasValue ? _scrollToBeginStepValue.Value : oneElementSizeOffset;
                                    _scrollToBeginStepValue = null;
                                    if(toItem != null)
                                    {
                                        toStepOffset = toItem.PositionOnScroll - m_currentScrollValue;
                                    }
                                    else
                                    {
                                        toStepOffset = -oneElementSizeOffset;
                                    }
                                }
                                break;
                            case PureScrollLimitBackMoveEnum.TO_CENTER:
                                toStepOffset = m_lastUpdateBaseItem.PositionOnScroll - m_currentScrollValue;
                                break;
                            case PureScrollLimitBackMoveEnum.TO_END:
                                if(toItem != null)
                                {
                                    toStepOffset = toItem.PositionOnScroll - m_currentScrollValue;
                                }
                                else
                                {
                                    toStepOffset = oneElementSizeOffset;
                                }
                                break;
                        }

                        m_scrollToValue = m_currentScrollValue + toStepOffset;
                    }
                }
                else
                {
                    // With uniform sizes, the target is simply index times element size; index 7
                    // with 100-unit elements gives 700.
                    m_scrollToValue = ElementDefaultSize * m_scrollToElementIndex;
                }

                // Clamping applies only while the last or first entry is bound. The maximum,
                // m_maxLimitStart minus the field size, puts the last entry's end at the view end.
                if (m_maxLimitFound)
                {
                    float max = m_maxLimitStart - m_scrollViewFieldSize;
                    if (m_scrollToValue > max)
                    {
                        m_scrollToValue = max;
                    }
                }

                if (m_minLimitFound)
                {
                    float min = m_minLimitStart;
                    if (m_scrollToValue < min)
                    {
                        m_scrollToValue = min;
                    }
                }

                float updatingScrollValue = m_scrollToValue;
                // A smooth move is first capped to one field length, then lerped. From 0 toward
                // 1000 with a 400 field and DeltaTime 0.02, the cap gives 400 and the move is 56
                // units.
                if (m_isSmoothScrollToEnable)
                {
                    float delta = m_scrollToValue - m_currentScrollValue;
                    var maxLimitOfStep = m_scrollViewFieldSize;
                    delta = Mathf.Clamp(delta, -maxLimitOfStep, maxLimitOfStep);

                    float cutedScrollToValue = m_currentScrollValue + delta;
                    updatingScrollValue = Mathf.Lerp(m_currentScrollValue, cutedScrollToValue, PureTimer.DeltaTime * ScrollToSpeed);
                }
                // Within 0.1 units, the value snaps to the target and the ScrollTo ends, running
                // its callback before this frame's SetScrollValue.
                if (Mathf.Abs(m_scrollToValue - updatingScrollValue) < 0.1f)
                {
                    updatingScrollValue = m_scrollToValue;
                    StopScrollTo();
                }
                SetScrollValue(updatingScrollValue);
            }
            else if (m_isDragged)
            {
                // The delta is the total pointer travel since the reference point. Only its change
                // since the last frame is applied, after resistance filtering.
                float delta = GetDraggDeltaValue();

                if (m_isDraggedTresholdReached)
                {
                    // Blocks the click message so releasing after a drag does not click the item
                    // under the pointer.
                    this.BlockClickedMessage = true;
                    float delta_of_delta = delta - m_oldDeltaValue;
                    m_oldDeltaValue = delta;
                    float value = GetFilteredValue(delta_of_delta);
                    SetScrollValue(value);
                }


                // On the frame the threshold is crossed, the list does not move yet. Sampling
                // inertia starts, and the reference point resets, so movement begins from zero
                // next frame.
                if (Mathf.Abs(delta) >= ClickDisabledOffset && !m_isDraggedTresholdReached)
                {
                    m_isDraggedTresholdReached = true;
                    if (!Locked)
                    {
                        StartCoroutine(InertionRoutine());
                    }
                    SetCurrentgControllerValueAsLastStartDraggValue();
                }
            }
            else
            {
                // While coasting, hitting a limit kills the inertia. Once inertia drops to 0.5 or
                // below, it is cleared and the list eases back inside its limits.
                if (Mathf.Abs(m_inertion) > 0.5f)
                {
                    if (m_minLimitReached || m_maxLimitReached)
                    {
                        m_inertion = 0f;
                    }
                }
                else
                {
                    m_inertion = 0f;
                    BackToLimits();
                }
            }

            if (m_needUpdate)
            {
                UpdateItemElements(false);
                m_needUpdate = false;
            }

            // Release is detected by polling the mouse button rather than by a message. Inertia is
            // spent only if the press had become a real drag.
            if (m_isDragged && !Input.GetMouseButton(0))
            {
                if (!Locked)
                {
                    if (m_isDraggedTresholdReached)
                    {
                        StartCoroutine(InertionOffRoutine());
                    }
                }
                StopDragg();
            }
        }

        /// <summary>
        /// Linear search of the bound views. Returns null when that index is not currently bound.
        /// </summary>
        private PureScrollItem FindUsedItemElementByIndex(int index)
        {
            foreach (PureScrollItem item in m_usedItemElementSet)
            {
                if (item.Index == index)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// For example, content 1000, field 400 and scroll value 300 give 300 / 600 = 0.5. Content
        /// that fits in the field always reports 0. OnOffsetChanged fires on every call, whether or
        /// not the value changed.
        /// </summary>
        void UpdateOffsetPosition()
        {
            float scrollLimit = (m_scrollContentSize - m_scrollViewFieldSize);
            if (scrollLimit > 0f)
            {
                m_scrollerOffset = m_currentScrollValue / scrollLimit;
            }
            else
            {
                m_scrollerOffset = 0.0f;
            }
            if (OnOffsetChanged != null)
            {
                OnOffsetChanged(m_scrollerOffset);
            }

        }

        /// <summary>
        /// Past a reached limit, movement further outward is damped by 1 - clamp01(overstep /
        /// halfField). With a half field of 200 and the view start 50 before the first entry, a -10
        /// move becomes -7.5. Movement back inside is not damped.
        /// </summary>
        private float GetFilteredValue(float in_delta_of_delta)
        {
            float newValue = 0f;

            if (m_minLimitReached || m_maxLimitReached)
            {
                float startValue, endValue;
                GetCurrentScrollRange(out startValue, out endValue);

                float minOverstep = 0.0f;
                float maxOverstep = 0.0f;
                if (m_minLimitFound)
                {
                    minOverstep = m_minLimitStart - startValue;
                }

                if (m_maxLimitFound)
                {
                    maxOverstep = m_maxLimitStart - endValue;
                }
                

                float overstep = 0.0f;
                if (m_minLimitReached && in_delta_of_delta < 0f)
                {
                    overstep = minOverstep;
                }

                if (m_maxLimitReached && in_delta_of_delta > 0f)
                {
                    // maxOverstep is negative when the view end is past the last entry, so it is
                    // negated. With m_maxLimitStart 1000 and the end at 1080, the overstep is 80.
                    overstep = -maxOverstep;
                }

                float localOverstep = overstep / m_scrollViewFieldHalfSize;
                localOverstep = Mathf.Clamp01(localOverstep);
                localOverstep = 1f - localOverstep;

                newValue = m_currentScrollValue + in_delta_of_delta * localOverstep;
            }
            else
            {
                newValue = m_currentScrollValue + in_delta_of_delta;
            }

            return newValue;
        }

        /// <summary>
        /// Scans the bound views for the lowest and highest position and for the one spanning the
        /// current scroll value. It then sets the min and max limit flags, which count only when
        /// index 0 or the last index is among the bound views. Does nothing when no view is bound.
        /// </summary>
        void UpdateLimitsAndBaseItem()
        {
            if (m_usedItemElementSet.Count == 0)
            {
                return;
            }
            PureScrollItem minElement = m_usedItemElementSet.First();
            PureScrollItem maxElement = minElement;
            m_lastUpdateBaseItem = null;
            foreach (PureScrollItem element in m_usedItemElementSet)
            {
                if (element.PositionOnScroll < minElement.PositionOnScroll)
                {
                    minElement = element;
                }
                if (element.PositionOnScroll > maxElement.PositionOnScroll)
                {
                    maxElement = element;
                }
                if (IsElementOnStartScroll(element))
                {
                    m_lastUpdateBaseItem = element;
                }
            }

            // With no view spanning the view start, the base view is the lowest one if it lies
            // ahead of the start, otherwise the highest.
            if (m_lastUpdateBaseItem == null)
            {
                if (minElement.PositionOnScroll > m_currentScrollValue)
                {
                    m_lastUpdateBaseItem = minElement;
                }
                else
                {
                    m_lastUpdateBaseItem = maxElement;
                }
            }

            m_lastUpdateMinVisibleItem = minElement;
            m_lastUpdateManVisibleItem = maxElement;
            float startScrollValue;
            float endScrollValue;
            GetCurrentScrollRange(out startScrollValue, out endScrollValue);
            if (minElement.Index == 0)
            {
                m_minLimitFound = true;
                float endLimitValue;
                GetElementBounds(minElement, out m_minLimitStart, out endLimitValue);
                if (startScrollValue <= m_minLimitStart)
                {
                    m_minLimitReached = true;
                }
                else
                {
                    m_minLimitReached = false;
                }
            }
            else
            {
                m_minLimitFound = false;
                m_minLimitReached = false;
            }

            bool lastMaxLimitReached = m_maxLimitReached;
            if (maxElement.Index == ItemsData.Count - 1)
            {
                m_maxLimitFound = true;
                float beginLimitValue;
                GetElementBounds(maxElement, out beginLimitValue, out m_maxLimitStart);
                if (endScrollValue >= m_maxLimitStart)
                {
                    m_maxLimitReached = true;
                }
                else
                {
                    m_maxLimitReached = false;
                }
            }
            else
            {
                m_maxLimitFound = false;
                m_maxLimitReached = false;
            }
        }

        /// <summary>
        /// Runs only after coasting ends. It moves the view toward the limit that is exceeded, or,
        /// when both are reached or the content is shorter than the view, uses LimitBackMoveType.
        /// </summary>
        void BackToLimits()
        {
            if (m_minLimitReached || m_maxLimitReached)
            {
                float delta = 0f;
                float startValue, endValue;
                GetCurrentScrollRange(out startValue, out endValue);

                float minOverstep = 0.0f;
                float maxOverstep = 0.0f;
                if (m_minLimitFound)
                {
                    minOverstep = m_minLimitStart - startValue;
                }

                if (m_maxLimitFound)
                {
                    maxOverstep = m_maxLimitStart - endValue;
                }

                var tempMoveBackType = PureScrollLimitBackMoveEnum.TO_BEGIN;

                if (m_minLimitReached && !m_maxLimitReached)
                {
                    tempMoveBackType = PureScrollLimitBackMoveEnum.TO_BEGIN;
                }else if (!m_minLimitReached && m_maxLimitReached)
                {
                    tempMoveBackType = PureScrollLimitBackMoveEnum.TO_END;
                }else if((m_minLimitReached && m_maxLimitReached) || m_scrollContentSize < m_scrollViewFieldSize )
                {
                    tempMoveBackType = m_limitBackMoveType;
                }

                switch (tempMoveBackType)
                {
                    case PureScrollLimitBackMoveEnum.TO_BEGIN:
                        if (startValue < m_minLimitStart)
                        {
                            // When the configured mode is not TO_BEGIN, the backward correction is
                            // capped by the end overstep, so the content end is not pulled before
                            // the view end.
                            if (m_maxLimitFound && maxOverstep > 0f)
                            {
                                if (m_limitBackMoveType != PureScrollLimitBackMoveEnum.TO_BEGIN)
                                {
                                    minOverstep = Mathf.Min(minOverstep, maxOverstep);
                                }
                            }
                            delta = minOverstep * ReturnSpeed * PureTimer.DeltaTime;
                            if (Mathf.Abs(delta) > Mathf.Abs(minOverstep) || Mathf.Abs(delta) < 1f)
                            {
                                delta = minOverstep;
                            }
                        }
                        break;
                    case PureScrollLimitBackMoveEnum.TO_CENTER:
                        // For example, content 250 in a 400 field at scroll value -50: minOverstep
                        // is 50, maxOverstep is -100, and the center is -25. The view moves to
                        // -75, which centers the content.
                        float centerOverstep = (minOverstep + maxOverstep) * 0.5f;
                        delta = centerOverstep * ReturnSpeed * PureTimer.DeltaTime;
                        if (Mathf.Abs(delta) > Mathf.Abs(centerOverstep) || Mathf.Abs(delta) < 1f)
                        {
                            delta = centerOverstep;
                        }
                        break;
                    case PureScrollLimitBackMoveEnum.TO_END:
                        if (endValue > m_maxLimitStart)
                        {
                            // When the configured mode is not TO_END, the forward correction is
                            // capped by the start overstep, so the first entry is not pushed past
                            // the view start.
                            if (m_minLimitFound && minOverstep < 0f)
                            {
                                if (m_limitBackMoveType != PureScrollLimitBackMoveEnum.TO_END)
                                {
                                    maxOverstep = Mathf.Max(minOverstep, maxOverstep);
                                }
                            }
                            delta = maxOverstep * ReturnSpeed * PureTimer.DeltaTime;
                            if (Mathf.Abs(delta) > Mathf.Abs(maxOverstep) || Mathf.Abs(delta) < 1f)
                            {
                                delta = maxOverstep;
                            }
                        }
                        break;
                }


                float newValue = m_currentScrollValue + delta;
                SetScrollValue(newValue);
            }
        }

        /// <summary>
        /// The scroller is always repositioned, but a rebind is flagged only when the value
        /// differs.
        /// </summary>
        void SetScrollValue(float in_scrollValue)
        {
            if (m_currentScrollValue != in_scrollValue)
            {
                m_needUpdate = true; // set need update visible elements only if scroll value has been changed
                m_currentScrollValue = in_scrollValue;
                UpdateOffsetPosition();
            }

            m_currentScrollValue = in_scrollValue;
            switch (ScrollOrientation)
            {
                case PureScrollStyle.Horizontal:
                    // The scroller sits at -(value + half field). With a 400 field, value 0 puts
                    // it at -200 and value 300 at -500.
                    Scroller.Transform.X = -in_scrollValue - m_scrollViewFieldHalfSize;
                    break;
                case PureScrollStyle.Vertical:
                    Scroller.Transform.Y = -in_scrollValue - m_scrollViewFieldHalfSize;
                    break;
            }

        }

        private void GetCurrentScrollRange(out float out_beginScrollRangeValue, out float out_endScrollRangeValue)
        {
            out_beginScrollRangeValue = m_currentScrollValue;
            out_endScrollRangeValue = m_currentScrollValue + WidgetAreaSize;
        }

        /// <summary>
        /// Widens the view range by VisibleScrollOffset on each side. Views inside this wider range
        /// stay bound, so they are ready before they scroll in.
        /// </summary>
        private void GetCurrentScrollVisibleRange(out float out_beginVisibleScrollRangeValue, out float out_endVisibleScrollRangeValue)
        {
            out_beginVisibleScrollRangeValue = m_currentScrollValue - VisibleScrollOffset;
            out_endVisibleScrollRangeValue = m_currentScrollValue + WidgetAreaSize + VisibleScrollOffset;
        }

        private float GetDraggDeltaValue()
        {
            float deltaValue = 0f;
            switch (ScrollOrientation)
            {
                case PureScrollStyle.Horizontal:
                    // Horizontal travel is negated, so moving the pointer toward +x lowers the
                    // scroll value, while vertical travel is used as is. Both are scaled by the
                    // camera's AspectDPI.
                    deltaValue = -(MonoSingleton<TouchControl>.get.mousePosition.x - m_lastStartDraggControllerValue);
                    break;
                case PureScrollStyle.Vertical:
                    deltaValue = MonoSingleton<TouchControl>.get.mousePosition.y - m_lastStartDraggControllerValue;
                    break;
            }
            deltaValue *= PureCamera.Instance.AspectDPI;
            return deltaValue;
        }

        /// <summary>
        /// Shifts only the index numbers of bound views; their data and positions are left
        /// unchanged. A later UpdateItemElements(true) rebinds the base view to the data at its new
        /// index.
        /// </summary>
        public void ForceIndexOffsetForVisibleElements(int in_offset)
        {
            foreach (PureScrollItem item in m_usedItemElementSet)
            {
                item.Index = item.Index + in_offset;
            }
        }

        void ClearAllVisibleItems()
        {
            foreach (PureScrollItem item in m_usedItemElementSet)
            {
                if (item.RootWidget.Active)
                {
                    item.RootWidget.Active = false;
                }
                m_freeItemElementSet.Add(item);
            }
            m_usedItemElementSet.Clear();
        }

        /// <summary>
        /// Frees the bound views that left the widened range or whose index is past the data, and
        /// ensures a base view, starting a fresh one at index 0 and position 0. It then fills free
        /// views backward from the lowest bound view and forward from the highest, packing each
        /// against its neighbour, and finally refreshes the limits.
        /// </summary>
        public void UpdateItemElements(bool in_updateVisibleItemsFirst)
        {
            InitializeItemElements();
            if (!Initialized)
            {
                return;
            }
            if (ItemsData == null || ItemsData.Count == 0)
            {
                return;
            }

            // A full rebuild rebinds the base view to its data (index clamped to the last entry),
            // so a data change shows in it, then frees every bound view. The base view keeps its
            // position and anchors the refill.
            if (in_updateVisibleItemsFirst)
            {
                if (m_lastUpdateBaseItem != null)
                {
                    var tempIndex = m_lastUpdateBaseItem.Index;
                    if(tempIndex >= ItemsData.Count)
                    {
                        tempIndex = ItemsData.Count - 1;
                    }
                    m_lastUpdateBaseItem.Index = tempIndex;
                    m_lastUpdateBaseItem.ScrollItemData = ItemsData[tempIndex];
                    m_lastUpdateBaseItem.Refresh(m_lastUpdateBaseItem.ScrollItemData);
                }

                ClearAllVisibleItems();
            }

            float beginVisibleScrollRangeValue, endVisibleScrollRangeValue;
            GetCurrentScrollVisibleRange(out beginVisibleScrollRangeValue, out endVisibleScrollRangeValue);

            m_usedItemElementSet.RemoveWhere((PureScrollItem checkedOutOfRangeItem) => 
                {
                    var dataIndexWasOut = checkedOutOfRangeItem.Index >= ItemsData.Count;
                    bool isLeavesOfRange =  !ElementIsOnScrollRange(beginVisibleScrollRangeValue, endVisibleScrollRangeValue, checkedOutOfRangeItem) || dataIndexWasOut;
                    if ( isLeavesOfRange )
                    {
                        if (checkedOutOfRangeItem.RootWidget.Active)
                        {
                            checkedOutOfRangeItem.RootWidget.Active = false;
                        }
                        m_freeItemElementSet.Add(checkedOutOfRangeItem);
                    }
                    return isLeavesOfRange;
                });
            
            if(m_lastUpdateBaseItem != null)
            {
                if(m_lastUpdateBaseItem.Index >= ItemsData.Count)
                {
                    m_lastUpdateBaseItem = null;
                }
            }
            if (m_lastUpdateBaseItem == null)
            {
                // Takes whichever free view the set enumerates first.
                PureScrollItem minElement = m_freeItemElementSet.First();
                m_lastUpdateBaseItem = minElement;
                minElement.Index = 0;
                minElement.ScrollItemData = ItemsData[0];
                minElement.Refresh(minElement.ScrollItemData);
                SetElementPositionOnScroll(minElement, 0f);
            }

            if (m_lastUpdateBaseItem != null)
            {
                if (!m_usedItemElementSet.Contains(m_lastUpdateBaseItem))
                {
                    bool tempIsOnScrollRange = ElementIsOnScrollRange(beginVisibleScrollRangeValue, endVisibleScrollRangeValue, m_lastUpdateBaseItem);
                    if (tempIsOnScrollRange)
                    {
                        m_freeItemElementSet.Remove(m_lastUpdateBaseItem);
                        m_usedItemElementSet.Add(m_lastUpdateBaseItem);
                        if (!m_lastUpdateBaseItem.RootWidget.Active)
                        {
                            m_lastUpdateBaseItem.RootWidget.Active = true;
                        }
                    }
                }
            }


            PureScrollItem minPartitelElement = null;
            if (m_usedItemElementSet.Count > 0)
            {
                minPartitelElement = m_usedItemElementSet.First();
                foreach (PureScrollItem element in m_usedItemElementSet)
                {
                    if (element.PositionOnScroll < minPartitelElement.PositionOnScroll)
                    {
                        minPartitelElement = element;
                    }
                }
            }
            else
            {
                minPartitelElement = m_lastUpdateBaseItem;
            }

            float minPosBeginValue, minPosEndValue;
            GetElementBounds(minPartitelElement, out minPosBeginValue, out minPosEndValue);
            int minIndex = minPartitelElement.Index;
            // Filling backward stops at index 0, when the range start is covered, or when no free
            // view is left. Each view is refreshed before it is measured, so flexible sizes are
            // placed correctly.
            while (minPosBeginValue > beginVisibleScrollRangeValue && minIndex != 0 && m_freeItemElementSet.Count > 0)
            {
                --minIndex;
                // First() throws on an empty set, so the loop also stops when the free set is
                // empty.
                PureScrollItem element = m_freeItemElementSet.First();
                element.Index = minIndex;
                element.ScrollItemData = ItemsData[minIndex];
                element.Refresh(element.ScrollItemData);
                // The view is placed so that its end meets the previous begin. For example, a
                // begin of 300 and a 120-unit view give a position of 180.
                float elementRealSize = GetElementRealSize(element);
                float nextScrollValue = minPosBeginValue - elementRealSize;
                SetElementPositionOnScroll(element, nextScrollValue);
                bool tempIsOnScrollRange = ElementIsOnScrollRange(beginVisibleScrollRangeValue, endVisibleScrollRangeValue, element);
                if (tempIsOnScrollRange)
                {
                    m_freeItemElementSet.Remove(element);
                    m_usedItemElementSet.Add(element);
                    if (!element.RootWidget.Active)
                    {
                        element.RootWidget.Active = true;
                    }
                }
                GetElementBounds(element, out minPosBeginValue, out minPosEndValue);
            }

            PureScrollItem maxPartitelElement = null;
            if (m_usedItemElementSet.Count > 0)
            {
                maxPartitelElement = m_usedItemElementSet.First();
                foreach (PureScrollItem element in m_usedItemElementSet)
                {
                    if (element.PositionOnScroll > maxPartitelElement.PositionOnScroll)
                    {
                        maxPartitelElement = element;
                    }
                }
            }
            else
            {
                maxPartitelElement = m_lastUpdateBaseItem;
            }

            float maxPosBeginValue, maxPosEndValue;
            GetElementBounds(maxPartitelElement, out maxPosBeginValue, out maxPosEndValue);

            int maxIndex = maxPartitelElement.Index;
            int maxContentIndex = ItemsData.Count - 1;
            // Filling forward stops at the last data index, when the range end is covered, or when
            // no free view is left. Each new view starts where the previous one ends.
            while (maxPosEndValue < endVisibleScrollRangeValue && (maxIndex != maxContentIndex && m_freeItemElementSet.Count > 0))
            {
                ++maxIndex;
                PureScrollItem element = m_freeItemElementSet.First();
                element.Index = maxIndex;
                element.ScrollItemData = ItemsData[maxIndex];
                element.Refresh(element.ScrollItemData);
                float nextScrollValue = maxPosEndValue;
                SetElementPositionOnScroll(element, nextScrollValue);
                bool tempIsOnScrollRange = ElementIsOnScrollRange(beginVisibleScrollRangeValue, endVisibleScrollRangeValue, element);
                if (tempIsOnScrollRange)
                {
                    m_freeItemElementSet.Remove(element);
                    m_usedItemElementSet.Add(element);
                    if (!element.RootWidget.Active)
                    {
                        element.RootWidget.Active = true;
                    }
                }
                GetElementBounds(element, out maxPosBeginValue, out maxPosEndValue);
            }

            UpdateLimitsAndBaseItem();
        }

        /// <summary>
        /// Uses whichever bound view the set enumerates first, not necessarily the lowest one. The
        /// stored size is only set when flexible sizes are enabled.
        /// </summary>
        public void ControlScrollToBeginStepValue()
        {
            _scrollToBeginStepValue = null;
            if (!Initialized)
            {
                return;
            }

            if(m_usedItemElementSet == null || m_usedItemElementSet.Count == 0)
            {
                return;
            }

            PureScrollItem firstDataItem = m_usedItemElementSet.FirstOrDefault();
            if(firstDataItem != null)
            {
                SetupScrollToBeginStepValueForFlexible(firstDataItem);
            }
        }

        /// <summary>
        /// Bounds are the view's scroll position plus its own current size along the axis. A view
        /// at 200 that is 150 long spans 200 to 350.
        /// </summary>
        private void GetElementBounds(PureScrollItem in_item, out float out_beginValue, out float out_endValue)
        {
            float beginValue = in_item.PositionOnScroll; 
            float endValue = in_item.PositionOnScroll + GetElementRealSize(in_item);
            out_beginValue = beginValue;
            out_endValue = endValue;
        }

        private bool IsElementOnStartScroll(PureScrollItem in_item)
        {
            float beginValue, endValue;
            GetElementBounds(in_item, out beginValue, out endValue);
            return beginValue <= m_currentScrollValue && endValue > m_currentScrollValue;
        }

        /// <summary>
        /// The pivot offset uses the default element size, not the view's own size. With ON_CENTER,
        /// 100-unit elements and position 300, the coordinate is 350. The cross axis is set to
        /// elementsOffset.
        /// </summary>
        private void SetElementPositionOnScroll(PureScrollItem in_item, float in_elementScrollValue)
        {
            in_item.PositionOnScroll = in_elementScrollValue;
            float elementOffset = 0f;
            switch (m_itemPivotPosType)
            {
                case PureScrollItemPivotPosEnum.ON_BEGIN:
                    elementOffset = 0.0f;
                    break;
                case PureScrollItemPivotPosEnum.ON_CENTER:
                    elementOffset = this.ElementDefaultSize * 0.5f;
                    break;
                case PureScrollItemPivotPosEnum.ON_END:
                    elementOffset = this.ElementDefaultSize;
                    break;
            }
            switch (ScrollOrientation)
            {
                case PureScrollStyle.Horizontal:
                    in_item.Transform.X = in_elementScrollValue + elementOffset;
                    in_item.Transform.Y = this.elementsOffset;
                    break;
                case PureScrollStyle.Vertical:
                    in_item.Transform.X = this.elementsOffset;
                    in_item.Transform.Y = in_elementScrollValue + elementOffset;
                    break;
            }
            in_item.Transform.UpdateTransform();
        }

        /// <summary>
        /// Comparisons are strict, so a view that only touches an edge is out of range. With a
        /// range of 0 to 400, a view from 0 to 100 is in range, but one from 400 to 500 is not.
        /// </summary>
        private bool ElementIsOnScrollRange(float in_beginRangeScrollValue, float in_endRangeScrollValue, PureScrollItem in_item)
        {
            bool rangeIsOn = false;
            float beginValue, endValue;
            GetElementBounds(in_item, out beginValue, out endValue);
            if ((beginValue > in_beginRangeScrollValue && beginValue < in_endRangeScrollValue)
                || (endValue > in_beginRangeScrollValue && endValue < in_endRangeScrollValue)
                || (beginValue < in_beginRangeScrollValue && endValue > in_endRangeScrollValue))
            {
                rangeIsOn = true;
            }
            return rangeIsOn;
        }

        /// <summary>
        /// Runs while the drag lasts, sampling the pointer every 0.01 s. At a steady 10 px per
        /// sample, inertia settles at 9, because x = (x + 1) * 0.9. The vertical branch measures
        /// from the top of the screen, which flips its sign to match the vertical drag direction.
        /// </summary>
        IEnumerator InertionRoutine()
        {
            TouchControl touchControl = MonoSingleton<TouchControl>.get;
            if (style == PureScrollStyle.Horizontal)
            {
                float mousePos = touchControl.mousePosition.x;
                while (m_isDragged)
                {
                    float delta = touchControl.mousePosition.x - mousePos;
                    mousePos = touchControl.mousePosition.x;
                    m_inertion = m_inertion + delta * 0.1f;
                    m_inertion = m_inertion * 0.9f;
                    if (this.enabled)
                    {
                        yield return StartCoroutine(PureTimer.Wait(0.01f));
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                float mousePos = Screen.height - touchControl.mousePosition.y;
                while (m_isDragged)
                {
                    float delta = Screen.height - touchControl.mousePosition.y - mousePos;
                    mousePos = Screen.height - touchControl.mousePosition.y;
                    m_inertion = m_inertion + delta * 0.1f;
                    m_inertion = m_inertion * 0.9f;
                    yield return StartCoroutine(PureTimer.Wait(0.01f));
                }
            }
            if (this.enabled)
            {
                yield return StartCoroutine(PureTimer.Wait(0.01f));
            }
        }

        /// <summary>
        /// After release, each 0.01 s tick decays inertia by 0.9 and subtracts it from the scroll
        /// value, until it drops to 0.1 or below. Reaching either limit zeroes it at once.
        /// </summary>
        IEnumerator InertionOffRoutine()
        {
            while (Mathf.Abs(m_inertion) > 0.1f)
            {
                if (m_minLimitReached || m_maxLimitReached)
                {
                    m_inertion = 0f;
                }
                else
                {
                    float newValue = m_currentScrollValue;
                    m_inertion = m_inertion * 0.9f;
                    newValue += -m_inertion;
                    SetScrollValue(newValue);
                }
                yield return StartCoroutine(PureTimer.Wait(0.01f));
            }
            m_inertion = 0f;
            yield return StartCoroutine(PureTimer.Wait(0.01f));
        }

        /// <summary>
        /// A press on any child other than the prev/next buttons starts a drag candidate. It
        /// records the pointer and scroll position, clears click blocking left from the last drag,
        /// and raises OnScrollActived with true.
        /// </summary>
        void OnChildActived_PureMessageInternal(object sender)
        {
            BlockClickedMessage = false;
            if (m_NextPrevBtnsIsInited && IsPrevNextBtnExist())
            {
                if (nextPrefab == sender || prevPrefab == sender)
                {
                    return;
                }
            }
            SetCurrentgControllerValueAsLastStartDraggValue();
            m_lastStartDraggScrollValue = m_currentScrollValue;
            if (OnScrollActived != null)
            {
                OnScrollActived(true);
            }
            OnStartDragg();
        }

        void SetCurrentgControllerValueAsLastStartDraggValue()
        {
            switch (ScrollOrientation)
            {
                case PureScrollStyle.Horizontal:
                    m_lastStartDraggControllerValue = MonoSingleton<TouchControl>.get.mousePosition.x;
                    break;
                case PureScrollStyle.Vertical:
                    m_lastStartDraggControllerValue = MonoSingleton<TouchControl>.get.mousePosition.y;
                    break;
            }
            m_oldDeltaValue = 0f;
        }

        void OnChildReleased_PureMessageInternal(object sender)
        {

        }

        void OnChildClicked_PureMessageInternal(object sender)
        {
            OnChildReleased_PureMessageInternal(sender);
        }

        public float DelayOnUpdate
        {
            get
            {
                return delayOnUpdate;
            }
            set
            {
                delayOnUpdate = value;
            }
        }

        public PureScrollItem Item
        {
            get
            {
                return item;
            }
            set
            {
                item = value;
            }
        }

        /// <summary>
        /// Each read looks for the child first. If none is found, a "_Scroller" object is created
        /// and parented to this widget, so the getter never returns null.
        /// </summary>
        public PureWidget Scroller
        {
            get
            {
                TryFillChildStates();
                if (m_scroller == null)
                {
                    m_scroller = new GameObject(SCROLLER_CHILD_NAME).AddComponent<PureWidget>();
                    m_scroller.Transform.Parent = Transform;
                }
                return m_scroller;
            }
        }

        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                if (locked != value)
                {
                    locked = value;
                }
            }
        }

        public float ElementsOffset
        {
            get
            {
                return elementsOffset;
            }
            set
            {
                if (elementsOffset != value)
                {
                    elementsOffset = value;
                    // Changing the cross-axis offset triggers a full rebuild, which repositions
                    // every bound view.
                    this.UpdateItemElements(true);
                }
            }
        }

        public PureScrollStyle ScrollOrientation
        {
            get
            {
                return style;
            }
            set
            {
                if (style != value)
                {
                    style = value;
                }
            }
        }

        /// <summary>
        /// Taken from the Item prefab's size along the scroll axis, or 0 when no prefab is set.
        /// Sizes under 1 are logged as errors but still returned.
        /// </summary>
        public float ElementDefaultSize
        {
            get
            {
                if (Item == null)
                {
                    return 0;
                }
                float oneElementSize = ScrollOrientation == PureScrollStyle.Horizontal ? Item.Transform.Width : Item.Transform.Height;
                if (oneElementSize < 1f)
                {
                    fxLog.Error(this, "HEY! Element size is ZERO, set correct scroll element");
                }
                return oneElementSize;
            }
        }

        /// <summary>
        /// Reads the actual view's size instead of the prefab's, which is what lets flexible views
        /// pack against one another.
        /// </summary>
        public float GetElementRealSize(PureScrollItem in_item)
        {
            return ScrollOrientation == PureScrollStyle.Horizontal ? in_item.Transform.Width : in_item.Transform.Height;
        }

        /// <summary>
        /// The number of default-size elements needed to fill the area, rounded up: 400 / 100 gives
        /// 4, and 450 / 100 gives 5.
        /// </summary>
        public int VisibleItems
        {
            get
            {
                return Mathf.CeilToInt(WidgetAreaSize / ElementDefaultSize);
            }
        }

        public int RealVisibleItemsCount
        {
            get
            {
                return Mathf.CeilToInt((WidgetAreaSize + VisibleScrollOffset * 2) / ElementDefaultSize);
            }
        }

        private float WidgetAreaSize
        {
            get
            {
                return ScrollOrientation == PureScrollStyle.Horizontal ? Transform.Width : Transform.Height;
            }
        }

        public bool InitializeItemsOnAwake
        {
            get
            {
                return initializeItemsOnAwake;
            }
            set
            {
                if (initializeItemsOnAwake != value)
                {
                    initializeItemsOnAwake = value;
                }
            }
        }
        
        public bool IsFlexibleSizeSupport
        {
            get
            {
                return m_isFlexibleSizeSupport;
            }
            set
            {
                m_isFlexibleSizeSupport = value;
            }
        }
        public float VisibleScrollOffset
        {
            get
            {
                return m_visibleScrollOffset;
            }
            set
            {
                m_visibleScrollOffset = value;
            }
        }
        public PureScrollLimitBackMoveEnum LimitBackMoveType
        {
            get
            {
                return m_limitBackMoveType;
            }
            set
            {
                m_limitBackMoveType = value;
            }
        }

        public PureScrollItemPivotPosEnum ItemPivotPosType
        {
            get
            {
                return m_itemPivotPosType;
            }
            set
            {
                m_itemPivotPosType = value;
            }
        }

        /// <summary>
        /// Matches by data reference. It returns null when that data is not bound to any view that
        /// is currently shown.
        /// </summary>
        public PureScrollItem GetUsedElementItem(IScrollItemData data)
        {
            if (m_usedItemElementSet == null)
            {
                return null;
            }
            foreach (PureScrollItem item in m_usedItemElementSet)
            {
                if (item.ScrollItemData == data)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the live set, not a copy, so changes made by the caller affect the list.
        /// </summary>
        public HashSet<PureScrollItem> GetUsedElementItems()
        {
            return m_usedItemElementSet;
        }

        public class ScrollItemDataInternal
        {
            public PureScrollItem Item;
        }

        void OnDrawGizmos()
        {
        }
    }
}
