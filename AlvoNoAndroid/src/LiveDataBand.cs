/*
 * A panel band that owns one group of live data components, built from field data, and shows or
 * hides them together. Field data assigned through RegularItemData is only stored until the first
 * event-data update; after that, components are built at once and rebuilt on each new assignment.
 * UpdateEventData copies incoming display data into the band's own resolver and refreshes every
 * component, but while the band is hidden it only records that an update is owed, and Show then
 * performs it. A BehaviorManager set up in the constructor runs click interactivity, and touches
 * can optionally be turned into a callback carrying the band's event index. Dispose and the
 * finalizer share one teardown that releases the components, the manager and the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download;
using AlvoNo.Behaviors;
using AlvoNo.LiveData;
using static Logging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using RENRORIX;
using RENRORIX.Contracts;
// ReSharper disable NotAccessedField.Local

namespace AlvoNo
{
    public class LiveDataBand : PanelScaler
    {
        /// <summary>
        /// Index that is not a valid event index for this band
        /// </summary>
        public const int EmptyEventId = -1;

        /// <summary>
        /// Event Index that this live data band will always use when event number is unknown.
        /// </summary>
        public static int _SBandNumber = 0;

        /// <summary>
        /// Event Index for event data currently displayed by this live data band
        /// </summary>
        public int EventIndex { get; set; } = EmptyEventId;

        /// <summary>
        /// Set when an update arrives while the band is hidden; Show checks it and
        /// InternalUpdateEventData clears it.
        /// </summary>
        public bool UpdateNextViewable;

        /// <summary>
        /// Components owned by this band: CleanUpLayoutObjects disposes and clears them, and
        /// Viewable attaches or detaches each one along with the band.
        /// </summary>
        protected readonly List<ILiveDataComponent> _LayoutObjectsRegular = new List<ILiveDataComponent>();
        protected IEnumerable<FieldData> _RegularItemData;

        /// <summary>
        /// Starts true, so field data assigned before the first update is only stored;
        /// InternalUpdateEventData clears it once and then builds the components.
        /// </summary>
        protected bool _DelayBandDataCreation = true;
        protected BehaviorManager _Manager;
        protected ComponentCreationData _CreationData;
        /// <summary>
        /// Starts true, so the first Hide really detaches the band; Viewable acts only when the
        /// value changes.
        /// </summary>
        private bool _Viewable = true;

        public IEnumerable<FieldData> RegularItemData
        {
            get { return _RegularItemData; }
            set
            {
                _RegularItemData = value;

                // Once creation is no longer delayed, each assignment builds components for every
                // item in place of the ones already in the band.
                if (!_DelayBandDataCreation)
                {
                    CleanUpLayoutObjects();
                    AddRegularItemDataToBand(_RegularItemData);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="ITextResolver"/> the components are using to resolve fields names
        /// within individual item templates.
        /// </summary>
        public ITextResolver Resolver => _CreationData.LocalTextResolver;

        /// <summary>
        /// Sets the xml that dictates what interactivity components should have.
        /// </summary>
        public string InteractivityXml
        {
            set
            {
                // Null or empty XML is ignored, as is any call after Dispose has cleared the
                // creation data.
                if(_CreationData != null && !string.IsNullOrEmpty(value))
                    _Manager?.SetClickBehaviors(value);
            }
        }

        /// <summary>
        /// Sets the <see cref="InteractiveClickBehavior"/> objects that are to be used by the <see cref="BehaviorManager"/>
        /// of this band.
        /// </summary>
        public InteractiveClickBehavior[] InteractivityBehaviors
        {
            set
            {
                // Both checks turn the setter into a no-op once Dispose has nulled these fields;
                // unlike the XML setter, the array is passed on without a null check.
                if (_CreationData != null && _Manager != null)
                {
                    _Manager.SetClickBehaviors(value);
                }
            }
        }

        public Vector2 OriginalBandSize { get; set; }

        public BandTouchedDelegate OnBandTouched;

        public delegate void BandTouchedDelegate(int eventIndex);

        /// <summary>
        /// Screen, content manager and parent are given explicitly here; size, position and depth
        /// still come from the creation data.
        /// </summary>
        public LiveDataBand(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler parent,
            string name, ComponentCreationData creationdata, bool internallyDetectTouches = false)
            : base(parentScreen, contentManager, parent, name, creationdata.Width, creationdata.Height)
        {
            Position = new Vector2(creationdata.OffsetX, creationdata.OffsetY);
            Depth = creationdata.BandDepth;

            // The band builds its own creation data from the given one and itself; components
            // created later receive this instance, and the manager reads its resolver, script
            // handler and item notifier.
            _CreationData = new ComponentCreationData(creationdata, this);

            // Create behavior manager, which creates objects that perform behaviors on clicks
            _Manager = new BehaviorManager
            {
                NotifyItem = _CreationData.LiveDataComponent.ItemNotify,
                Services = _Panel.RENRORIXGameEngine.RENRORIXLocalServiceProvider,
                Component = this,
                Handler = _CreationData.LiveDataComponent.ScriptHandler,
                TextResolverLocal = _CreationData.LocalTextResolver
            };
            // The band subscribes to its own gestures only on request; otherwise OnBandTouched is
            // never raised from within this class.
            if (internallyDetectTouches)
            {
                OnTouchGesture += OnTouchGestureTriggered;
            }
        }

        /// <summary>
        /// Same setup as the other constructor, except that screen, content manager and parent
        /// panel are read from the creation data.
        /// </summary>
        public LiveDataBand(string name, ComponentCreationData creationdata, bool internallyDetectTouches = false)
            : base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr, creationdata.ParentPanel,
                name, creationdata.Width, creationdata.Height)
        {
            Position = new Vector2(creationdata.OffsetX, creationdata.OffsetY);
            Depth = creationdata.BandDepth;

            _CreationData = new ComponentCreationData(creationdata, this);

            // Create behavior manager, which creates objects that perform behaviors on clicks
            _Manager = new BehaviorManager
            {
                NotifyItem = _CreationData.LiveDataComponent.ItemNotify,
                Services = _Panel.RENRORIXGameEngine.RENRORIXLocalServiceProvider,
                Component = this,
                Handler = _CreationData.LiveDataComponent.ScriptHandler,
                TextResolverLocal = _CreationData.LocalTextResolver
            };

            if (internallyDetectTouches)
            {
                OnTouchGesture += OnTouchGestureTriggered;
            }
        }

        /// <summary>
        /// Reports the current EventIndex, which may still be EmptyEventId, and sets handled to
        /// true for the caller.
        /// </summary>
        private void OnTouchGestureTriggered(GestureSample gesture, ref bool handled)
        {
            OnBandTouched?.Invoke(EventIndex);
            handled = true;
        }

        /// <summary>
        /// Triggers the interactivity defined as "begin" to happen for components within this
        /// live data band.
        /// </summary>
        public void TriggerRowInteractivity()
        {
            _Manager?.TriggerAllInteractivity();
        }


        ~LiveDataBand()
        {
            Dispose(false);
        }

        public void Create()
        {

        }

        public void UpdateEventData(ITextResolver textResolver)
        {
            try
            {
                // Display data is copied even while hidden, so the band's resolver is already
                // current when Show later refreshes the components.
                _CreationData.LocalTextResolver.Container.CopyDisplayData(textResolver?.Container);

                // While hidden, components are not refreshed; the flag makes the next Show do it.
                if (!_Viewable)
                {
                    UpdateNextViewable = true;
                    return;
                }

                InternalUpdateEventData();
            }
            catch (Exception e)
            {
                _CreationData.LiveDataComponent.Log.Error("Error updating the Live Data components.", e);
            }
        }

        /// <summary>
        /// Clears the pending flag and, on the first call, builds components from any stored field
        /// data, then refreshes them all. Example: three items assigned while delayed give three
        /// components on the first update, and all three are then refreshed.
        /// </summary>
        protected void InternalUpdateEventData()
        {
            try
            {
                UpdateNextViewable = false;
                if (_DelayBandDataCreation)
                {
                    // Must be cleared before AddRegularItemDataToBand is called, because that
                    // method returns without work while the flag is set.
                    _DelayBandDataCreation = false;
                    if (RegularItemData != null)
                    {
                        AddRegularItemDataToBand(RegularItemData);
                    }
                }

                foreach (var liveDataComponent in _LayoutObjectsRegular)
                {
                    // The size is reapplied on every refresh, so components pick up any change to
                    // OriginalBandSize made after they were created.
                    liveDataComponent.OriginalBandSize = OriginalBandSize;
                    liveDataComponent.UpdateEventData();
                }
            }
            catch (Exception e)
            {
                _CreationData.LiveDataComponent.Log.Error("Error updating the Live Data components.", e);
            }
        }

        private void AddRegularItemDataToBand(IEnumerable<FieldData> bandData)
        {
            if (_DelayBandDataCreation) // If we delay data creation, then we are a viewable, so wait till we create the objects until we are created or show.
                return;

            // Each item yields at most one component, appended in input order.
            foreach (var data in bandData)
            {
                CreateLayoutObject(data, _LayoutObjectsRegular);
            }
        }
        protected void CreateLayoutObject(FieldData fieldData, List<ILiveDataComponent> layoutObjects)
        {
            ILiveDataComponent liveData = null;

            // Only FreeFormItemData produces a component; any other type is logged and skipped, so
            // the list can end up shorter than the input.
            var itemData = fieldData as FreeFormItemData;
            if (itemData != null)
            {
                liveData = new LiveDataBaseComponent(_CreationData, itemData);
                liveData.OriginalBandSize = OriginalBandSize;
            }
            else
            {
                Logger.Warn("Did not know how to create a layout object for " + fieldData.Name + ".");
            }

            if (liveData != null)
            {
                // The component joins the list before Create runs, so the band still owns and
                // disposes it even if Create throws.
                layoutObjects.Add(liveData);
                liveData.Create();
            }
        }

        /// <summary>
        /// Passes a depth change on to each component; the band's own Depth is not touched here.
        /// </summary>
        public void DepthChanged()
        {
            if (_LayoutObjectsRegular == null)
                return;

            foreach (var liveDataComponent in _LayoutObjectsRegular)
            {
                liveDataComponent.DepthChanged();
            }
        }

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes each owned component and empties the list, leaving the band ready for a
        /// rebuild.
        /// </summary>
        private void CleanUpLayoutObjects()
        {
            if (_LayoutObjectsRegular != null)
            {
                foreach (var layoutObject in _LayoutObjectsRegular)
                {
                    layoutObject.Dispose();
                }
                _LayoutObjectsRegular.Clear();
            }
        }

        /// <summary>
        /// Handlers are dropped first, then the creation data, components, panel and behavior
        /// manager are released before the base class disposes. After this, every member that
        /// checks _CreationData or _Manager does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            OnTouchGesture = null;
            OnBandTouched = null;

            _CreationData = null;

            CleanUpLayoutObjects();

            _Panel = null;

            if (_Manager != null)
            {
                _Manager.Dispose();
                _Manager = null;
            }

            base.Dispose();

            // The finalizer is suppressed because the teardown has already run.
            GC.SuppressFinalize(this);
        }

        public virtual void Hide()
        {
            Viewable = false;
        }

        public void Show()
        {
            Viewable = true;

            // Only an owed update is replayed; showing a band that missed no update triggers no
            // refresh.
            if (UpdateNextViewable)
            {
                InternalUpdateEventData();
            }
        }

        protected bool Viewable
        {
            get { return _Viewable; }
            set
            {
                // Calling Show or Hide twice in a row changes nothing the second time, so this
                // setter never attaches the components twice.
                if (_Viewable != value)
                {
                    _Viewable = value;

                    if (_Viewable)
                    {
                        // The band is attached before its components, and on hide it is also
                        // removed before them.
                        AddComponent(_CreationData.AttachedScreen);

                        foreach (var liveDataComponent in _LayoutObjectsRegular)
                        {
                            liveDataComponent.AddComponent(_CreationData.AttachedScreen);
                        }
                    }
                    else
                    {
                        RemoveComponent();
                        foreach (var liveDataComponent in _LayoutObjectsRegular)
                        {
                            liveDataComponent.RemoveComponent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A band with no components counts as done; otherwise it is done only when every component
        /// reports done.
        /// </summary>
        public override bool Done
        {
            get
            {
                bool done = true;

                if (_LayoutObjectsRegular != null && _LayoutObjectsRegular.Any())
                    done = _LayoutObjectsRegular.All(liveDataComponent => liveDataComponent.Done);

                return done;
            }
        }

        public void IgnoreBehaviors(bool ignore)
        {
            if (_Manager != null)
                _Manager.IgnoreBehaviors = ignore;
        }

        public void SetStateOfPlayableContent(bool canplay)
        {
            _CreationData?.SetCanContentBePlaying(canplay);
        }

        public void PassMediaCommandToField(string fieldLabel, MediaCommands command, object extraData)
        {
            if (_LayoutObjectsRegular == null || string.IsNullOrEmpty(fieldLabel))
                return;

            // Labels match without regard to case, and every matching component gets the command,
            // so several components sharing a label each receive it.
            var components = _LayoutObjectsRegular.FindAll(item => item.Label.Equals(fieldLabel, StringComparison.InvariantCultureIgnoreCase));
            if (components == null || !components.Any())
                return;

            foreach (var liveDataComponent in components)
            {
                liveDataComponent.PassMediaCommandToShim(command, extraData);
            }
        }

        /// <summary>
        /// Components get the reset signal before the base class handles it; null entries are
        /// skipped.
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
            if (_LayoutObjectsRegular != null)
            {
                foreach (ILiveDataComponent liveDataComponent in _LayoutObjectsRegular)
                {
                    liveDataComponent?.SignalTicketOfItemReset();
                }
            }

            base.SignalTicketOfItemReset();
        }
    }
}
