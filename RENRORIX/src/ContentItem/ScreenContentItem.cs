/*
 * Wraps a ScreenComponent for scripted screen content. Property setters store each value in a
 * field and pass it on to the component when one exists, while getters prefer the component's
 * value. Initialize, Alter and Transition each reset the sorted attributes, then run their list
 * through ParseAttribute or an effect method, then call ProcessSortedAttributes. That last call
 * applies deferred work: the stored origin, a one-time reading of the back-button and
 * drag-blocking variables, and the duration recalculation flagged by _RecalcDuration. Effects hand
 * their targets to the component's TransHelper with the current game time. Watchers registered on
 * the component's ECHelper re-run the drag-blocker and duration logic when their variables change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Component.Labeling;
using Common.DataManagement;
using Common.Engine;
using CommonItem;
using CommonItem.Calculators;
using CommonShared;
using ContentManager.DataModel;
using Microsoft.Xna.Framework;
using RENRORIX.Behaviors;
using RENRORIX.Contracts;
using ZalvaTro.Contracts.Players;

namespace RENRORIX.ContentItem
{
    /// <summary>
    /// Base of the items drawn on a screen: keeps place, size, angle, depth, colour, visibility and
    /// duration in step with the item's ScreenComponent, parses the attributes common to every
    /// screen item, runs the standard transitions and owns the item's behaviours.
    /// </summary>
    public abstract class ScreenContentItem : ContentItem, IZoomCommandHandler
    {
        /// <summary>
        /// Set by ORIGINX or ORIGINY. Nothing in this class clears it, so once set, the stored
        /// origin is applied again on each ProcessSortedAttributes.
        /// </summary>
        protected bool _NewStoredOrigin = false;
        /// <summary>
        /// Starts at (1, 1), so a lone ORIGINX keeps Y at 1: ORIGINX=0.5 alone gives an origin of
        /// (0.5, 1).
        /// </summary>
        protected Vector2 _StoredOrigin = Vector2.One;

        /// <summary>
        /// Last known drag-blocking state, read from the _BLOCK_VERTICAL_DRAG_INPUTS and
        /// _BLOCK_HORIZONTAL_DRAG_INPUTS variables and written to the component's drag-gesture
        /// flags.
        /// </summary>
        protected bool _BlocksVerticalDragInput = false;
        protected bool _BlocksHorizontalDragInput = false;

        /// <summary>
        /// Built lazily by the Manager getter. Dispose clears it, so a later access builds a fresh
        /// one.
        /// </summary>
        protected IBehaviorManager _BehaviorManager = null;
        /// <summary>
        /// Rebuilt by InitializeLabelSet when the label name changes. Its Duration variable takes
        /// part in CheckDurationVars.
        /// </summary>
        protected BaseLabelSet _BaseLabelSet = null;

        /// <summary>
        /// Makes the variable reading in ProcessSortedAttributes happen at most once per item.
        /// </summary>
        protected bool _VarsEvaluatedOnce = false;
        /// <summary>
        /// Raised by the duration setters, by a LABEL attribute and by a new label set. It is
        /// consumed at the end of ProcessSortedAttributes, which then calls CheckDurationVars.
        /// </summary>
        protected bool _RecalcDuration;

        /// <summary>
        /// Fallback values returned while no ScreenComponent exists; the setters below keep them
        /// current.
        /// </summary>
        protected Vector2 _Position = Vector2.Zero;
        protected int _Width;
        protected int _Height;
        protected float _Rotation;
        protected float _Depth;
        private bool _Visible;
        protected Vector2 _RelativeOrigin = Vector2.Zero;
        protected Color _ScreenColor = Color.White;

        /// <summary>
        /// Set again at the end of Initialize. Alter compares against it to skip a RESETCONTENT
        /// that arrives within 100 ms.
        /// </summary>
        protected DateTime _InitialzationTime = DateTime.UtcNow;

        protected ScreenContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            ContentItemCategory = ContentItemCategories.SCREEN_ContentItem;
        }

        /// <summary>
        /// Effects of an item's own; an item without any leaves the effect unknown.
        /// </summary>
        public virtual ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            return ParseAttributeStatus.UnknownAttribute;
        }

        /// <summary>
        /// Created on first use with the component present at that moment.
        /// </summary>
        public virtual IBehaviorManager Manager
        {
            get
            {
                if (_BehaviorManager == null)
                {
                    // The manager gets this item's notifier, the local services, the script
                    // handler and the text resolver. Nothing here updates the Component assigned
                    // to it afterwards.
                    _BehaviorManager = new BehaviorManager
                    {
                        NotifyItem = _Notify,
                        Services = RENRORIXGameEngine.RENRORIXLocalServiceProvider,
                        Component = GetComponent() as ScreenComponent,
                        Handler = ScriptHandler,
                        TextResolverLocal = ItemTextResolver
                    };
                }

                return _BehaviorManager;
            }
        }

        #region ScreenComponent properties
        /// <summary>
        /// A live component wins over the stored field; setters also store the value, so a value set
        /// before the component exists is still returned.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                return sc != null ? sc.Position : _Position;
            }
            set
            {
                _Position = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.Position = value;
                }
            }
        }

        public int Width
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                return sc != null ? sc.Width : _Width;
            }
            set
            {
                _Width = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.Width = value;
                }
            }
        }

        public int Height
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                return sc != null ? sc.Height : _Height;
            }
            set
            {
                _Height = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.Height = value;
                }
            }
        }

        /// <summary>
        /// In radians.
        /// </summary>
        public float Rotation
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                return sc != null ? sc.Rotation : _Rotation;
            }
            set
            {
                _Rotation = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.Rotation = value;
                }
            }
        }

        /// <summary>
        /// Relative origin. ORIGINX and ORIGINY reach it only through ProcessSortedAttributes.
        /// </summary>
        public Vector2 Origin
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                return sc != null ? sc.RelativeOrigin : _RelativeOrigin;
            }
            set
            {
                _RelativeOrigin = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.RelativeOrigin = value;
                }
            }
        }

        /// <summary>
        /// Kept within 0..1; a value outside is clamped before it reaches the component.
        /// </summary>
        public float Depth
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                return sc != null ? sc.Depth : _Depth;
            }
            set
            {
                // Example: 1.5 is stored as 1 and -0.2 as 0.
                _Depth = MathHelper.Clamp(value, 0f, 1f);
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.Depth = _Depth;
                }
            }
        }

        /// <summary>
        /// Mirror of the component's ExactDuration; the getter refreshes it from the component on
        /// every read.
        /// </summary>
        private bool _ExactDuration = false;

        public virtual bool ExactDuration
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    _ExactDuration = sc.ExactDuration;
                }
                return _ExactDuration;
            }
            set
            {
                _ExactDuration = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.ExactDuration = value;
                }
                // Changing any of the three duration inputs only flags a recalculation. The
                // effective duration is worked out on the next ProcessSortedAttributes, not here.
                _RecalcDuration = true;
            }
        }

        private string _DurationVariable = null;

        public virtual string DurationVariable
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    _DurationVariable = sc.DurationVariable;
                }
                return _DurationVariable;
            }
            set
            {
                _DurationVariable = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.DurationVariable = value;
                }
                _RecalcDuration = true;
            }
        }

        /// <summary>
        /// Base duration. CheckDurationVars uses it only when neither the label's Duration variable
        /// nor DurationVariable gives a value.
        /// </summary>
        private double _Duration = 0;

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public virtual double Duration
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    _Duration = sc.Duration;
                }
                return _Duration;
            }
            set
            {
                _Duration = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.Duration = value;
                }
                _RecalcDuration = true;
            }
        }

        /// <summary>
        /// Only the alpha channel of the component colour changes.
        /// </summary>
        public virtual byte Alpha
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    _ScreenColor = sc.ScreenComponentColor;
                }
                return _ScreenColor.A;
            }
            set
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    // The component's colour is read first so its RGB channels are kept and only A
                    // is replaced. For example, a component colour of (255, 0, 0, 255) with Alpha
                    // = 128 becomes (255, 0, 0, 128).
                    _ScreenColor = sc.ScreenComponentColor;
                    _ScreenColor.A = value;
                    sc.ScreenComponentColor = _ScreenColor;
                }
                else
                {
                    // Without a component only the stored colour changes. ScreenColor returns it
                    // until a component exists.
                    _ScreenColor.A = value;
                }
            }
        }

        public Color ScreenColor
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    // Reading refreshes the stored colour from the component, so the field tracks
                    // the last colour seen.
                    _ScreenColor = sc.ScreenComponentColor;
                }
                return _ScreenColor;
            }
            set
            {
                _ScreenColor = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    sc.ScreenComponentColor = value;
                }
            }
        }

        /// <summary>
        /// False while the item has no component.
        /// </summary>
        public bool Visible
        {
            get
            {
                IMCPGameComponent sc = GetComponent();
                // The field is refreshed on every read, so it follows the component's state.
                _Visible = sc != null && sc.Visible;
                return _Visible;
            }
            set
            {
                // Stored even without a component, but the getter ignores the field and reports
                // false in that case.
                _Visible = value;
                IMCPGameComponent sc = GetComponent();
                if (sc != null)
                {
                    sc.Visible = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// NAME, WIDTH and HEIGHT are applied first, then every attribute in turn; the result is the
        /// status of the last attribute parsed, and an Error stops the loop. An item without a name
        /// gets a GUID.
        /// </summary>
        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Stays NotProcessed only for an empty list. Otherwise the loop below leaves the
            // status of the last attribute parsed.
            ParseAttributeStatus status = ParseAttributeStatus.NotProcessed;
            // Paired with the ProcessSortedAttributes call at the end of this method.
            ResetSortedAttributes();

            IScriptAttribute attribute;
            if (attributelist.TryGetValue("NAME", out attribute))
            {
                // The raw name is set first. The NAME case in the loop then sets it again in upper
                // case, so a name given as 'intro' ends as 'INTRO'.
                Name = attribute.Value;
                status = ParseAttributeStatus.Success;
            }

            int size;
            // WIDTH and HEIGHT are set before the loop, so they are in place whatever order the
            // dictionary enumerates the others in. The loop parses them again with the same value.
            // A value that is not an integer is skipped here but gives Error in the loop.
            if (attributelist.TryGetValue("WIDTH", out attribute) && int.TryParse(attribute.Value, out size))
            {
                Width = size;
                status = ParseAttributeStatus.Success;
            }

            if (attributelist.TryGetValue("HEIGHT", out attribute) && int.TryParse(attribute.Value, out size))
            {
                Height = size;
                status = ParseAttributeStatus.Success;
            }

            // The reset happens before any attribute is applied, so the attributes in this list
            // land on cleared content.
            if (attributelist.ContainsKey("RESETCONTENT"))
            {
                ResetContent();
            }

            foreach (KeyValuePair<string, IScriptAttribute> pair in attributelist)
            {
                // Checked before each parse, so an Error stops the remaining attributes and
                // remains the returned status.
                if (status == ParseAttributeStatus.Error)
                {
                    break;
                }

                // Keys are upper-cased, so 'width' matches the WIDTH case.
                status = ParseAttribute(pair.Key.ToUpper(), pair.Value);
            }

            if (string.IsNullOrEmpty(_Name))
            {
                _Name = Guid.NewGuid().ToString();
            }

            // Runs after parsing, so the deferred work sees every attribute of the list. The time
            // stamp follows it, so Alter's 100 ms window starts when initialization has finished.
            ProcessSortedAttributes();
            _InitialzationTime = DateTime.UtcNow;

            return status;
        }

        /// <summary>
        /// NAME is not changed by an alter. A RESETCONTENT within 100 ms of Initialize is ignored,
        /// because Initialize has just reset the content.
        /// </summary>
        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // An empty list returns Warning here, where Initialize would return NotProcessed.
            ParseAttributeStatus status = ParseAttributeStatus.Warning;
            ResetSortedAttributes();

            // Example: if Initialize finishes at time t, an Alter with RESETCONTENT at t+40 ms
            // leaves the content, while one at t+150 ms resets it.
            if (attributelist.ContainsKey("RESETCONTENT") && (DateTime.UtcNow - _InitialzationTime).TotalMilliseconds > 100)
            {
                ResetContent();
            }

            foreach (KeyValuePair<string, IScriptAttribute> pair in attributelist)
            {
                if (status == ParseAttributeStatus.Error)
                {
                    break;
                }

                // Keys are passed as given, not upper-cased, so only keys already in upper case
                // match the cases in ParseAttribute.
                if (pair.Key != "NAME")
                {
                    status = ParseAttribute(pair.Key, pair.Value);
                }
            }

            ProcessSortedAttributes();

            // Triggered after ProcessSortedAttributes, so the behaviours set by PLAYBEHAVIORS in
            // the loop are the ones played.
            if (attributelist.ContainsKey("PLAYBEHAVIORS"))
            {
                TriggerPlayBehavior();
            }

            return status;
        }

        protected override void ProcessSortedAttributes()
        {
            // InitializeLabelSet runs before the duration check below, so a label set rebuilt here
            // raises _RecalcDuration in time for the same pass.
            base.ProcessSortedAttributes();
            InitializeLabelSet();

            // ORIGINX and ORIGINY only store their values while parsing; both are applied here at once.
            if (_NewStoredOrigin)
            {
                Origin = _StoredOrigin;
            }

            // Reading Manager here also creates the behaviour manager if it does not exist yet.
            // _VarsEvaluatedOnce is set before the component test, so this block runs at most once
            // even when no component is present at that time.
            if (Variables != null && Manager != null && !_VarsEvaluatedOnce)
            {
                _VarsEvaluatedOnce = true;

                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    string value;
                    IMCPSystemEvent systemEvent;
                    bool flag;

                    // Reset to false first, so a missing or unparsable _TRIGGERONBACKBUTTON leaves
                    // back-button interactivity off.
                    sc.InteractivityOnHardwareBackButton = false;
                    if (Variables.TryGet("_TRIGGERONBACKBUTTON", out value) && bool.TryParse(value, out flag))
                    {
                        sc.InteractivityOnHardwareBackButton = flag;
                    }

                    // A watcher is registered whenever the lookup gives a system event, even if
                    // the value does not parse. An absent or unparsable value keeps the previous
                    // field value, which is still written to the component.
                    if (Variables.TryGet("_BLOCK_HORIZONTAL_DRAG_INPUTS", out value, out systemEvent))
                    {
                        WatchDragBlocker(sc, "_BLOCK_HORIZONTAL_DRAG_INPUTS", systemEvent);
                        if (bool.TryParse(value, out flag))
                        {
                            _BlocksHorizontalDragInput = flag;
                        }
                    }
                    sc.BlockHorizontalDragGestures = _BlocksHorizontalDragInput;

                    if (Variables.TryGet("_BLOCK_VERTICAL_DRAG_INPUTS", out value, out systemEvent))
                    {
                        WatchDragBlocker(sc, "_BLOCK_VERTICAL_DRAG_INPUTS", systemEvent);
                        if (bool.TryParse(value, out flag))
                        {
                            _BlocksVerticalDragInput = flag;
                        }
                    }
                    sc.BlockVerticalDragGestures = _BlocksVerticalDragInput;
                }
            }

            if (_RecalcDuration)
            {
                // Cleared before the call. CheckDurationVars(true) also registers watchers, so
                // later variable changes recompute the duration without this flag.
                _RecalcDuration = false;
                CheckDurationVars(true);
            }
        }

        /// <summary>
        /// Registers the shared change handler for one drag-blocking variable under that variable's
        /// name on the component's ECHelper. Nothing is added when the lookup gave no event.
        /// </summary>
        private void WatchDragBlocker(ScreenComponent sc, string variableName, IMCPSystemEvent systemEvent)
        {
            if (systemEvent != null)
            {
                IMCPSystemEventCollection events = new RENRORIXSystemEventCollection();
                events.Add(systemEvent);
                sc.ECHelper.Add(variableName, events, OnAnyDragBlockerChanged);
            }
        }

        /// <summary>
        /// A variable that is removed or does not parse unblocks dragging.
        /// </summary>
        private void OnAnyDragBlockerChanged(IMCPSystemEventCollection collection)
        {
            ScreenComponent sc = GetComponent() as ScreenComponent;
            if (sc != null && Variables != null)
            {
                string value;
                bool flag;
                // Both variables are read again whichever one changed, so one handler serves both
                // watchers.
                _BlocksHorizontalDragInput = Variables.TryGet("_BLOCK_HORIZONTAL_DRAG_INPUTS", out value) && bool.TryParse(value, out flag) && flag;
                sc.BlockHorizontalDragGestures = _BlocksHorizontalDragInput;
                _BlocksVerticalDragInput = Variables.TryGet("_BLOCK_VERTICAL_DRAG_INPUTS", out value) && bool.TryParse(value, out flag) && flag;
                sc.BlockVerticalDragGestures = _BlocksVerticalDragInput;
            }
        }

        /// <summary>
        /// A known attribute whose value does not parse gives Error; unknown attributes go to
        /// ParseCustomAttribute.
        /// </summary>
        public override ParseAttributeStatus ParseAttribute(string attribname, IScriptAttribute attribvalue)
        {
            // Each case sets Success only after its value parses. The default case keeps whatever
            // ParseCustomAttribute returns.
            ParseAttributeStatus status = ParseAttributeStatus.Error;
            int intValue;
            float floatValue;
            bool boolValue;

            switch (attribname)
            {
                // Accepted with no action here; Initialize and Alter act on RESETCONTENT
                // themselves.
                case "PARENT":
                case "TYPE":
                case "QUALIFICATION":
                case "RESETCONTENT":
                    status = ParseAttributeStatus.Success;
                    break;
                case "NAME":
                    Name = attribvalue.Value.ToUpper();
                    status = ParseAttributeStatus.Success;
                    break;
                case "TOP":
                    if (int.TryParse(attribvalue.Value, out intValue))
                    {
                        // Only Y changes. X is read back through Position, so it keeps the
                        // component's current value.
                        Position = new Vector2(Position.X, intValue);
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "LEFT":
                    if (int.TryParse(attribvalue.Value, out intValue))
                    {
                        Position = new Vector2(intValue, Position.Y);
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "WIDTH":
                    if (int.TryParse(attribvalue.Value, out intValue))
                    {
                        Width = intValue;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "HEIGHT":
                    if (int.TryParse(attribvalue.Value, out intValue))
                    {
                        Height = intValue;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "VISIBLE":
                    // bool.TryParse takes 'true' or 'false' in any letter case; '1' or 'yes' gives
                    // Error.
                    if (bool.TryParse(attribvalue.Value, out boolValue))
                    {
                        Visible = boolValue;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "DEPTH":
                    if (float.TryParse(attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
                    {
                        Depth = floatValue;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "ALPHA":
                    byte alpha;
                    // The range is 0 to 255; '256' or '-1' fails to parse and gives Error.
                    if (byte.TryParse(attribvalue.Value, out alpha))
                    {
                        Alpha = alpha;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "ROTATION":
                    // Given in degrees, kept in radians.
                    if (float.TryParse(attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
                    {
                        Rotation = MathHelper.ToRadians(floatValue);
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "ORIGINX":
                    if (float.TryParse(attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
                    {
                        // Keeps the Y already stored, so ORIGINY may come before or after ORIGINX
                        // in the list.
                        _StoredOrigin = new Vector2(floatValue, _StoredOrigin.Y);
                        _NewStoredOrigin = true;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "ORIGINY":
                    if (float.TryParse(attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
                    {
                        _StoredOrigin = new Vector2(_StoredOrigin.X, floatValue);
                        _NewStoredOrigin = true;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "LIGHTINGCOLOR":
                    Color color = Color.White;
                    if (attribvalue.TryParse(ref color))
                    {
                        ScreenColor = color;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "FRIENDLYNAME":
                    // Written to the field directly. InitializeLabelSet falls back to FriendlyName
                    // when Label is empty.
                    _FriendlyName = attribvalue.Value;
                    status = ParseAttributeStatus.Success;
                    break;
                case "FORMATGUID":
                    _FormatGuid = attribvalue.Value;
                    status = ParseAttributeStatus.Success;
                    break;
                case "LOGCONTENTPLAY":
                    if (bool.TryParse(attribvalue.Value, out boolValue))
                    {
                        _LogContentPlay = boolValue;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "PLAYBEHAVIORS":
                    // Uses Manager, which builds the behaviour manager on first use. The
                    // component, if any, is then told its play triggers changed.
                    Manager.SetPlayBehaviors(attribvalue.Value);
                    (GetComponent() as ScreenComponent)?.PlayTriggersUpdated();
                    status = ParseAttributeStatus.Success;
                    break;
                case "TRIGGEREDBEHAVIORS":
                    Manager.SetTriggeredBehaviors(attribvalue.Value);
                    status = ParseAttributeStatus.Success;
                    break;
                case "CLICKBEHAVIORS":
                    Manager.SetClickBehaviors(attribvalue.Value);
                    status = ParseAttributeStatus.Success;
                    break;
                case "DURATION":
                    // Accepts the expanded duration forms as well as plain milliseconds.
                    if (VariableContainer.TryParseExpandedDuration(attribvalue.Value, out intValue))
                    {
                        Duration = intValue;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "DURATIONVARIABLE":
                    DurationVariable = attribvalue.Value;
                    status = ParseAttributeStatus.Success;
                    break;
                case "EXACTDURATION":
                    if (bool.TryParse(attribvalue.Value, out boolValue))
                    {
                        ExactDuration = boolValue;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "IGNOREINTERACTIVITY":
                    // Success does not depend on a component: without one, the value is parsed and
                    // dropped.
                    if (bool.TryParse(attribvalue.Value, out boolValue))
                    {
                        ScreenComponent sc = GetComponent() as ScreenComponent;
                        if (sc != null)
                        {
                            sc.IgnoreInteractivity = boolValue;
                        }
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                case "LABEL":
                    // A new label may bring its own duration variable.
                    Label = attribvalue.Value;
                    _RecalcDuration = true;
                    status = ParseAttributeStatus.Success;
                    break;
                default:
                    // Unrecognised names, including keys not in upper case, go to
                    // ParseCustomAttribute.
                    status = ParseCustomAttribute(attribname, attribvalue);
                    break;
            }

            return status;
        }

        /// <summary>
        /// Virtual so an item can add its own reset. Here it only forwards to the component, if
        /// there is one.
        /// </summary>
        protected virtual void ResetContent()
        {
            GetComponent()?.ResetContent();
        }

        /// <summary>
        /// Asks the ScreenComponent, if any, to run its play behaviour. Alter calls it when
        /// PLAYBEHAVIORS is in the list.
        /// </summary>
        protected void TriggerPlayBehavior()
        {
            (GetComponent() as ScreenComponent)?.TriggerPlayBehavior();
        }

        /// <summary>
        /// With EFFECT the named effect runs; without it the list is a deployment in or out
        /// transition.
        /// </summary>
        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus status;
            ResetSortedAttributes();

            IScriptAttribute attribute;
            if (attributelist.TryGetValue("EFFECT", out attribute))
            {
                // The effect name is upper-cased and trimmed, so ' fade in ' selects FADE IN.
                status = ProcessTransition(attribute.Value.ToUpper().Trim(), attributelist);
            }
            else
            {
                status = ParseDeploymentTransition(attributelist);
            }

            ProcessSortedAttributes();
            return status;
        }

        /// <summary>
        /// Any exception of an effect, a custom one included, gives Error.
        /// </summary>
        protected ParseAttributeStatus ProcessTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // The catch covers every case of the switch. A missing ScreenComponent makes the
            // effect methods' direct casts give null or fail, and that ends here as Error.
            try
            {
                switch (effect)
                {
                    case "FADE IN":
                        // FADE IN starts from full alpha 255 and FADE OUT from 0 as the target; an
                        // ALPHA attribute overrides either.
                        return FadeInOut(attributelist, 255f, true);
                    case "FADE OUT":
                        return FadeInOut(attributelist, 0f, false);
                    case "FADE TO":
                        return FadeTo(attributelist);
                    case "SLIDE":
                        return SlideWindow(attributelist);
                    case "WIPE ON":
                        return Wipe(attributelist, true);
                    case "WIPE OFF":
                        return Wipe(attributelist, false);
                    case "ROTATE":
                        return Rotate(attributelist);
                    case "ANIMATE":
                        return Animate(attributelist);
                    default:
                        return ProcessCustomTransition(effect, attributelist);
                }
            }
            catch (Exception ex)
            {
                _Log?.Error(string.Format("Catching unknown exception in ScreenItem - ProcessTransition(): Effect={0}", effect), ex);
                return ParseAttributeStatus.Error;
            }
        }

        /// <summary>
        /// DURATION here is a plain unsigned millisecond count. Negative numbers, and the expanded
        /// forms that the DURATION attribute accepts, fail to parse; every effect then returns
        /// Warning without starting.
        /// </summary>
        private static bool TryGetDuration(ConcurrentDictionary<string, IScriptAttribute> attributelist, out uint duration)
        {
            IScriptAttribute attribute;
            duration = 0;
            return attributelist.TryGetValue("DURATION", out attribute) && uint.TryParse(attribute.Value, out duration);
        }

        /// <summary>
        /// Returns true when the attribute is missing, leaving value as the caller's default. It
        /// returns false only when the attribute is present but not a number, and value then also
        /// stays unchanged. Example: LEFT=abc in a SLIDE keeps the current X and turns the result
        /// into Warning.
        /// </summary>
        private static bool TryGetFloat(ConcurrentDictionary<string, IScriptAttribute> attributelist, string name, ref float value)
        {
            IScriptAttribute attribute;
            float parsed;
            if (!attributelist.TryGetValue(name, out attribute))
            {
                return true;
            }
            if (float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            {
                value = parsed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// COLOR is a hex packed colour (MonoGame byte order, e.g. FF0000FF is opaque red).
        /// </summary>
        protected ParseAttributeStatus FadeTo(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            IScriptAttribute attribute;
            uint packedColor;
            uint duration;
            // NumberStyles.HexNumber takes hex digits only, so a '0x' or '#' prefix makes the
            // parse fail. Any failure, or a missing DURATION, returns Warning without fading.
            if (!attributelist.TryGetValue("COLOR", out attribute)
                || !uint.TryParse(attribute.Value, NumberStyles.HexNumber, null, out packedColor)
                || !TryGetDuration(attributelist, out duration))
            {
                return ParseAttributeStatus.Warning;
            }

            Color color = default(Color);
            // Setting PackedValue fills all four channels at once from the parsed number.
            color.PackedValue = packedColor;
            ((ScreenComponent)GetComponent()).TransHelper.FadeTo(RENRORIXGameEngine.CurrentGameTime, color, duration);
            return ParseAttributeStatus.Success;
        }

        /// <summary>
        /// The target alpha (0-255) defaults to 255 for a fade in and 0 for a fade out; an ALPHA that
        /// does not parse still fades, with a Warning.
        /// </summary>
        protected ParseAttributeStatus FadeInOut(ConcurrentDictionary<string, IScriptAttribute> attributelist, float alpha, bool fadeIn)
        {
            uint duration;
            if (!TryGetDuration(attributelist, out duration))
            {
                return ParseAttributeStatus.Warning;
            }

            // The parse result only affects the returned status. Example: FADE OUT with ALPHA=128
            // fades to 128; with ALPHA=half it fades to the default 0 and returns Warning.
            bool parsed = TryGetFloat(attributelist, "ALPHA", ref alpha);
            ScreenComponent sc = (ScreenComponent)GetComponent();
            if (fadeIn)
            {
                sc.TransHelper.FadeIn(RENRORIXGameEngine.CurrentGameTime, alpha, duration);
            }
            else
            {
                sc.TransHelper.FadeOut(RENRORIXGameEngine.CurrentGameTime, alpha, duration);
            }

            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        /// <summary>
        /// TOP, LEFT, WIDTH and HEIGHT are optional and keep the current value when missing;
        /// DURATION is required.
        /// </summary>
        protected ParseAttributeStatus SlideWindow(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ScreenComponent sc = (ScreenComponent)GetComponent();
            uint duration;
            if (!TryGetDuration(attributelist, out duration))
            {
                return ParseAttributeStatus.Warning;
            }

            // The defaults are the component's current place and size, so only the given values
            // move.
            float left = sc.Position.X, top = sc.Position.Y, width = sc.Width, height = sc.Height;
            // The non-short-circuit & makes all four lookups run even after one fails, so each
            // valid value is still applied.
            bool parsed = TryGetFloat(attributelist, "TOP", ref top) & TryGetFloat(attributelist, "LEFT", ref left)
                & TryGetFloat(attributelist, "WIDTH", ref width) & TryGetFloat(attributelist, "HEIGHT", ref height);

            // Width and height are truncated to int: WIDTH=120.7 gives 120. This slide is always
            // linear.
            sc.TransHelper.SlideWindow(RENRORIXGameEngine.CurrentGameTime, new Vector2(left, top), (int)width, (int)height, duration, false, AnimationTypes.LINEAR);

            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        /// <summary>
        /// DIRECTION is in radians, straight down (PiOver2) by default.
        /// </summary>
        protected ParseAttributeStatus Wipe(ConcurrentDictionary<string, IScriptAttribute> attributelist, bool on)
        {
            uint duration;
            if (!TryGetDuration(attributelist, out duration))
            {
                return ParseAttributeStatus.Warning;
            }

            float direction = MathHelper.PiOver2;
            // A DIRECTION that does not parse keeps PiOver2 and returns Warning.
            bool parsed = TryGetFloat(attributelist, "DIRECTION", ref direction);
            TransitionHelper helper = ((ScreenComponent)GetComponent()).TransHelper;
            if (on)
            {
                helper.WipeOn(RENRORIXGameEngine.CurrentGameTime, direction, duration);
            }
            else
            {
                helper.WipeOff(RENRORIXGameEngine.CurrentGameTime, direction, duration);
            }

            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        /// <summary>
        /// ANGLE in degrees is turned through over DURATION.
        /// </summary>
        protected ParseAttributeStatus Rotate(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            uint duration;
            float angle = float.NaN;
            // ANGLE must be present, so TryGetFloat below can fail only on a value that is not a
            // number. In that case the turn is 0 radians with Warning, so the NaN start value
            // never reaches the helper.
            if (!TryGetDuration(attributelist, out duration) || !attributelist.ContainsKey("ANGLE"))
            {
                return ParseAttributeStatus.Warning;
            }

            // Example: ANGLE=90 turns the item by about 1.5708 radians over DURATION milliseconds.
            bool parsed = TryGetFloat(attributelist, "ANGLE", ref angle);
            ((ScreenComponent)GetComponent()).TransHelper.Rotate(RENRORIXGameEngine.CurrentGameTime, parsed ? MathHelper.ToRadians(angle) : 0f, duration, false, AnimationTypes.LINEAR);

            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        /// <summary>
        /// Works out where an ANIMATE ends: each value starts from the item's own current one;
        /// ANIMATEMETHOD=ANIMATEBY makes the values relative. Absolute LEFT and TOP are moved by the
        /// item's origin, a panel's scaled to the new size. Width and height stay at least 1, the
        /// duration at least 0. Returns false without a component or attributes.
        /// </summary>
        protected bool GetFinalAnimateTargets(ConcurrentDictionary<string, IScriptAttribute> attributes, out float left, out float top, out int width, out int height, out float rotation, out int duration, out AnimationTypes animType)
        {
            left = top = rotation = 0f;
            width = height = duration = 0;
            animType = AnimationTypes.LINEAR;

            ScreenComponent sc = (ScreenComponent)GetComponent();
            if (sc == null || attributes == null || !attributes.Any())
            {
                return false;
            }

            // Every target starts from the component's current value, so an attribute left out
            // keeps that part unchanged.
            left = sc.Position.X;
            top = sc.Position.Y;
            width = sc.Width;
            height = sc.Height;
            rotation = sc.Rotation;
            // Only a PanelScaler component gets the size-scaled origin offsets for LEFT and TOP
            // below.
            PanelScaler ownPanel = sc as PanelScaler;

            IScriptAttribute attribute;
            // Any other ANIMATEMETHOD value, or none, means absolute targets.
            bool animateBy = attributes.TryGetValue("ANIMATEMETHOD", out attribute) && attribute.Value.Equals("ANIMATEBY", StringComparison.InvariantCultureIgnoreCase);

            // EASING is upper-cased before the case-sensitive Enum.TryParse, so it matches only
            // AnimationTypes members named in upper case. A missing, empty or unknown value gives
            // LINEAR.
            if (!attributes.TryGetValue("EASING", out attribute) || string.IsNullOrEmpty(attribute.Value) || !Enum.TryParse(attribute.Value.ToUpper(), out animType))
            {
                animType = AnimationTypes.LINEAR;
            }

            float floatValue;
            int intValue;
            // WIDTH and HEIGHT are worked out before LEFT and TOP, which use the new size when
            // scaling a panel's origin. Example: ANIMATEBY with WIDTH=-500 on a width of 300 gives
            // max(1, -200) = 1.
            if (attributes.TryGetValue("WIDTH", out attribute) && int.TryParse(attribute.Value, out intValue))
            {
                width = Math.Max(1, animateBy ? width + intValue : intValue);
            }

            if (attributes.TryGetValue("HEIGHT", out attribute) && int.TryParse(attribute.Value, out intValue))
            {
                height = Math.Max(1, animateBy ? height + intValue : intValue);
            }

            if (attributes.TryGetValue("LEFT", out attribute) && float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
            {
                // Example: a PanelScaler with Origin.X 50 and StartingWidth 100, animating to
                // WIDTH=200, turns LEFT=10 into 10 + 50 × 200 / 100 = 110. Without a panel, the
                // component's RelativeOrigin.X is added unchanged; with ANIMATEBY no origin is
                // added.
                left = animateBy ? left + floatValue : floatValue + (ownPanel != null ? ownPanel.Origin.X * ((float)width / ownPanel.StartingWidth) : sc.RelativeOrigin.X);
            }

            if (attributes.TryGetValue("TOP", out attribute) && float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
            {
                top = animateBy ? top + floatValue : floatValue + (ownPanel != null ? ownPanel.Origin.Y * ((float)height / ownPanel.StartingHeight) : sc.RelativeOrigin.Y);
            }

            if (attributes.TryGetValue("ANGLE", out attribute) && float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
            {
                // An absolute ANGLE=90 gives about 1.5708 radians. With ANIMATEBY, that amount is
                // added to the current rotation.
                floatValue = MathHelper.ToRadians(floatValue);
                rotation = animateBy ? rotation + floatValue : floatValue;
            }

            // DURATION here is a plain integer number of milliseconds, and -200 becomes 0. A
            // missing or unparsable one is logged and left at 0, which gives an instant move.
            if (attributes.TryGetValue("DURATION", out attribute) && int.TryParse(attribute.Value, out intValue))
            {
                duration = Math.Max(0, intValue);
            }
            else
            {
                _Log?.Warn("No duration parameter was specified for script call 'AnimateTo/By'. Defaulting to 0 and instant moving to destination upon execution");
            }

            return true;
        }

        /// <summary>
        /// Slides only when place or size change, and rotates by the difference to the target angle.
        /// </summary>
        protected ParseAttributeStatus Animate(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            if (attributelist == null || !attributelist.Any())
            {
                return ParseAttributeStatus.NotProcessed;
            }

            float left, top, rotation;
            int width, height, duration;
            AnimationTypes animType;
            // When no targets can be worked out, or the component has no TransHelper, nothing
            // moves but the result is still Success.
            if (GetFinalAnimateTargets(attributelist, out left, out top, out width, out height, out rotation, out duration, out animType))
            {
                ScreenComponent sc = (ScreenComponent)GetComponent();
                if (sc.TransHelper != null)
                {
                    // This is an exact float comparison: the slide is skipped only when all four
                    // targets equal the current values.
                    if (sc.Position.X != left || sc.Position.Y != top || sc.Width != width || sc.Height != height)
                    {
                        sc.TransHelper.SlideWindow(RENRORIXGameEngine.CurrentGameTime, new Vector2(left, top), width, height, (uint)duration, true, animType);
                    }

                    if (rotation != sc.Rotation)
                    {
                        // The helper takes a relative turn. With a current rotation of 0.5 radians
                        // and an absolute ANGLE of 90 degrees (about 1.5708), the turn is about
                        // 1.0708. The duration is at least 0 here, so the uint cast keeps its
                        // value.
                        sc.TransHelper.Rotate(RENRORIXGameEngine.CurrentGameTime, rotation - sc.Rotation, (uint)duration, true, animType);
                    }
                }
            }

            return ParseAttributeStatus.Success;
        }

        /// <summary>
        /// INTRANSITION wins over OUTTRANSITION; INVERTTRANSITIONENTERDIRECTION turns the entering
        /// side round.
        /// </summary>
        private ParseAttributeStatus ParseDeploymentTransition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            bool invertEnterDirection = false;
            IScriptAttribute attribute;
            if (attributelist.TryGetValue("INVERTTRANSITIONENTERDIRECTION", out attribute))
            {
                attribute.TryParse(ref invertEnterDirection);
            }

            // The || short-circuits: when INTRANSITION exists the OUTTRANSITION lookup never runs,
            // so attribute still holds the INTRANSITION value. Swapping the operands would let
            // OUTTRANSITION win.
            bool inTransition = attributelist.TryGetValue("INTRANSITION", out attribute);
            if (inTransition || attributelist.TryGetValue("OUTTRANSITION", out attribute))
            {
                // Both kinds go through GetInTransition. In and out differ only in the direction
                // flag: the negated invert flag for an in-transition, and the invert flag itself
                // for an out-transition.
                TransitionData transition = StringToTransitionConverter.GetInTransition(attribute.Value, _Log);
                // A null calculator means nothing runs; the method returns Success either way.
                CmpTransitionCalculatorFactory.CreateCalculator(GetParentComponent() as IScreenComponent, transition, inTransition ? !invertEnterDirection : invertEnterDirection)
                    ?.Transition(GetComponent() as IScreenComponent, RENRORIXGameEngine.CurrentGameTime);
            }

            return ParseAttributeStatus.Success;
        }

        /// <summary>
        /// The behaviours and label set go before the component, the base last.
        /// </summary>
        public override void Dispose()
        {
            ScreenComponent sc = GetComponent() as ScreenComponent;

            if (_BehaviorManager != null)
            {
                _BehaviorManager.Dispose();
                // Clearing the field means a later Manager read builds a new manager rather than
                // returning the disposed one.
                _BehaviorManager = null;
            }

            _BaseLabelSet?.Dispose();
            _BaseLabelSet = null;

            sc?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// The duration comes from the label's Duration variable, else DurationVariable, else
        /// Duration, and is written to the component's EffectiveDuration. With addWatcher a change
        /// of either variable works it out again.
        /// </summary>
        protected void CheckDurationVars(bool addWatcher)
        {
            try
            {
                // Starts from Duration, which reads the component's value when present, as the
                // fallback.
                double duration = Duration;
                bool found = false;

                string labelDurationName = _BaseLabelSet?.GetNameWithLabelPrefix("Duration");
                IMCPSystemEventCollection labelEvents = null;
                IMCPSystemEventCollection variableEvents = null;

                int value;
                // The label set builds the variable name with its label prefix. The found flag
                // stops DurationVariable from overriding a value taken from the label.
                if (!string.IsNullOrEmpty(labelDurationName) && Variables.TryParseDurationVariable(labelDurationName, out value, out labelEvents))
                {
                    duration = value;
                    found = true;
                }

                // Example: if the label's Duration variable parses to 5000 and DurationVariable to
                // 3000, the result is 5000. Without the label variable it is 3000, and without
                // either the current Duration stays.
                if (!found && !string.IsNullOrEmpty(DurationVariable) && Variables.TryParseDuration(DurationVariable, out value, out variableEvents))
                {
                    duration = value;
                }

                ScreenComponent sc = GetComponent() as ScreenComponent;
                if (sc != null)
                {
                    if (addWatcher)
                    {
                        // Events from the two lookups are merged into one collection, so a single
                        // watcher covers both variables.
                        if (variableEvents == null)
                        {
                            variableEvents = labelEvents;
                        }
                        else if (labelEvents != null)
                        {
                            variableEvents.Add(labelEvents);
                        }

                        if (variableEvents != null && variableEvents.Events.Any())
                        {
                            // The callback passes false, so recomputing on a change does not
                            // register another watcher under DurationField.
                            sc.ECHelper.Add("DurationField", variableEvents, collection => CheckDurationVars(false));
                        }
                    }

                    // Set even when neither variable gave a value; EffectiveDuration then equals
                    // Duration.
                    sc.EffectiveDuration = duration;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged at Debug and swallowed. EffectiveDuration is left as it
                // was if the failure came before it was set.
                _Log?.Debug(ex);
            }
        }

        /// <summary>
        /// Null for empty input or XML that does not deserialize.
        /// </summary>
        public EffectData ParseEffectData(string effectXml)
        {
            EffectData effectData = null;
            try
            {
                if (!string.IsNullOrEmpty(effectXml))
                {
                    // Deserialized with EffectData as the expected root element. An exception is
                    // logged as an error and leaves the result null.
                    effectData = ZalvatroXmlAttributeParsingHelper<EffectData>.DeserializeXmlToClass("EffectData", effectXml, _Log);
                }
            }
            catch (Exception ex)
            {
                _Log?.Error("Parsing Item effect attribute failed.", ex);
            }
            return effectData;
        }

        /// <summary>
        /// Given to each new label set as its change callback; at this level a change does nothing.
        /// </summary>
        public override void HandleLabelSetChanges(string fullName)
        {
        }

        /// <summary>
        /// Label wins over FriendlyName; the label set is rebuilt only when that name changes.
        /// </summary>
        public override void InitializeLabelSet()
        {
            string labelName = !string.IsNullOrEmpty(Label) ? Label : FriendlyName;
            if (!string.IsNullOrEmpty(labelName) && (_BaseLabelSet == null || _BaseLabelSet.LabelName != labelName))
            {
                // The old set is disposed before its replacement is built. The new one gets the
                // component's ECHelper, or null when there is no GameComponent.
                _BaseLabelSet?.Dispose();
                _BaseLabelSet = new ContentBaseLabelSet(labelName, HandleLabelSetChanges, (GetComponent() as GameComponent)?.ECHelper);
                // A new label may name a different Duration variable, so the duration is
                // recomputed at the end of ProcessSortedAttributes.
                _RecalcDuration = true;
            }
        }

        /// <summary>
        /// Passed to the component; false when it cannot take zoom commands.
        /// </summary>
        public bool HandleNewCommand(ZoomCommands command, object data, ZoomAnimationData animationData)
        {
            IZoomCommandHandler handler = GetComponent() as IZoomCommandHandler;
            return handler != null && handler.HandleNewCommand(command, data, animationData);
        }
    }
}
