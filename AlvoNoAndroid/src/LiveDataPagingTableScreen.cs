/*
 * Lays out a live-data event list as a pageable table of assemblies, and keeps the text resolver's
 * container in step with the visible page, the highlighted rows and the page count.
 * ParseLayoutFreeForm must run first to supply the layout helper. The first UpdateBands call then
 * builds the assemblies panel and computes the page positions. Later calls recompute positions
 * only after UpdatedResolverEventList has flagged a new event list. Update drives an
 * auto-highlight timer that steps through the visible event indexes. The last scroll position is
 * kept in static fields on Dispose and restored for a screen of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

using RENRORIX;
using RENRORIX.Contracts;

using AlvoNo.LdTable;
using ContentManager.DataModel;
using ZalvaTro.Download;

namespace AlvoNo
{
    public class LiveDataPagingTableScreen : GameScreen, ILiveDataTableScreen
    {
        public EventListContent.PagingType PagingType { get; set; }

        public LiveDataReceiverComponent LiveDataComponent { get; set; }

        public ITextResolver LiveDataTextResolver { get; set; }

        /// <summary>
        /// Null when the parent is not a GameScreen; the Viewable setter passes it to AddComponent
        /// when the screen becomes viewable.
        /// </summary>
        private readonly GameScreen _StoredParentScreen;

        protected TableLayoutHelper _LayoutHelper;

        /// <summary>
        /// Set by UpdatedResolverEventList and consumed once by the next UpdateBands call on an
        /// existing panel, which then rebuilds the position info.
        /// </summary>
        private bool _UpdatedEventList = false;

        private int AutoHighlightIndex
        {
            get
            {
                return _AutoHighlightIndex;
            }

            set
            {
                _AutoHighlightIndex = value;
            }
        }

        /// <summary>
        /// Absolute game time at which the next auto-highlight step is due; the three
        /// HighlightTimer methods set it to now plus the interval, now plus the timeout, or now.
        /// </summary>
        private TimeSpan _NextHighlightTime;
        /// <summary>
        /// -1 means no auto-highlighted event yet, so the next step starts at the primary
        /// assembly's StartEventIndex instead of incrementing.
        /// </summary>
        private int _AutoHighlightIndex = -1;

        private LiveDataAssembliesPanel _AssembliesPanel;

        public bool StoreLastScrollPosition { get; set; }

        bool _PausingUpdate = false;
        /// <summary>
        /// Suppresses one DoneList call in the next-page branch of UpdateBands; it is cleared at
        /// the end of every UpdateBands call that is not paused.
        /// </summary>
        bool _IgnoreDoneAfterResetPaused = false;
        /// <summary>
        /// Static and therefore shared by all instances: only one scroll position is remembered,
        /// keyed by the screen name saved in Dispose.
        /// </summary>
        private static string _sLastStoredScrollPositionName = String.Empty;
        private static Vector2 _sLastStoredScrollPosition = Vector2.Zero;

        public bool PauseUpdating
        {
            get
            {
                return _PausingUpdate;
            }
            set
            {
                // If we pause the updating, we must make sure that we are not showing an
                // empty page of events until the ZalvaTro processs an update.
                if (!_PausingUpdate && value)
                {
                    // Only the change from unpaused to paused arms the flag; setting true again
                    // while already paused leaves it alone.
                    _IgnoreDoneAfterResetPaused = true;
                }
                _PausingUpdate = value;
            }
        }

        public LiveDataPagingTableScreen(IGameScreen parentScreen,
                                            IMCPContentMgr contentManager,
                                            string name,
                                            EventListContent.PagingType pagingType,
                                            PanelScaler parentscaler = null,
                                            int startingwidth = 0,
                                            int startingheight = 0)

            : base(parentScreen, contentManager, name, parentscaler, startingwidth, startingheight)
        {
            _StoredParentScreen = parentScreen as GameScreen;

            // Cleared to 0 by Dispose and by the Done getter whenever it falls back to base.Done.
            StatusCode = 1;

            PagingType = pagingType;

            // This memberis important in tht the base class of this one is a threaded class. The cctor initializes thisbefore
            //the Join is even made. The indexer of this class will wait until the property _done gets toggled.
            _Done = true;
            // One handler serves all three drag gestures; Dispose removes them with new delegate
            // instances, which works because delegate removal matches on target and method.
            OnVerticalDragGesture += new GameScreen.VerticalDragGestureDelegate(OnAnyDragInput);
            OnFreeDragGesture += new GameScreen.FreeDragGestureDelegate(OnAnyDragInput);
            OnHorizontalDragGesture += new GameScreen.HorizontalDragGestureDelegate(OnAnyDragInput);
        }

        public void OnAnyDragInput(GestureSample gesture, ref bool handled)
        {
            if (LiveDataComponent != null)
            {
                LiveDataComponent.ResetDurationsDueToInteraction();
            }

            // We arent sure if this screen should pay attention to the gesture, or if a component in the component tree will need
            // to handle this event.
            handled = false;
        }

        /// <summary>
        /// Clears all blocking and override flags, and places the screen 0.2 below the parent's
        /// depth. Visible is set after Initialize because the Viewable setter only adds the
        /// component once Initialized is true.
        /// </summary>
        public void SetupScreen()
        {
            OverrideDrawBlocked            = false;
            OverrideUpdateBlocked          = false;
            OverrideInputBlocked           = false;

            BlocksDraw                    = false;
            BlocksInput                   = false;
            BlocksUpdate                  = false;

            ClipToRegion = true;

            Depth = Parent.Depth - 0.2f;

            Initialize(Parent, true);
            Visible = true;
        }

        public void ParseLayoutFreeForm(FreeFormEventListLayout layout, int width, int height)
        {
            // Dropping the old panel makes the next UpdateBands build a new one from the new
            // layout helper.
            DisposeAssembliesPanel();
            _LayoutHelper = new TableLayoutHelper(this.LiveDataComponent, layout);
        }

        private void TryRestoreLastKnownScrollPosition()
        {
            // Restores only for continuous layouts with interactivity on. If the stored name
            // belongs to another screen, the shared position is zeroed instead.
            if (StoreLastScrollPosition && !LiveDataComponent.IgnoreInteractivity && _AssembliesPanel != null)
            {
                if (Name.Equals(_sLastStoredScrollPositionName))
                {
                    _AssembliesPanel.Position = _sLastStoredScrollPosition;
                    _AssembliesPanel.UpdatePanel(LiveDataTableScreen.UpdateEventsType.UpdateCurrentPage);
                }
                else
                {
                    _sLastStoredScrollPosition = Vector2.Zero;
                }
            }
        }

        /// <summary>
        /// Branches: the first call builds the panel and lays it out. Later calls relayout if the
        /// event list changed, then move to the previous or next page or refresh the current one.
        /// Every branch ends by rewriting the container's current-page data.
        /// </summary>
        public void UpdateBands(GameTime gametime, LiveDataTableScreen.UpdateEventsType updateType)
        {
            //If we should be Paused, that means that all of the data is loaded but we dont want to show the newest information.
            // Activiating _PausingUpdate whouls mean that the content bands finish the current loop an dnever even get what the news events are.
            if (PauseUpdating)
            {
                ResetCurrentPageData();
                return;
            }

            // Dont use a constructor as this is layout/size dependancy and the helps stores that.
            if (_AssembliesPanel == null)
            {
                CreateAssembliesPanel();
                _UpdatedEventList = false; // Dont update the position info again.

                UpdatePositionInfo();
                // Only continuous layouts restore the remembered scroll offset.
                if (_LayoutHelper.Continuous)
                {
                    TryRestoreLastKnownScrollPosition();
                }
                ResetHighlightOnAssemblyChange();
            }
            else
            {
                if (_UpdatedEventList)
                {
                    _UpdatedEventList = false;
                    UpdatePositionInfo();
                }

                if (updateType == LiveDataTableScreen.UpdateEventsType.UpdatePreviousPage)
                {
                    ResetHighlightOnAssemblyChange();
                    _AssembliesPanel.UpdatePanel(updateType);
                }
                else if (updateType == LiveDataTableScreen.UpdateEventsType.UpdateNextPage)
                {
                    ResetHighlightOnAssemblyChange();
                    // With three position infos (pages 0 to 2) and CurrentVisiblePage at 2, the
                    // component is told the list is done before moving, unless pausing has just
                    // begun.
                    if (_AssembliesPanel.PositionInfoCollection != null
                        && CurrentVisiblePage >= _AssembliesPanel.PositionInfoCollection.Count - 1
                        && !_IgnoreDoneAfterResetPaused)
                    {
                        LiveDataComponent.DoneList();
                    }

                    // DoneList may lead to PauseUpdating being set, so the flag is checked again
                    // before moving the panel.
                    if (!PauseUpdating)
                    {
                        _AssembliesPanel.UpdatePanel(updateType);
                    }
                }
                else
                {
                    // Any other update type refreshes the panel in place and makes the next
                    // auto-highlight step due at once.
                    _AssembliesPanel.UpdatePanel(updateType);
                    HighlightTimerNextUpdate();
                }
            }
            ResetCurrentPageData();
            _IgnoreDoneAfterResetPaused = false; // Immediately try to process events if we have been paused at the final line of events. Wait until after they get processed.
        }

        /// <summary>
        /// Needs _LayoutHelper from ParseLayoutFreeForm; the table size is taken from the screen's
        /// current Width and Height at creation.
        /// </summary>
        private void CreateAssembliesPanel()
        {
            _LayoutHelper.ContentPagingType = this.PagingType;
            _LayoutHelper.TableWidth = Width;
            _LayoutHelper.TableHeight = Height;

            _LayoutHelper.ConfigureFillDirection();

            _AssembliesPanel = new LiveDataAssembliesPanel(this, _ContentManager, Panel, Name, _LayoutHelper)
            {
                Depth = Depth
            };
            _AssembliesPanel.OnPanelMovementComplete += new LiveDataAssembliesPanel.PanelMovementCompleteDelegate(OnAssembliesPanelMovementComplete);
            _AssembliesPanel.OnCurrentPageChanged += new OnCurrentPageIndexChangedDelegate(OnAssembliesPanelVisiblePageChanged);
        }

        private void UpdatePositionInfo()
        {
            AssemblyPosInfoFactory factory = new AssemblyPosInfoFactory(_LayoutHelper);
            // Produces one position info per assembly (page) for the resolver's whole event list.
            List<AssemblyPositionInfo> infoList = factory.CreateInfo(LiveDataTextResolver.Container.EventList);

            // Runs before arranging so the layout helper's totals and page count already match the
            // new positions.
            ConfigureParametersBasedOnPositions(infoList);

            _AssembliesPanel.ArrangeAssembliesWithPositionChange(infoList, LiveDataTextResolver);
        }

        public override void OnChildComponentProcessedAnyGesture(ScreenComponent triggeringComponent)
        {
            LiveDataComponent?.OnChildComponentProcessedAnyGesture(triggeringComponent);
            base.OnChildComponentProcessedAnyGesture(triggeringComponent);
        }


        /// <summary>
        /// Example: four infos whose last has Right 1600 and Bottom 480 give _TotalPages 4,
        /// TotalWidth 1600 and TotalHeight 480. An empty list sets _TotalPages to 0 and sizes the
        /// total to the table itself.
        /// </summary>
        private void ConfigureParametersBasedOnPositions(List<AssemblyPositionInfo> posInfoList)
        {
            _LayoutHelper.AssembliesNeedToHoldAllEvents = posInfoList.Count;
            if (LiveDataTextResolver?.Container != null)
            {
                LiveDataTextResolver.Container.Data["_TotalPages"] = _LayoutHelper.AssembliesNeedToHoldAllEvents;
                TableHighlightingChanged();
            }

            if (!posInfoList.Any())
            {
                _LayoutHelper.TotalWidth = _LayoutHelper.TableWidth;
                _LayoutHelper.TotalHeight = _LayoutHelper.TableHeight;
                return;
            }

            AssemblyPositionInfo lastBand = posInfoList[posInfoList.Count - 1];
            _LayoutHelper.TotalWidth = (int)lastBand.Right;
            _LayoutHelper.TotalHeight = (int)lastBand.Bottom;
        }

        private void OnAssembliesPanelVisiblePageChanged(int page)
        {
            ResetCurrentPageData();
            OnCurrentPageChanged?.Invoke(page);
        }

        private void OnAssembliesPanelMovementComplete()
        {
            // After the panel stops moving, highlights restart from scratch on the new page and
            // the component's page state is reset.
            UnHighlightAll();
            AutoHighlightIndex = -1;
            HighlightTimerNextUpdate();
            LiveDataComponent.ResetPage();
        }

        public override void Update(GameTime gameTime)
        {
            UpdateAutoHighlight(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Each due step re-arms the timer by HighlightInterval and advances the index until it
        /// reaches the greatest visible event index. Example: StartEventIndex 10 and greatest
        /// visible 14 highlight 10, 11, 12, 13, 14 in turn, then stay on 14. A new touch or mouse
        /// press pushes the next step out by HighlightTimeout instead.
        /// </summary>
        private void UpdateAutoHighlight(GameTime gameTime)
        {
            // If the user decides to pause, the user might be going backwards in the set of results. At that point in time, we do nt want to send the current
            // page back to the beginning of the event list.
            if (PauseUpdating || _AssembliesPanel == null || LiveDataComponent == null || !LiveDataComponent.AutoHightlight)
            {
                return;
            }

            if (AutoHighlightIndex == -1)
            {
                // A fresh highlight cycle first makes the currently shown assembly the primary
                // one, whose bands are checked next.
                _AssembliesPanel.SetPrimaryToCurrentAssembly();
            }

            if (_AssembliesPanel._AssemblyPrimary?.ItemBands != null && _AssembliesPanel._AssemblyPrimary.ItemBands.Count > 0)
            {
                if (LiveDataComponent.HighlightTimeout > 0 && (_Engine.InputMgr.IsNewTouchPress()
                                                               || _Engine.InputMgr.IsNewLeftMousePress()
                                                               || _Engine.InputMgr.IsNewRightMousePress()))
                {
                    HighlightTimerTimeout();
                    return;
                }

                TimeSpan diff = _NextHighlightTime - gameTime.TotalGameTime;
                if (diff.TotalMilliseconds <= 0)
                {
                    HighlightTimerReset();
                    // The timer is re-armed even when the index has reached the end, so the
                    // container is still notified each interval.
                    if (AutoHighlightIndex < _AssembliesPanel.GetGreatestVisibleEventIndex())
                    {
                        UnHighlightAll();

                        if (AutoHighlightIndex == -1)
                        {
                            if (_AssembliesPanel._AssemblyPrimary?.PositionInfo != null)
                            {
                                AutoHighlightIndex = _AssembliesPanel._AssemblyPrimary.PositionInfo.StartEventIndex;
                            }
                        }
                        else
                        {
                            AutoHighlightIndex++;
                        }

                        _AssembliesPanel.HighlightVisibleAssemblyBandIndex(AutoHighlightIndex, LiveDataComponent.InteractivityOnHighlight);
                    }

                    TableHighlightingChanged();
                }
            }
        }

        private void HighlightTimerReset()
        {
            // HighlightInterval and HighlightTimeout are read as milliseconds.
            _NextHighlightTime = _Engine.CurrentGameTime.TotalGameTime + new TimeSpan(0, 0, 0, 0, LiveDataComponent.HighlightInterval);
        }

        private void HighlightTimerTimeout()
        {
            _NextHighlightTime = _Engine.CurrentGameTime.TotalGameTime + new TimeSpan(0, 0, 0, 0, LiveDataComponent.HighlightTimeout);
        }

        private void HighlightTimerNextUpdate()
        {
            _NextHighlightTime = _Engine.CurrentGameTime.TotalGameTime;
        }

        /// <summary>
        /// With multi-highlight, a press toggles that band. In single-highlight mode, only pressing
        /// an unhighlighted band changes anything: all others are cleared first. Presses are
        /// ignored while paused.
        /// </summary>
        public void OnUserPressAssembly(LiveDataAssembly assembly, int eventIndex, bool eventHighlighted)
        {
            if (PauseUpdating)
            {
                return;
            }

            // The pressed assembly becomes primary even if the later checks skip the highlighting.
            _AssembliesPanel._AssemblyPrimary = assembly;

            if (_AssembliesPanel._AssemblyList.Any() && LiveDataComponent != null)
            {
                LiveDataComponent.ResetDurationsDueToInteraction();
                if (_LayoutHelper.MultiHighlight)
                {
                    AutoHighlightIndex = eventIndex;
                    if (eventHighlighted)
                    {
                        assembly.UnHighlightBand(eventIndex);
                    }
                    else
                    {
                        assembly.SetHighlightedBand(eventIndex);
                    }
                }
                else
                {
                    if (!eventHighlighted)
                    {
                        UnHighlightAll();
                        AutoHighlightIndex = eventIndex;
                        assembly.SetHighlightedBand(eventIndex);
                    }
                }
            }
            TableHighlightingChanged();
        }

        private void UnHighlightAll()
        {
            foreach (LiveDataAssembly iassemb in _AssembliesPanel._AssemblyList)
            {
                iassemb.UnhighlightAll();
            }
            TableHighlightingChanged();
        }

        /// <summary>
        /// Used whenever the visible assembly changes, so the auto-highlight restarts at the new
        /// page's first event on the next Update.
        /// </summary>
        public void ResetHighlightOnAssemblyChange()
        {
            UnHighlightAll();
            AutoHighlightIndex = -1;
            HighlightTimerNextUpdate();
            ResetCurrentPageData();
        }

        /// <summary>
        /// Points the container at the first event of the current page. When there is no panel or
        /// that index lies outside the event list, it falls back to index 0, a null event, page 0,
        /// one visible row and one total page.
        /// </summary>
        private void ResetCurrentPageData()
        {
            AssemblyPositionInfo info = _AssembliesPanel?.CurrentPageInfo;
            if (info != null && LiveDataTextResolver.Container?.EventList != null 
                && info.StartEventIndex >= 0 && info.StartEventIndex < LiveDataTextResolver.Container.EventList.Count)
            {
                LiveDataTextResolver.Container.CurrentIndex = info.StartEventIndex;
                LiveDataTextResolver.Container.Event = LiveDataTextResolver.Container.EventList[info.StartEventIndex];
                LiveDataTextResolver.Container.ParentEvent = LiveDataTextResolver.Container.Event;
                LiveDataTextResolver.Container.PageIndex = info.AssemblyIndex;
                LiveDataTextResolver.Container.VisibleRowCount = info.EventOnThisPage;
                LiveDataTextResolver.Container.Data["_TotalPages"] = _LayoutHelper.AssembliesNeedToHoldAllEvents;
            }
            else if(LiveDataTextResolver.Container != null)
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

        public override void Dispose()
        {
            StatusCode = 0;
            // The scroll position is saved before DisposeAssembliesPanel, because the panel and
            // its Position are gone afterwards.
            if (StoreLastScrollPosition && !LiveDataComponent.IgnoreInteractivity && _AssembliesPanel != null)
            {
                _sLastStoredScrollPositionName = Name;
                _sLastStoredScrollPosition = _AssembliesPanel.Position;
            }
            // Clearing the delegate stops page-change callbacks from reaching subscribers after
            // disposal.
            OnCurrentPageChanged = null;
            OnVerticalDragGesture -= new GameScreen.VerticalDragGestureDelegate(OnAnyDragInput);
            OnFreeDragGesture -= new GameScreen.FreeDragGestureDelegate(OnAnyDragInput);
            OnHorizontalDragGesture -= new GameScreen.HorizontalDragGestureDelegate(OnAnyDragInput);
            DisposeAssembliesPanel();
            base.Dispose();
        }

        private void DisposeAssembliesPanel()
        {
            if (_AssembliesPanel != null)
            {
                _AssembliesPanel.Dispose();
                _AssembliesPanel = null;
            }
        }

        public override bool Done
        {
            get
            {
                // Once the base is done, completion is delegated to the primary assembly;
                // otherwise the base value is returned and StatusCode is reset to 0.
                if (base.Done && _AssembliesPanel?._AssemblyPrimary != null)
                {
                    return _AssembliesPanel._AssemblyPrimary.Done;
                }

                StatusCode = 0;
                return base.Done;
            }
        }

        // Lets assume that whatever is sent in refers to the current page, but clears all other pages
        public void HighlightRowsFromScript(string[] args)
        {
            UnHighlightAll();
            if (args != null && args.Any())
            {
                if (_AssembliesPanel._AssemblyPrimary?.ItemBands != null)
                {
                    List<int> indexList = new List<int>();

                    foreach (string istr in args)
                    {
                        if (istr == "*")
                        {
                            // The asterisk indicates everything
                            int last = _AssembliesPanel._AssemblyPrimary.LastEventIndex;
                            for (int i = _AssembliesPanel._AssemblyPrimary.FirstEventIndex; i <= last; i++)
                            {
                                indexList.Add(i);
                            }
                            break;
                        } 
                        else
                        {
                            int result;
                            bool success = Int32.TryParse(istr, out result);
                            // Subtracting first means a failed parse (result 0) or "0" becomes -1
                            // and is rejected by the check below.
                            result--;
                            if (success && result >= 0)
                            {
                                indexList.Add(result + _AssembliesPanel._AssemblyPrimary.FirstEventIndex);
                            }
                        }
                    }

                    if (indexList != null && indexList.Any())
                    {
                        _AssembliesPanel._AssemblyPrimary.SetHighlightedBands(indexList);
                    }
                }
            }
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
                // Keeps Viewable in step with Visible, so hiding the screen also removes it from
                // the component tree.
                Viewable = value;
            }
        }

		bool _Viewable = false; // On start, the engine doesnt see this screen
		protected bool Viewable
		{
            get
            {
                return _Viewable;
            }
            set
            {
                // Acts only on a real change, and only after initialization; before that, only the
                // flag is stored.
                if (_Viewable != value)
                {
                    _Viewable = value;

                    if (Initialized)
                    {
                        if (_Viewable)
                        {
                            AddComponent(_StoredParentScreen);
                        }
                        else
                        {
                            RemoveComponent();
                        }
                    }
                }
            }
		}

        public OnCurrentPageIndexChangedDelegate OnCurrentPageChanged { get; set; }

        public int CurrentVisiblePage
        {
            get
            {
                int visiblepage = 0;
                if (_AssembliesPanel != null)
                {
                    visiblepage = _AssembliesPanel.CurrentPage;
                }
                return visiblepage;
            }
        }

        public int LastVisiblePage
        {
            get
            {
                int lastpage = 0;
                if (_AssembliesPanel != null)
                {
                    lastpage = _AssembliesPanel.LastPage;
                }
                return lastpage;
            }
        }

        public void UpdatedResolverEventList()
        {
            _UpdatedEventList = true;
        }

        /// <summary>
        /// Sends the primary assembly's highlighted bands to the container, or null when no panel
        /// or primary exists.
        /// </summary>
        private void TableHighlightingChanged()
        {
            LiveDataTextResolver.Container.SetHighlighted(_AssembliesPanel?._AssemblyPrimary?.HighlightedBandList);
        }

        public bool PassMediaCommandToBands(string fieldLabel, MediaCommands command, object extraData, int[] bands = null)
        {
            bool retval = false;
            if (_AssembliesPanel != null)
            {
                retval = _AssembliesPanel.PassOnMediaCommandToBands(fieldLabel, command, extraData, bands);
            }
            return retval;
        }

        public override void SignalTicketOfItemReset()
        {
            _AssembliesPanel?.SignalTicketOfItemReset();
            base.SignalTicketOfItemReset();
        }

        /// <summary>
        /// Example: current page 2 and index 5 give offset 3, a forward move without wrapping.
        /// Returns false when already on that page or when no panel exists.
        /// </summary>
        public bool ChangePageTo(int index)
        {
            bool retval = false;
            if (CurrentVisiblePage != index)
            {
                if (_AssembliesPanel != null)
                {
                    retval = true;
                    int offset = index - CurrentVisiblePage;
                    if (offset > 0)
                    {
                        _AssembliesPanel.Position = _AssembliesPanel.FindNextPagePosition(false, true, offset);
                    }
                    else
                    {
                        _AssembliesPanel.Position = _AssembliesPanel.FindPreviousPagePosition(false, true, offset);
                    }
                }
            }
            return retval;
        }

        public void ChangePositionToEventIndex(int eventIndex)
        {
            // Unlike the page methods, this one does not check for a missing panel, so UpdateBands
            // must have built it first.
            _AssembliesPanel.Position = _AssembliesPanel.FindEventPosition(eventIndex);
        }

        /// <summary>
        /// A zero offset or a missing panel returns false; a positive offset searches forward and a
        /// negative one backward, passing wrap through.
        /// </summary>
        public bool ChangePageBy(int offset, bool wrap)
        {
            bool retval = false;
            if (_AssembliesPanel != null && offset != 0)
            {
                retval = true;
                if (offset > 0)
                {
                    _AssembliesPanel.Position = _AssembliesPanel.FindNextPagePosition(wrap, true, offset);
                }
                else
                {
                    _AssembliesPanel.Position = _AssembliesPanel.FindPreviousPagePosition(wrap, true, offset);
                }
            }
            return retval;
        }

        public void ResetItemContent()
        {
            if (LiveDataComponent != null
                && LiveDataComponent.AutoHightlight
                && LiveDataComponent.InteractivityOnHighlight)
            {
                // Re-applies the current auto-highlight index to the visible bands only when
                // events exist; the index may still be -1 at this point.
                if (LiveDataTextResolver?.Container?.EventList?.Count > 0)
                {
                    _AssembliesPanel?.HighlightVisibleAssemblyBandIndex(AutoHighlightIndex, LiveDataComponent.InteractivityOnHighlight);
                }
            }
        }
    }
}
