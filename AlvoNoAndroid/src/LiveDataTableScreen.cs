/*
 * Shows a live event list one page at a time using two flip assemblies: slot 0 of
 * _FlipAssemblyList holds the page on show and slot 1 holds the page it replaced. A layout must be
 * parsed first, with ParseLayoutFreeForm or ParseLayoutGeneralForm; this builds the page positions
 * from LiveDataTextResolver's event list and creates the first assembly. UpdateBands then picks a
 * page, swaps the slots, loads the page into slot 0, runs the entering and leaving transitions,
 * and publishes the page's data back into the live container. Update rebuilds positions after an
 * event-list change and steps an automatic highlight through slot 0's bands on a timer, while
 * touches, script calls and paging methods change highlights and pages directly. PauseUpdating
 * blocks paging, transitions and auto highlight, and switching it on during a flip can snap back
 * to the assembly that was leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Media;
using ZalvaTro.Download;
using RENRORIX.Contracts;
using RENRORIX;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;


using CommonItem.Calculators;
using ContentManager.DataModel;
using AlvoNo.LdTable;

namespace AlvoNo
{
    public class LiveDataTableScreen : GameScreen, ILiveDataTableScreen
    {
        private const bool RunShims = true;
        
        /// <summary>
        /// Table's internal panel scaler that contains band assemblies.
        /// </summary>
        private LiveDataAssembly _Assembly1;
        /// <summary>
        /// Set by ParseLayoutFreeForm; read and cleared by the Assembly2 getter.
        /// </summary>
        private bool             _2ndAssemblyNeedsCreation;
        private LiveDataAssembly _Assembly2;
        /// <summary>
        /// Two flip slots. Index 0 is the assembly showing the current page and taking input and
        /// auto highlight; index 1 is the one it replaced, kept for its leaving transition. Both
        /// are null until the first SwapAssemblies.
        /// </summary>
        private readonly LiveDataAssembly[] _FlipAssemblyList;
        /// <summary>
        /// Requests a rebuild of page positions on the next Update.
        /// </summary>
        private bool             _UpdatedEventList;

        // layout placements, positions and sizes
        private TableLayoutHelper _LayoutHelper;
        /// <summary>
        /// One entry per page, built by UpdatePositionInfo; its count bounds every page index used
        /// in this screen.
        /// </summary>
        protected List<AssemblyPositionInfo> PositionInfoCollection = new List<AssemblyPositionInfo>();

        // transitions
        private CmpTransitionCalculator _InCalculatorEntering;
        /// <summary>
        /// Together with _InCalculatorEntering this is the In pair, and the two below are the Out
        /// pair. UpdateAssemblyToPage's result chooses which pair a flip uses.
        /// </summary>
        private CmpTransitionCalculator _InCalculatorLeaving;
        private CmpTransitionCalculator _OutCalculatorEntering;
        private CmpTransitionCalculator _OutCalculatorLeaving;
        /// <summary>
        /// When true, the previous assembly finishes leaving before the new one starts entering;
        /// set through TransitionOutIsCopyOfIn.
        /// </summary>
        private bool _TransPreviousOutFirst;

        // auto time highlight
        private TimeSpan _NextHighlightTime;
        /// <summary>
        /// -1 means no band has been auto-highlighted on the current page yet; otherwise it is the
        /// event index last highlighted by the timer or by a press.
        /// </summary>
        private int        _AutoHighlightIndex = -1;

        private bool _PausingUpdate;
        /// <summary>
        /// Set when pausing starts. It stops the next wrap past the last page from reporting the
        /// list done, and UpdateBands clears it.
        /// </summary>
        private bool _IgnoreDoneAfterResetPaused;

        protected LiveDataAssembly Assembly2
        {
            get
            {
                // Created on the first read after ParseLayoutFreeForm sets the flag, and only for
                // a free-form layout. The flag is cleared either way, so for any other layout this
                // stays null and SwapAssemblies keeps reusing _Assembly1.
                if (_2ndAssemblyNeedsCreation)
                {
                    _2ndAssemblyNeedsCreation = false;
                    if (_LayoutHelper.Layout is FreeFormEventListLayout)
                        _Assembly2 = CreateAssembly(OnUserPressAssembly);
                }
                return _Assembly2;
            }
        }

        /// <summary>
        /// Receiver that is told about user interaction and the list's end, and that supplies the
        /// highlight settings and the engine.
        /// </summary>
        public LiveDataReceiverComponent LiveDataComponent { get; set; }
        /// <summary>
        /// LiveDataTextResolver holds the live container this screen reads events from and writes
        /// page data into; AssembliesResolver holds the copy the assemblies read.
        /// </summary>
        public ITextResolver LiveDataTextResolver          { get; set; }
        public ITextResolver AssembliesResolver            { get; set; }

        public TransitionData TransitionIn { get; set; }
        public TransitionData TransitionOut { get; set; }

        public bool            StoreLastScrollPosition     { get; set; }

        /// <summary>
        /// Gets or sets the pause updating.
        /// </summary>
        /// <value>The pause updating.</value>
        public bool PauseUpdating
        {
            get
            {
                return _PausingUpdate;
            }
            set
            {
                // Only a false-to-true change acts here. It marks that the next wrap must not
                // report the list done, and if a previous assembly exists it cuts short any flip
                // still in progress.
                if (!_PausingUpdate && value)
                {
                    _IgnoreDoneAfterResetPaused = true;
                    if (_FlipAssemblyList[1] != null)
                    {
                        HandlePauseUpdating();
                    }
                }
                _PausingUpdate = value;
            }
        }

        /// <summary>
        /// Offset to the top of page
        /// </summary>
        public int CurrentPosition { get; set; }

        private int _CurrentPage = 0;
        public int CurrentVisiblePage
        {
            get
            {
                return _CurrentPage;
            }
            set
            {
                // Clamps the value into the page range. With 3 pages, 7 becomes 2; a negative
                // value or an empty collection gives 0.
                if (value < 0 || PositionInfoCollection == null || !PositionInfoCollection.Any())
                    value = 0;
                else if (value >= PositionInfoCollection.Count)
                    value = PositionInfoCollection.Count - 1;
                // Listeners are told only on a real change, after clamping.
                if (_CurrentPage != value)
                {
                    _CurrentPage = value;
                    if (OnCurrentPageChanged != null)
                        OnCurrentPageChanged(_CurrentPage);
                }
            }
        }
        /// <summary>
        /// Index of the last page, or 0 when there are none.
        /// </summary>
        public int LastVisiblePage
        {
            get
            {
                int lastPage = 0;
                if (PositionInfoCollection != null && PositionInfoCollection.Any())
                {
                    lastPage = PositionInfoCollection.Count - 1;
                }
                return lastPage;
            }
        }

        public OnCurrentPageIndexChangedDelegate OnCurrentPageChanged { get; set; }
        
        /// <summary>
        /// UpdateNextPage, UpdatePreviousPage, and the first call while slot 0 is empty take the
        /// flipping path in UpdateBands. The other values reload the current page, or page 0 for
        /// ResetToFirstPage, in place without a transition.
        /// </summary>
        public enum UpdateEventsType
        {
            UpdateCurrentPage,
            UpdateCurrentPageResetDuration,
            UpdateNextPage,
            UpdatePreviousPage,
            ResetToFirstPage
        };
        

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDataTableScreen"/> class.
        /// </summary>
        /// <param name="parentScreen">The parent screen.</param>
        /// <param name="contentManager">The renrorix content manager.</param>
        /// <param name="name">The name.</param>
        public LiveDataTableScreen(IGameScreen parentScreen, IMCPContentMgr contentManager, string name, PanelScaler parentscaler = null, int startingwidth = 0, int startingheight = 0)
            : base(parentScreen, contentManager, name, parentscaler, startingwidth, startingheight)
        {
            StatusCode = 1; // to reset values initialised in PanelScaler()
            _FlipAssemblyList = new LiveDataAssembly[2];
            // Every drag kind goes to the same handler, so any drag counts as user interaction.
            OnVerticalDragGesture += OnAnyDragInput;
            OnFreeDragGesture += OnAnyDragInput;
            OnHorizontalDragGesture += OnAnyDragInput;
            // The screen starts out done; once an assembly is in slot 0, the Done property also
            // requires that assembly to be visible and done.
            _Done = true;
        }
        public void OnAnyDragInput(GestureSample gesture, ref bool handled)
        {
            LiveDataComponent?.ResetDurationsDueToInteraction();
            // Left unhandled so the drag still reaches whatever else processes it.
            handled = false;
        }

        /// <summary>
        /// Makes the screen neither block nor be blocked for draw, update and input, clips drawing
        /// to its region, and attaches it to its parent before showing it.
        /// </summary>
        public void SetupScreen()
        {
            OverrideDrawBlocked         = false;
            OverrideUpdateBlocked       = false;
            OverrideInputBlocked        = false;

            BlocksDraw                  = false;
            BlocksInput                 = false;
            BlocksUpdate                = false;

            ClipToRegion                = true;

            // Offset by 0.2 from the parent's depth; CreateAssembly offsets each assembly a
            // further 0.001 from this screen's depth.
            Depth = Parent.Depth - 0.2F;
            Initialize(Parent, true);
            Visible = true;
        }
        /// <summary>
        /// Prepares a free-form layout at the given size: it builds the pages, creates the first
        /// assembly with the touch callback, marks the second assembly for lazy creation, and
        /// builds the transition calculators. TransitionIn and TransitionOut must be set before
        /// this call. UpdatePositionInfo clones LiveDataTextResolver's container while
        /// AssembliesResolver is unset, so that resolver has to be assigned first.
        /// </summary>
        public void ParseLayoutFreeForm(FreeFormEventListLayout layout, int width, int height)
        {
            _LayoutHelper = new TableLayoutHelper(LiveDataComponent, layout);
            _LayoutHelper.ContentPagingType = EventListContent.PagingType.Container;
            _LayoutHelper.TableWidth = width;
            _LayoutHelper.TableHeight = height;
            _LayoutHelper.ConfigureFillDirection();
            _LayoutHelper.TotalWidth = _LayoutHelper.TableWidth;
            _LayoutHelper.TotalHeight = _LayoutHelper.TableHeight;
            UpdatePositionInfo();
            _Assembly1 = CreateAssembly(OnUserPressAssembly);
            _Assembly1.Updateable = true;
            _Assembly1.SetStateofPlayableComponents(true);
            // Only a flag; the Assembly2 getter creates the second assembly the first time
            // SwapAssemblies needs it.
            _2ndAssemblyNeedsCreation = true;

            ParseTransitions();
        }
        /// <summary>
        /// Builds a table-sized assembly that shares the screen's layout helper. A null delegate
        /// leaves it without a touch callback, so presses on its bands never reach OnUserPressBand.
        /// </summary>
        private LiveDataAssembly CreateAssembly(LiveDataAssembly.AssemblyTouchedDelegate assemblyTouchDelegate)
        {
            LiveDataAssembly liveDataAssembly = new LiveDataAssembly(this, _ContentManager, this, Name, _LayoutHelper.TableWidth, _LayoutHelper.TableHeight);
            liveDataAssembly.Depth = Depth - 0.001F;
            liveDataAssembly.Visible = true;
            liveDataAssembly.Width = _LayoutHelper.TableWidth;
            liveDataAssembly.Height = _LayoutHelper.TableHeight;
            liveDataAssembly.Updateable = true;
            liveDataAssembly.ActiveArea = true;
            liveDataAssembly.LayoutHelper = _LayoutHelper;
            if (assemblyTouchDelegate != null)
                liveDataAssembly.OnAssemblyTouched += assemblyTouchDelegate;
            return liveDataAssembly;
        }
        public override void OnChildComponentProcessedAnyGesture(ScreenComponent triggeringComponent)
        {
            // The receiver component is notified before the base handling runs.
            LiveDataComponent?.OnChildComponentProcessedAnyGesture(triggeringComponent);
            base.OnChildComponentProcessedAnyGesture(triggeringComponent);
        }
        /// <summary>
        /// Same set-up as the free-form case, but sized from the screen's own Width and Height.
        /// There is no touch callback, no second assembly, and no transition calculators are built
        /// here, so SwapAssemblies keeps _Assembly1 in slot 0.
        /// </summary>
        public void ParseLayoutGeneralForm(EventListLayout layout)
        {
            _LayoutHelper = new TableLayoutHelper(LiveDataComponent,layout);
            _LayoutHelper.ContentPagingType = EventListContent.PagingType.Container;
            _LayoutHelper.TableWidth = Width;
            _LayoutHelper.TableHeight = Height;
            _LayoutHelper.ConfigureFillDirection();
            _LayoutHelper.TotalWidth = _LayoutHelper.TableWidth;
            _LayoutHelper.TotalHeight = _LayoutHelper.TableHeight;
            UpdatePositionInfo();
            _Assembly1 = CreateAssembly(null);
            _Assembly1.Updateable = true;
            _Assembly1.SetStateofPlayableComponents(true);
            _2ndAssemblyNeedsCreation = false;
        }

        /// <summary>
        /// Drives paging. Next, previous and the very first call choose a new index, flip the
        /// assemblies and transition; the other types reload the current page or page 0 in place
        /// and restart auto highlighting. Both paths then publish the page's data to the live
        /// container.
        /// </summary>
        public void UpdateBands(GameTime gametime, UpdateEventsType updateType)
        {
            if (PauseUpdating)
            {
                return;
            }
            if (updateType == UpdateEventsType.UpdateNextPage || updateType == UpdateEventsType.UpdatePreviousPage || _FlipAssemblyList[0] == null)
            {
                //start of slideshow and resetting everything to default state
                int index = CurrentVisiblePage;
                bool transInForward;
                // UpdatePositionInfo sets CurrentPosition to -1. So the first flip after the event
                // list is rebuilt, including the first call after a layout is parsed, stays on the
                // current page instead of stepping.
                if (CurrentPosition == -1)
                {
                    index = CurrentVisiblePage;
                }
                else if (updateType == UpdateEventsType.UpdatePreviousPage && index > 0)
                {
                    //go back but don't go below first index
                    index--;
                    //stray edge case
                    if (index >= PositionInfoCollection.Count)
                    {
                        // Covers a page list that has shrunk below the current page. For example,
                        // on page 4 with only 2 pages left, index 3 becomes 1.
                        index = PositionInfoCollection.Count - 1;
                    }
                }
                else if (updateType == UpdateEventsType.UpdateNextPage)
                {
                    // With no collection lastIndex stays 0, so every next step wraps to page 0.
                    int lastIndex = 0;
                    if (PositionInfoCollection != null)
                    {
                        lastIndex = PositionInfoCollection.Count - 1;
                    }
                    index++;
                    // Example: with 3 pages and page 2 showing, index becomes 3 and exceeds
                    // lastIndex 2. The list is reported done unless pausing has just begun, and
                    // paging restarts at 0.
                    if (index > lastIndex)
                    {
                        //hit last assembly
                        if (_IgnoreDoneAfterResetPaused == false)
                        {
                            LiveDataComponent.DoneList();
                        }
                        index = 0;
                        // The flag is read again after DoneList. If it is now set, the swap and
                        // transition are skipped and the page stays as it was.
                        if (PauseUpdating)
                        {
                            return;
                        }
                    }
                }
                // Slots are swapped before the page is loaded. The new page therefore goes into
                // the assembly that becomes slot 0, while slot 1 keeps the old page for its
                // leaving transition.
                SwapAssemblies(updateType);
                // The clamped index comes back through ref, and the return value picks between the
                // In and Out transition sets.
                transInForward = UpdateAssemblyToPage(ref index);
                TransitionAssemblies(gametime, transInForward);
                CurrentVisiblePage = index;
            }
            else
            {
                int index = CurrentVisiblePage;
                if (updateType == UpdateEventsType.ResetToFirstPage)
                {
                    index = 0;
                }
                // Reloads in place with no swap and no transition.
                UpdateAssemblyToPage(ref index);
                UnHighlightCurrentBands();
                // -1 makes the next auto-highlight tick start again from the page's first event,
                // and the timer is set to fire on the next Update.
                _AutoHighlightIndex = -1;
                HighlightTimerNextUpdate(); // next update immediately
                CurrentVisiblePage = index;
            }
            // Runs on both paths; the ignore flag set by pausing is cleared only here.
            ResetCurrentPageData();
            _IgnoreDoneAfterResetPaused = false;
        }
        /// <summary>
        /// Clamps the page index into range, records it as CurrentPosition, and loads that page's
        /// position info into slot 0, enabling slot 0 and its playable components. Returns true
        /// only when the page is page 0 with at least one event, or when slot 0 is empty. So
        /// wrapping back to the start uses the In transitions and every other page uses the Out
        /// ones. With no pages at all, slot 0 gets null position info and the result is false.
        /// </summary>
        private bool UpdateAssemblyToPage(ref int pageIndex)
        {
            bool bTransitionInForward = true;
            AssemblyPositionInfo assemblyPositionInfo = null;
            if (pageIndex < 0)
                pageIndex = 0;
            if (PositionInfoCollection != null && PositionInfoCollection.Any())
            {
                if (pageIndex >= PositionInfoCollection.Count)
                {
                    pageIndex = PositionInfoCollection.Count - 1;
                }
                CurrentPosition = pageIndex;
                assemblyPositionInfo = PositionInfoCollection[pageIndex];
            }

            if (_FlipAssemblyList[0] != null)
            {
                _FlipAssemblyList[0].SetPositionInfo(assemblyPositionInfo, AssembliesResolver, false);
                bTransitionInForward = pageIndex == 0 && assemblyPositionInfo != null &&
                                       assemblyPositionInfo.EventOnThisPage > 0;
                if (_FlipAssemblyList[0] != null)
                {
                    _FlipAssemblyList[0].Updateable = true;
                    _FlipAssemblyList[0].SetStateofPlayableComponents(true);
                }
            }


            return bTransitionInForward;
        }
        public override void Update(GameTime gameTime)
        {
            // Rebuilds page positions if the event-list flag is set, then advances auto
            // highlighting before the base update.
            if (_UpdatedEventList)
            {
                _UpdatedEventList = false;
                UpdatePositionInfo();
            }
            UpdateAutoHighlight(gameTime);
            base.Update(gameTime);
        }

        private void UpdateAutoHighlight(GameTime gameTime)
        {
            if (PauseUpdating)
            {
                return;
            }
            // Auto highlighting needs the receiver's setting turned on and at least one band in
            // slot 0.
            if (LiveDataComponent != null && LiveDataComponent.AutoHightlight)
            {
                if (_FlipAssemblyList[0]?.ItemBands != null && _FlipAssemblyList[0].ItemBands.Count > 0)
                {
                    // A new mouse press, or a new touch when a nonzero timeout is configured,
                    // pushes the next highlight HighlightTimeout milliseconds ahead, so the cycle
                    // holds off while the user interacts.
                    if ((LiveDataComponent.HighlightTimeout > 0 && _Engine.InputMgr.IsNewTouchPress()) || _Engine.InputMgr.IsNewLeftMousePress() || _Engine.InputMgr.IsNewRightMousePress())
                    {
                        // user is interacting, set highlight interval timeout
                        HighlightTimerTimeout();
                    }
                    else if (_NextHighlightTime.TotalMilliseconds - gameTime.TotalGameTime.TotalMilliseconds <= 0)
                    {
                        // timer timesout, time to remind the player of other events, highlight one of the bands
                        HighlightTimerReset();
                        // Once due, the timer is rearmed for HighlightInterval and the index
                        // advances until it reaches LastEventIndex. Example: with StartEventIndex
                        // 4 and LastEventIndex 6, bands 4, 5 and 6 light in turn, then band 6
                        // stays lit until a page change or reset sets the index back to -1.
                        if (_AutoHighlightIndex < _FlipAssemblyList[0].LastEventIndex)
                        {
                            // -1 means no band has been highlighted yet on this page, so the cycle
                            // starts at the page's first event.
                            if (_AutoHighlightIndex == -1)
                            {
                                if (_FlipAssemblyList?[0]?.PositionInfo != null)
                                    _AutoHighlightIndex = _FlipAssemblyList[0].PositionInfo.StartEventIndex;
                            }
                            else
                                _AutoHighlightIndex++;
                            // Highlights on both slots are cleared before the next band is set.
                            UnHighlightCurrentBands();
                            _FlipAssemblyList[0].SetHighlightedBand(_AutoHighlightIndex, LiveDataComponent.InteractivityOnHighlight);
                        }

                        // The container's highlighted list is refreshed on every due tick, even
                        // after the index has stopped advancing.
                        TableHighlightingChanged();
                    }
                }
            }
        }
        
        /// <summary>
        /// resets highlighted item's content in the event  item content has changed
        /// </summary>
        public void ResetItemContent()
        {
            // Re-applies the current auto highlight to slot 0 so the band's interactive content is
            // refreshed. It only runs when highlighting is both automatic and interactive and the
            // live event list is non-empty.
            if (LiveDataComponent != null && LiveDataComponent.AutoHightlight && LiveDataComponent.InteractivityOnHighlight)
            {
                if (LiveDataTextResolver?.Container?.EventList?.Count > 0)
                {
                    _FlipAssemblyList?[0]?.SetHighlightedBand(_AutoHighlightIndex, LiveDataComponent.InteractivityOnHighlight);
                }
            }
        }

        private void OnUserPressAssembly(LiveDataAssembly assembly, int eventIndex, bool eventHighlighted)
        {
            // for now only 1st assembly is allowed to receive user input 
            if (_FlipAssemblyList[0] == assembly)
                OnUserPressBand(eventIndex, eventHighlighted);
        }
        /// <summary>
        /// Event callback from assembly, when it gets user's touch on one of its bands
        /// </summary>
        private void OnUserPressBand(int eventIndex, bool eventHighlighted)
        {
            // While paused, presses change nothing.
            if (PauseUpdating)
            {
                return;
            }
            if (_FlipAssemblyList != null && _FlipAssemblyList.Length > 0 && _FlipAssemblyList[0] != null && LiveDataComponent != null)
            {
                LiveDataComponent.ResetDurationsDueToInteraction();
                // Any press resets the receiver's durations. In multi-highlight mode a press
                // toggles the pressed band, and the auto-highlight index follows it so the timer
                // continues from there.
                if (_LayoutHelper.MultiHighlight)
                {
                    _AutoHighlightIndex = eventIndex;
                    if (eventHighlighted)
                    {
                        _FlipAssemblyList[0].UnHighlightBand(eventIndex);
                    }
                    else
                    {
                        _FlipAssemblyList[0].SetHighlightedBand(eventIndex, false);
                    }
                }
                else if (!eventHighlighted)
                {
                    // In single mode, pressing an unhighlighted band replaces all highlights with
                    // that band; pressing the band already highlighted leaves highlights
                    // unchanged.
                    _FlipAssemblyList[0].UnhighlightAll();
                    _AutoHighlightIndex = eventIndex;
                    _FlipAssemblyList[0].SetHighlightedBand(eventIndex, false);
                }
            }
            // The container's list is refreshed after every unpaused press, even one that changed
            // nothing.
            TableHighlightingChanged();
        }

        /// <summary>
        /// Clears highlights on both slots, then publishes slot 0's list to the container.
        /// </summary>
        private void UnHighlightCurrentBands()
        {
            if (_FlipAssemblyList[0] != null)
            {
                _FlipAssemblyList[0].UnhighlightAll();
            }
            if (_FlipAssemblyList[1] != null)
            {
                _FlipAssemblyList[1].UnhighlightAll();
            }
            TableHighlightingChanged();
        }

        /// <summary>
        /// Starts the page flip, with transitionIn choosing the In or Out calculators. When both
        /// leaving calculators exist and slot 1 holds the previous assembly, the flip is either
        /// sequential (the old page leaves, then the new one enters from the completion callback)
        /// or concurrent (both move at once, with cleanup on completion). Otherwise slot 0 is
        /// brought in and the cleanup runs immediately.
        /// </summary>
        private void TransitionAssemblies(GameTime gametime, bool transitionIn)
        {
            if (PauseUpdating)
            {
                return;
            }
            Func<GameTime, bool> TransitionComponentInCalculator;
            CmpTransitionCalculator OutTransitionCalculator;
            if (transitionIn)//no trans out
            {
                TransitionComponentInCalculator = TransitionAssembly0InCalc;
                OutTransitionCalculator = _InCalculatorLeaving;
            }
            else
            {
                TransitionComponentInCalculator = TransitionAssembly0OutCalc;
                OutTransitionCalculator = _OutCalculatorLeaving;
            }

            if (_InCalculatorLeaving != null && _OutCalculatorLeaving != null && _FlipAssemblyList[1] != null)
            {
                // Sequential mode always uses the Out leaving calculator, and the new page later
                // enters with the In calculator whatever transitionIn was. Slot 0 is hidden with
                // its playable components off until slot 1 finishes, so Done reports false during
                // that time.
                if (_TransPreviousOutFirst)
                {
                    _OutCalculatorLeaving.Transition(_FlipAssemblyList[1], gametime);
                    // Handlers are added with +=, and StopAssemby1Transition later assigns null,
                    // so handlers do not pile up across flips.
                    _FlipAssemblyList[1].TransHelper.OnAllTransitionsComplete += OnTransitions1CompleteStart0InCalc;
                    _FlipAssemblyList[0].Visible = false;
                    _FlipAssemblyList[0].SetStateofPlayableComponents(false);
                }
                else
                {
                    // Concurrent mode: slot 0 enters while slot 1 leaves, and slot 1's completion
                    // runs the cleanup.
                    TransitionComponentInCalculator(gametime);
                    OutTransitionCalculator.Transition(_FlipAssemblyList[1], gametime);
                    _FlipAssemblyList[1].TransHelper.OnAllTransitionsComplete += OnAllTransitionsComplete;
                }
            }
            else
            {
                // No leaving transition: slot 0 is shown through its entering calculator or
                // instantly, and the cleanup stops slot 1 straight away.
                TransitionComponentInCalculator(gametime);
                OnAllTransitionsComplete();
            }
        }

        /// <summary>
        /// this assembly is entering, uses the inTransition data
        /// </summary>
        /// <param name="gameTime"></param>
        private bool TransitionAssembly0InCalc(GameTime gameTime)
        {
            // Does nothing without an In entering calculator or an assembly in slot 0. With no
            // previous assembly, as on the first page, the animation is skipped and slot 0 appears
            // instantly. Returns true in every path, and the callers ignore the result.
            if (_InCalculatorEntering != null && _FlipAssemblyList[0] != null)
            {
                if (_FlipAssemblyList[1] != null)
                {
                    _InCalculatorEntering.Transition(_FlipAssemblyList[0], gameTime);
                }
                else
                {
                    //just show this assembly
                    InstantOnAssembly0();
                }
                _FlipAssemblyList[0].Visible = true;
                _FlipAssemblyList[0].SetStateofPlayableComponents(true);
            }
            return true;
        }

        private bool TransitionAssembly0OutCalc(GameTime gameTime)
        {
            // Unlike the In version, this still shows slot 0 instantly when the Out entering
            // calculator is missing, and it leaves slot 0's playable components as they are.
            if (_OutCalculatorEntering != null && _FlipAssemblyList[0] != null)
            {
                _OutCalculatorEntering.Transition(_FlipAssemblyList[0], gameTime);
            }
            else
            {
                //just show this assembly
                InstantOnAssembly0();
            }
            if (_FlipAssemblyList[0] != null)
                _FlipAssemblyList[0].Visible = true;
            return true;
        }

        /// <summary>
        /// Final step of a flip: stops and disables slot 1, drops slot 0's completion handler, and
        /// turns slot 0's playable components on.
        /// </summary>
        private void OnAllTransitionsComplete()
        {
            //done trans of assembly out
            StopAssemby1Transition();
            if (_FlipAssemblyList[0] != null)
                _FlipAssemblyList[0].TransHelper.OnAllTransitionsComplete = null;

            if (_FlipAssemblyList[0] != null)
                _FlipAssemblyList[0].SetStateofPlayableComponents(true);
        }

        /// <summary>
        /// Cancels any running transition on slot 1, detaches its completion handler, and stops it
        /// updating and playing. Slot 1 stays in the array for the next swap.
        /// </summary>
        private void StopAssemby1Transition()
        {
            if (_FlipAssemblyList[1] != null)
            {
                _FlipAssemblyList[1].TransHelper.CancelTransitions();
                _FlipAssemblyList[1].TransHelper.OnAllTransitionsComplete = null;
                _FlipAssemblyList[1].Updateable = false;
                _FlipAssemblyList[1].SetStateofPlayableComponents(false);
            }
        }

        /// <summary>
        /// Completion handler for a sequential flip. It starts slot 0's In transition with the
        /// engine's current time, or finishes the flip directly when there is no engine. Either way
        /// slot 1 is then stopped, which also clears the handler that is running.
        /// </summary>
        private void OnTransitions1CompleteStart0InCalc()
        {
            if (LiveDataComponent?.RENRORIXGameEngine != null)
            {
                TransitionAssembly0InCalc(LiveDataComponent?.RENRORIXGameEngine.CurrentGameTime);
            }
            else
            {
                OnAllTransitionsComplete();
            }
            StopAssemby1Transition();
        }
        /// <summary>
        /// switch to the new transition, just set that assembly visible
        /// </summary>
        private void HandlePauseUpdating()
        {
            // Acts only while slot 1 still has a completion handler, meaning a flip has not
            // finished. Both transitions are cancelled and the slots are swapped back, so the
            // assembly that was leaving becomes slot 0 and appears at once, while the entering one
            // stops updating in slot 1.
            if (_FlipAssemblyList[1]?.TransHelper.OnAllTransitionsComplete != null)
            {
                if (_FlipAssemblyList[0] != null)
                {
                    _FlipAssemblyList[0].TransHelper.OnAllTransitionsComplete = null;
                    _FlipAssemblyList[0].TransHelper.CancelTransitions();
                    _FlipAssemblyList[0].Updateable = false;
                }
                if (_FlipAssemblyList[1] != null)
                {
                    _FlipAssemblyList[1].TransHelper.OnAllTransitionsComplete = null;
                    _FlipAssemblyList[1].TransHelper.CancelTransitions();
                    //switch assemblies
                    var temp = _FlipAssemblyList[1];
                    _FlipAssemblyList[1] = _FlipAssemblyList[0];
                    _FlipAssemblyList[0] = temp;
                    _FlipAssemblyList[0].Updateable = true;
                    _FlipAssemblyList[0].SetStateofPlayableComponents(true);
                    InstantOnAssembly0();
                }
            }
        }

        private void InstantOnAssembly0()
        {
            // Runs an instant calculator on slot 0 so it takes its final state at once.
            // LiveDataComponent and its engine must be set whenever slot 0 exists.
            if (_FlipAssemblyList[0] != null)
            {
                CmpInstantCalculator instantCalc = new CmpInstantCalculator(this, true);
                instantCalc.Transition(_FlipAssemblyList[0], LiveDataComponent.RENRORIXGameEngine.CurrentGameTime);
            }
        }

        /// <summary>
        /// sets assembly1 and assembly2 to player1/player2
        /// </summary>
        public void SwapAssemblies(UpdateEventsType updateType)
        {
            //turn off highlighting
            UnHighlightCurrentBands();

            // On the first call, slot 0 gets _Assembly1 and auto highlight restarts at once. With
            // transitions and a second assembly, the slots trade places on every later call: with
            // A1 in slot 0, the next call gives A2 in 0 and A1 in 1, and the call after that gives
            // A1 in 0 and A2 in 1.
            if (_FlipAssemblyList[0] == null)
            {
                _AutoHighlightIndex = -1;
                _FlipAssemblyList[0] = _Assembly1;
                HighlightTimerNextUpdate(); // next update immediately
            }
            else if (HaveTransitions() && Assembly2 != null)
            {
                var temp = _FlipAssemblyList[0];
                //I believe the 2nd assembly will have the start of the playlist. make it the first
                if (_FlipAssemblyList[1] != null)
                {
                    _FlipAssemblyList[0] = _FlipAssemblyList[1];
                }
                else
                {
                    // Only the first flip finds slot 1 empty; reading Assembly2 here may create
                    // it.
                    _FlipAssemblyList[0] = Assembly2;
                }
                _FlipAssemblyList[1] = temp;
                _AutoHighlightIndex = -1;
                HighlightTimerNextUpdate(); // next update immediately
            }
            else if (AssembliesResolver.Container.EventList.Count > 1)
            {//if we only have one event we don't need to highlight
                // Without a flip, the highlight cycle restarts only when there is more than one
                // event; with one event or none, the current index is kept.
                HighlightTimerNextUpdate(); // next update immediately
                _AutoHighlightIndex = -1;
            }

        }
        /// <summary>
        /// Either transition on its own is enough to enable flipping and to build all four
        /// calculators.
        /// </summary>
        private bool HaveTransitions() { return TransitionIn != null || TransitionOut != null; }

        public override void Dispose()
        {
            _LayoutHelper = null;
            StatusCode = 0;
            OnCurrentPageChanged = null;
            OnVerticalDragGesture -= OnAnyDragInput;
            OnFreeDragGesture -= OnAnyDragInput;
            OnHorizontalDragGesture -= OnAnyDragInput;
            // Assemblies are disposed before the base screen.
            DisposeAssemblies();
            base.Dispose();
        }

        private void DisposeAssemblies()
        {
            // Disposes through the owning fields. This covers whatever sits in the flip slots,
            // because those slots only ever receive _Assembly1 or _Assembly2.
            if (_Assembly1 != null)
            {
                _Assembly1.Dispose();
                _Assembly1 = null;
            }
            if (_Assembly2 != null)
            {
                _Assembly2.Dispose();
                _Assembly2 = null;
            }
        }
        private void ParseTransitions()
        {
            // Both calculator pairs are built as soon as either transition is set. With neither
            // set, all four are cleared and sequential mode is switched off.
            if (HaveTransitions())
            {
                _InCalculatorEntering = CmpTransitionCalculatorFactory.CreateCalculator(this, TransitionIn, true);
                _InCalculatorLeaving = CmpTransitionCalculatorFactory.CreateCalculator(this, TransitionIn, false);
                _OutCalculatorEntering = CmpTransitionCalculatorFactory.CreateCalculator(this, TransitionOut, true);
                _OutCalculatorLeaving = CmpTransitionCalculatorFactory.CreateCalculator(this, TransitionOut, false);
            }
            else
            {
                _InCalculatorEntering = null;
                _InCalculatorLeaving = null;
                _OutCalculatorEntering = null;
                _OutCalculatorLeaving = null;
                _TransPreviousOutFirst = false;
            }
        }

        public override bool Done
        {
            get
            {
                // Once an assembly is in slot 0, the screen is done only when the base is done,
                // slot 0 is visible and slot 0 reports done. A hidden slot 0, as during a
                // sequential flip, keeps it not done. In every other case StatusCode is reset to 0
                // and the base value is returned.
                if (base.Done && _FlipAssemblyList[0] != null)
                {
                    if (!_FlipAssemblyList[0].Visible)
                    {
                        return false;
                    }
                    return _FlipAssemblyList[0].Done;
                }
                StatusCode = 0;
                return base.Done;
            }
        }

        /// <summary>
        /// For scripting, used to highlight list of rows from script, either by index or all rows
        /// Singles or list of rows, all rows is indicated by a * in the row parameter
        /// </summary>
        /// <param name="args">the rows to highlight, note row numbers start at 1, or "*" for all rows</param>
        public void HighlightRowsFromScript(string[] args)
        {
            // Existing highlights are cleared first, even when args is empty.
            UnHighlightCurrentBands();
            if (args != null && args.Any() && _FlipAssemblyList[0]?.ItemBands != null)
            {
                List<int> indexList = new List<int>();
                foreach (string arg in args)
                {
                    if (arg == "*")
                    {
                        // "*" adds every event of the page from FirstEventIndex to LastEventIndex
                        // and ends parsing, so any later args are ignored.
                        for (int i = _FlipAssemblyList[0].LastEventIndex, j = _FlipAssemblyList[0].FirstEventIndex; j <= i; j++)
                        {
                            indexList.Add(j);
                        }
                        break;
                    }
                    if (int.TryParse(arg, out int index))
                    {
                        // Rows are 1-based and relative to the page. With FirstEventIndex 10, "1"
                        // gives 10 and "3" gives 12; "0", negative numbers and non-numbers add
                        // nothing.
                        index--;
                        if (index >= 0)
                            indexList.Add(index + _FlipAssemblyList[0].FirstEventIndex);
                    }
                }
                if (indexList != null && indexList.Any())
                {
                    _FlipAssemblyList[0].SetHighlightedBands(indexList, false);
                }
            }
        }

        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                base.Visible = value;
                // Showing the screen lets slot 0 update again, and hiding it stops both
                // assemblies.
                if (value)
                {
                    if (_FlipAssemblyList?[0] != null)
                        _FlipAssemblyList[0].Updateable = true;
                }
                else
                {
                    if (_Assembly1 != null)
                        _Assembly1.Updateable = false;
                    if (_Assembly2 != null)
                        _Assembly2.Updateable = false;
                }

            }
        }

        public bool TransitionOutIsCopyOfIn
        {
            // False makes flips sequential: the previous assembly leaves fully before the new one
            // enters.
            set { _TransPreviousOutFirst = !value; }
        }

        public void UpdatedResolverEventList()
        {
            _UpdatedEventList = true;
            // Rebuilds page positions at once and sets CurrentPosition to -1, so the next flip
            // stays on the current page.
            UpdatePositionInfo(); // trigger update
        }

        #region auto time highlight
        private void HighlightTimerReset()
        {
            // HighlightInterval is read as milliseconds: 3000 puts the next auto highlight 3 s
            // after the current game time.
            _NextHighlightTime = _Engine.CurrentGameTime.TotalGameTime + new TimeSpan(0, 0, 0, 0, LiveDataComponent.HighlightInterval);
        }
        private void HighlightTimerTimeout()
        {
            // HighlightTimeout is read the same way and is used after user input.
            _NextHighlightTime = _Engine.CurrentGameTime.TotalGameTime + new TimeSpan(0, 0, 0, 0, LiveDataComponent.HighlightTimeout);
        }
        private void HighlightTimerNextUpdate()
        {
            // Due immediately: the next UpdateAutoHighlight sees a difference of zero.
            _NextHighlightTime = _Engine.CurrentGameTime.TotalGameTime;
        }
        #endregion

        /// <summary>
        /// Refreshes the assemblies' resolver from the live one and rebuilds the page list from the
        /// live event list. The page count is recorded as AssembliesNeedToHoldAllEvents and as
        /// "_TotalPages" in both containers. CurrentPosition is set to -1 at the end, which
        /// UpdateBands reads as staying on the current page at the next flip.
        /// </summary>
        private void UpdatePositionInfo()
        {
            if (AssembliesResolver == null)
            {
                // The first call clones the live container, so the assemblies read a separate
                // copy; later calls copy display data into that copy.
                LiveDataContainer container = LiveDataTextResolver.Container.Clone() as LiveDataContainer;
                AssembliesResolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(container);
            }
            else
            {
                AssembliesResolver.Container.CopyDisplayData(LiveDataTextResolver?.Container);
            }
            AssemblyPosInfoFactory assemblyPositionInfo = new AssemblyPosInfoFactory(_LayoutHelper);
            PositionInfoCollection = assemblyPositionInfo.CreateInfo(LiveDataTextResolver?.Container.EventList);
            _LayoutHelper.TotalWidth = _LayoutHelper.TableWidth;
            _LayoutHelper.TotalHeight = _LayoutHelper.TableHeight;
            // A null page list counts as one page, while an empty list gives a count of 0.
            if (PositionInfoCollection != null)
            {
                _LayoutHelper.AssembliesNeedToHoldAllEvents = PositionInfoCollection.Count;
            }
            else
            {
                _LayoutHelper.AssembliesNeedToHoldAllEvents = 1;
            }

            if (LiveDataTextResolver?.Container != null)
            {
                LiveDataTextResolver.Container.Data["_TotalPages"] = _LayoutHelper.AssembliesNeedToHoldAllEvents;
                TableHighlightingChanged();
            }
            AssembliesResolver.Container.Data["_TotalPages"] = _LayoutHelper.AssembliesNeedToHoldAllEvents;
            _UpdatedEventList = false;
            CurrentPosition = -1;
        }
        /// <summary>
        /// Publishes slot 0's page to the live container: its first event becomes the current and
        /// parent event, along with the page index, row count and total pages. If there is no page,
        /// or its start index lies outside the event list, the container falls back to no event,
        /// page 0, one row and one total page.
        /// </summary>
        private void ResetCurrentPageData()
        {
            AssemblyPositionInfo positionInfo = _FlipAssemblyList?[0]?.PositionInfo;
            if (positionInfo != null && LiveDataTextResolver.Container?.EventList != null && positionInfo.StartEventIndex >= 0 && positionInfo.StartEventIndex < LiveDataTextResolver.Container.EventList.Count)
            {
                LiveDataTextResolver.Container.CurrentIndex = positionInfo.StartEventIndex;
                LiveDataTextResolver.Container.Event = LiveDataTextResolver.Container.EventList[positionInfo.StartEventIndex];
                LiveDataTextResolver.Container.ParentEvent = LiveDataTextResolver.Container.Event;
                LiveDataTextResolver.Container.PageIndex = positionInfo.AssemblyIndex;
                LiveDataTextResolver.Container.VisibleRowCount = positionInfo.EventOnThisPage;
                LiveDataTextResolver.Container.Data["_TotalPages"] = _LayoutHelper.AssembliesNeedToHoldAllEvents;
            }
            else if (LiveDataTextResolver.Container != null)
            {
                LiveDataTextResolver.Container.CurrentIndex = 0;
                LiveDataTextResolver.Container.Event = null;
                LiveDataTextResolver.Container.ParentEvent = LiveDataTextResolver.Container.Event;
                LiveDataTextResolver.Container.PageIndex = 0;
                LiveDataTextResolver.Container.VisibleRowCount = 1;
                LiveDataTextResolver.Container.Data["_TotalPages"] = 1;
            }

            TableHighlightingChanged();
        }
        private void TableHighlightingChanged()
        {
            // Needs LiveDataTextResolver and its container. Slot 0's highlighted list is passed
            // on, or null when slot 0 is empty.
            LiveDataTextResolver.Container.SetHighlighted(_FlipAssemblyList?[0]?.HighlightedBandList);
        }

        public bool PassMediaCommandToBands(string fieldLabel, MediaCommands command, object extraData, int[] bands = null)
        {
            bool commandUsed = false;
            // Commands reach only _Assembly1, whichever slot it is in. The result is false when
            // that assembly does not exist or does not use the command.
            if (_Assembly1 != null)
            {
                commandUsed = _Assembly1.PassMediaCommandToFieldInBands(fieldLabel, command, extraData, bands);
            }
            return commandUsed;
        }


        public override void SignalTicketOfItemReset()
        {
            // Forwarded to both assemblies whether or not they are in a slot, then to the base.
            _Assembly1?.SignalTicketOfItemReset();
            _Assembly2?.SignalTicketOfItemReset();
            base.SignalTicketOfItemReset();
        }



        public bool ChangePageTo(int index)
        {
            // Jumps straight to a page with no swap or transition, clamped by
            // UpdateAssemblyToPage. Unlike UpdateBands, it does not republish page data to the
            // container. Returns true in every case.
            if (CurrentVisiblePage != index)
            {
                UnHighlightCurrentBands();
                UpdateAssemblyToPage(ref index);
                CurrentVisiblePage = index;
            }
            return true;
        }

        public void ChangePositionToEventIndex(int eventIndex)
        {
            // Converts an event index to the page that holds it and jumps there.
            ChangePageTo(EventPositionHelper.GetPageIndexForEventIndex(PositionInfoCollection, eventIndex));
        }

        public bool ChangePageBy(int offset, bool wrap)
        {
            bool pagingChanged = false;
            // Moves by offset pages without a transition. Going forward from the last page wraps
            // to 0, or without wrap marks slot 0 done and stays; going back from page 0 wraps to
            // the last page or stays. Other moves are clamped: with 4 pages, page 1 and offset 5
            // gives 6, clamped to 3.
            if (offset != 0 && _FlipAssemblyList != null && _FlipAssemblyList.Any() && _FlipAssemblyList[0] != null)
            {
                int nextPage = CurrentVisiblePage;
                UnHighlightCurrentBands();
                if (offset > 0) //paging forward
                {
                    if (CurrentVisiblePage >= LastVisiblePage) //wrap the paging
                    {
                        if (wrap)
                        {
                            nextPage = 0;
                            UpdateAssemblyToPage(ref nextPage);
                        }
                        else
                        {
                            _FlipAssemblyList[0].ForceSetDone(true);
                        }
                    }
                    else
                    {
                        nextPage = CurrentVisiblePage + offset;
                        UpdateAssemblyToPage(ref nextPage);
                    }
                }
                else if (CurrentVisiblePage <= 0) //paging back
                {
                    if (wrap)
                    {
                        nextPage = LastVisiblePage;
                        UpdateAssemblyToPage(ref nextPage);
                    }
                }
                else
                {
                    nextPage = CurrentVisiblePage + offset;
                    UpdateAssemblyToPage(ref nextPage);
                }

                CurrentVisiblePage = nextPage;
                // Reported as changed whenever offset is nonzero and slot 0 exists, even if the
                // page did not move; highlights were cleared in that case too.
                pagingChanged = true;
            }
            return pagingChanged;
        }    }
}
