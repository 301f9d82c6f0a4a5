/*
 * Turns script attribute lists into the state of a screen item and forwards that state to the
 * item's ScreenComponent whenever one is attached. Initialize, Alter and Transition each reset the
 * sorted-attribute queue, send keys through ParseAttribute or a transition handler, and then call
 * ProcessSortedAttributes. That step applies a pending origin, reads the control variables once,
 * and recomputes the effective duration when a flag was raised. The properties keep local copies
 * of their values, so those values survive while no component exists. Transitions and animations
 * start timed effects on the component's TransHelper at the engine's current game time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

using Common.Component.Labeling;
using Common.DataManagement;
using Common.Engine;

using CommonItem;
using CommonItem.Calculators;

using CommonShared;

using ContentManager.DataModel;

using ZalvaTro.Serialization;

using AlvoNo.Behaviors;

using log4net;

using Microsoft.Xna.Framework;

using RENRORIX;
using RENRORIX.Contracts;

using Newtonsoft.Json;

namespace AlvoNo
{
    /// <summary>
    /// Abstract base for content items drawn on screen. Subclasses supply ProcessCustomTransition
    /// and can handle extra keys through ParseCustomAttribute, which the switch in ParseAttribute
    /// calls for any key it does not match. Zoom commands are not handled here but passed on to the
    /// component.
    /// </summary>
    public abstract class AlvoNoScreenContentItem : AlvoNoContentItem, IZoomCommandHandler
	{
        /// <summary>
        /// Set when ORIGINX or ORIGINY parses. While it is true, ProcessSortedAttributes copies
        /// _StoredOrigin into Origin on each pass.
        /// </summary>
        protected bool _NewStoredOrigin = false;

        /// <summary>
        /// Last boolean read from the _BLOCK_VERTICAL_DRAG_INPUTS variable (the next field does the
        /// same for horizontal). Stays false until that variable parses as a boolean, and is pushed
        /// to the component's gesture-blocking flag.
        /// </summary>
        protected bool _BlocksVerticalDragInput = false;   
        protected bool _BlocksHorizontalDragInput = false;   

        /// <summary>
        /// Copy returned by the Position getter while GetComponent gives no ScreenComponent. The
        /// setter always updates it, so a position set before the component exists is kept.
        /// </summary>
        protected Vector2 _Position = Vector2.Zero;

        /// <summary>
        /// Built lazily by the Manager property. UpdatedComponent and Dispose use this field
        /// directly so that they do not create a manager just to change or release it.
        /// </summary>
        protected BehaviorManager _BehaviorManager = null;

        /// <summary>
        /// Guards the variable block in ProcessSortedAttributes. Back-button and drag-blocking
        /// variables are read, and their watchers registered, only on the first pass where
        /// Variables and the manager are available.
        /// </summary>
        protected bool _VarsEvaluatedOnce = false;

        /// <summary>
        /// These fields back the property of the same name while no ScreenComponent is attached.
        /// The setters keep them in step even when a component exists, so the last written value is
        /// not lost if the component is replaced.
        /// </summary>
        protected int _Width;
        protected int _Height;
        protected float _Rotation;
        protected float _Depth;
        /// <summary>
        /// Raised by the Duration, DurationVariable and ExactDuration setters, by LABEL and by a
        /// new label set. The next ProcessSortedAttributes clears it and calls
        /// CheckDurationVars(true).
        /// </summary>
        protected bool _RecalcDuration;
        private bool _Visible;

        protected Vector2 _RelativeOrigin = Vector2.Zero;
        protected Color _ScreenColor = Color.White;

        /// <summary>
        /// ProcessTransition calls this for any EFFECT value it does not recognise. The effect
        /// arrives upper-cased and trimmed, and the returned status becomes the result of
        /// Transition.
        /// </summary>
        public abstract ParseAttributeStatus ProcessCustomTransition( string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist );

        /// <summary>
        /// The manager copies the component reference on first access. If the component is replaced
        /// later, UpdatedComponent must be called, or the behaviors keep acting on the old
        /// component.
        /// </summary>
        protected BehaviorManager Manager
        {
            get
            {
                if ( _BehaviorManager == null )
                {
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

        /// <summary>
        /// Pending origin built up from ORIGINX and ORIGINY. It starts at One, so an ORIGINX given
        /// alone pairs with Y = 1. For example, ORIGINX=0.5 with no ORIGINY stores (0.5, 1).
        /// </summary>
        protected Vector2 _StoredOrigin = Vector2.One;

        /// <summary>
        /// Call after the item's component changes. If no manager exists yet, nothing is needed,
        /// because Manager reads the current component when it first builds one.
        /// </summary>
        protected void UpdatedComponent()
        {
            if ( _BehaviorManager != null )
            {
                _BehaviorManager.Component = GetComponent() as ScreenComponent;
            }
        }

        /// <summary>
        /// Set at construction and again at the end of Initialize. Alter compares the current time
        /// against it to skip a RESETCONTENT that arrives within 100 ms.
        /// </summary>
        protected DateTime	_InitialzationTime = DateTime.UtcNow;

	    #region ScreenComponent Properties
	    /// <summary>
	    /// Reads from the component when present and otherwise from _Position. The setter writes
	    /// _Position first, so the getter returns a value set with no component until a component
	    /// appears.
	    /// </summary>
	    public Vector2 Position
	    {
	        get
	        {
	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                return sc.Position;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, returning default value for Position" );
	                return _Position;
	            }
	        }
	        set
	        {
	            _Position = value;

	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                sc.Position = value;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, Position could not be set" );
	            }
	        }
	    }

	    /// <summary>
	    /// Width and Height follow the same pattern as Position. Note that Initialize and
	    /// ParseAttribute assign them in whole units parsed with int.TryParse.
	    /// </summary>
	    public int Width
	    {
	        get
	        {
	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                return sc.Width;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, returning default value for Width" );
	                return _Width;
	            }
	        }
	        set
	        {
	            _Width = value;

	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                sc.Width = value;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, Width could not be set" );
	            }
	        }
	    }

	    public int Height
	    {
	        get
	        {
	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                return sc.Height;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, returning default value for Height" );
	                return _Height;
	            }
	        }
	        set
	        {
	            _Height = value;

	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                sc.Height = value;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, Height could not be set" );
	            }
	        }
	    }

	    /// <summary>
	    /// Holds radians. ParseAttribute converts the ROTATION attribute from degrees before
	    /// assigning it, so 180 becomes about 3.1416.
	    /// </summary>
	    public float Rotation
	    {
	        get
	        {
	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                return sc.Rotation;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, returning default value for Rotation" );
	                return _Rotation;
	            }
	        }
	        set
	        {
	            _Rotation = value;

	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                sc.Rotation = value;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, Rotation could not be set" );
	            }
	        }
	    }

	    /// <summary>
	    /// Maps to the component's RelativeOrigin. Script attributes do not set it directly:
	    /// ProcessSortedAttributes assigns it from _StoredOrigin once ORIGINX or ORIGINY has been
	    /// parsed.
	    /// </summary>
	    public Vector2 Origin
	    {
	        get
	        {
	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                return sc.RelativeOrigin;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, returning default value for Origin" );
	                return _RelativeOrigin;
	            }
	        }
	        set
	        {
	            _RelativeOrigin = value;

	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                sc.RelativeOrigin = value;
	            }
	            else
	            {
	                _Log.Debug( "ScreenComponent is null, Origin could not be set" );
	            }
	        }
	    }

        public float Depth
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if ( sc != null )
                {
                    return sc.Depth;
                }
                else
                {
                    _Log.Debug( "ScreenComponent is null, returning default value for Depth" );
                    return _Depth;
                }
            }
            // Values outside 0..1 are clamped before they are forwarded: 1.5 becomes 1 and -0.2
            // becomes 0. The raw value is first written to _Depth and then replaced by the clamped
            // one.
            set
            {
                _Depth = value;

                ScreenComponent sc = GetComponent() as ScreenComponent;
                if ( value < 0 )
                {
                    _Log.Debug( string.Format( "Valid range for Depth is 0.0 - 1.0, changing set value: {0}, to 0", value ) );
                    _Depth = 0;
                }
                else if ( value > 1 )
                {
                    _Log.Debug( string.Format( "Valid range for Depth is 0.0 - 1.0, changing set value: {0}, to 1", value ) );
                    _Depth = 1;
                }
				
				if ( sc != null )
                {
                    sc.Depth = _Depth;
                }
                else
                {
                    _Log.Debug( "ScreenComponent is null, Depth could not be set" );
                }
            }
        }

	    private bool _ExactDuration = false;

	    /// <summary>
	    /// Each read refreshes the field from the component, so the field tracks the component's
	    /// value. Each write raises _RecalcDuration so the change reaches EffectiveDuration on the
	    /// next ProcessSortedAttributes; DurationVariable and Duration below work the same way.
	    /// </summary>
	    public virtual bool ExactDuration
	    {
	        get
	        {
	            ScreenComponent sc = GetComponent() as ScreenComponent;

	            if ( sc != null )
	            {
	                _ExactDuration = sc.ExactDuration;
	            }

	            return _ExactDuration;
	        }
	        set
	        {
	            _ExactDuration = value;

	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                sc.ExactDuration = _ExactDuration;
	            }

                _RecalcDuration = true;
            }
	    }

	    private string _DurationVariable = null;

	    public virtual string DurationVariable
	    {
	        get
	        {
	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                _DurationVariable = sc.DurationVariable;
	            }

	            return _DurationVariable;
	        }
	        set
	        {
	            _DurationVariable = value;
	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                sc.DurationVariable = _DurationVariable;
	            }
                
                _RecalcDuration = true;
            }
	    }

	    private double _Duration = 0;

	    public virtual double Duration
	    {
	        get
	        {
	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                _Duration = sc.Duration;
	            }

	            return _Duration;
	        }
	        set
	        {
	            _Duration = value;

	            ScreenComponent sc = GetComponent() as ScreenComponent;
	            if ( sc != null )
	            {
	                sc.Duration = _Duration;
	            }
                
	            _RecalcDuration = true;
            }
	    }

        /// <summary>
        /// Changes only the alpha byte. The setter first copies the component's current color, so
        /// red (255,0,0,255) given Alpha = 128 becomes (255,0,0,128) and keeps its RGB.
        /// </summary>
        public byte Alpha
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if ( sc != null )
                {
                    _ScreenColor = sc.ScreenComponentColor;
                }
                return _ScreenColor.A;
            }
            set
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if ( sc != null )
                {
                    _ScreenColor = sc.ScreenComponentColor;
                    _ScreenColor.A = value;
                    sc.ScreenComponentColor = _ScreenColor;
                }
                else
                {
                    _ScreenColor.A = value;
                }
            }
        }

        /// <summary>
        /// Setting this replaces all four channels, including any alpha set earlier through Alpha.
        /// </summary>
        public Color ScreenColor
        {
            get
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if ( sc != null )
                {
                    _ScreenColor = sc.ScreenComponentColor;
                }
                return _ScreenColor;
            }
            set
            {
                _ScreenColor = value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if ( sc != null )
                {
                    sc.ScreenComponentColor = _ScreenColor;
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, this works with any IMCPGameComponent, not only a
        /// ScreenComponent. With no component the getter reports false and overwrites _Visible, so
        /// a value set earlier is not returned until a component exists.
        /// </summary>
        public bool Visible
        {
            get
            {
                IMCPGameComponent sc = GetComponent();
                if ( sc != null )
                {
                    _Visible = sc.Visible;
                }
                else
                {
                    _Log.Debug( "ScreenComponent is null, returning default value for Visible (false)" );
                    _Visible = false;
                }
                return _Visible; 
            }
            set
            {
                _Visible = value;

                IMCPGameComponent sc = GetComponent();
                if ( sc != null )
                {
                    sc.Visible = _Visible;
                }
                else
                {
                    _Log.Info( "ScreenComponent is null, Visible could not be set" );
                }
            }
        }
        #endregion

        /// <summary>
        /// Only tags the item as a screen item. The component and the behavior manager are not
        /// created here.
        /// </summary>
        public AlvoNoScreenContentItem( IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr )
            : base( gameScreen, parent, notify, mgr )
        {
            ContentItemCategory = AlvoNoContentItem.ContentItemCategories.SCREEN_ContentItem;
        }

        /// <summary>
        /// The returned status is the result of the last key the loop parsed, except that an Error
        /// stops the loop and is returned. An empty list skips the loop and returns NotProcessed,
        /// because NAME, WIDTH and HEIGHT can only raise it to Success when present.
        /// </summary>
        public override ParseAttributeStatus Initialize( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            ParseAttributeStatus status = ParseAttributeStatus.NotProcessed;
            ResetSortedAttributes();

            IScriptAttribute attribute;
            // NAME, WIDTH and HEIGHT are applied before the loop, so they are in place before any
            // other key runs, whatever the dictionary order. The loop then applies them again
            // through ParseAttribute, which stores NAME upper-cased.
            if ( attributelist.TryGetValue( "NAME", out attribute ) )
            {
                Name = attribute.Value;
                status = ParseAttributeStatus.Success;
            }

            int width;
            if ( attributelist.TryGetValue( "WIDTH", out attribute ) && int.TryParse( attribute.Value, out width ) )
            {
                Width = width;
                status = ParseAttributeStatus.Success;
            }

            int height;
            if ( attributelist.TryGetValue( "HEIGHT", out attribute ) && int.TryParse( attribute.Value, out height ) )
            {
                Height = height;
                status = ParseAttributeStatus.Success;
            }

            // Only the presence of RESETCONTENT matters; its value is not read.
            if ( attributelist.TryGetValue( "RESETCONTENT", out attribute ) )
            {
                ResetContent();
            }

            // ConcurrentDictionary gives no defined enumeration order, so keys here must not
            // depend on one another. Values that combine, such as the two origin halves, are held
            // back and applied by ProcessSortedAttributes after the loop.
            foreach ( KeyValuePair<string, IScriptAttribute> pair in attributelist )
            {
                // The check runs before each parse, so an Error from one key leaves every later
                // key unapplied. For example, WIDTH="abc" returns Error and the loop stops there.
                if ( status == ParseAttributeStatus.Error )
                {
                    break;
                }

                // Keys are upper-cased, so a key written "width" still reaches case "WIDTH".
                status = ParseAttribute( pair.Key.ToUpper(), pair.Value );
            }

            // An item that is still unnamed gets a new GUID string as its name.
            if ( string.IsNullOrEmpty( _Name ) )
            {
                _Name = Guid.NewGuid().ToString();
            }

            ProcessSortedAttributes();
            // Restarted after processing, so Alter's 100 ms window is measured from the end of
            // initialization.
            _InitialzationTime = DateTime.UtcNow;

            return status;
        }

        /// <summary>
        /// Follows the same flow as Initialize, with three differences. The status starts at
        /// Warning, so an empty list returns Warning; NAME is skipped; and a PLAYBEHAVIORS key also
        /// fires the play behavior once processing is done.
        /// </summary>
        public override ParseAttributeStatus Alter( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            ParseAttributeStatus status = ParseAttributeStatus.Warning;
            ResetSortedAttributes();

            IScriptAttribute attribute;
            if ( attributelist.TryGetValue( "RESETCONTENT", out attribute ) )
            {
                // A RESETCONTENT that arrives within 100 ms of initialization is ignored, since
                // Initialize already honours RESETCONTENT. An Alter 40 ms after Initialize skips
                // the reset, while one at 250 ms performs it.
                if ( ( DateTime.UtcNow - _InitialzationTime ).TotalMilliseconds > 100 )
                {
                    ResetContent();
                }
            }

            foreach ( KeyValuePair<string, IScriptAttribute> pair in attributelist )
            {
                if ( status == ParseAttributeStatus.Error )
                {
                    break;
                }

                string key = pair.Key.ToUpper();
                // NAME is skipped on Alter, so an item keeps its identity after it is created.
                // Keys are upper-cased here, as in Initialize.
                if ( key != "NAME" )
                {
                    status = ParseAttribute( key, pair.Value );
                }
            }

            ProcessSortedAttributes();

            // This is an exact, case-sensitive match on "PLAYBEHAVIORS", unlike the loop, which
            // upper-cases keys. It runs after ProcessSortedAttributes, so the behaviors set by
            // ParseAttribute are already in the manager when the trigger fires.
            if ( attributelist.Any( kv => kv.Key.Equals( "PLAYBEHAVIORS" ) ) )
            {
                TriggerPlayBehavior();
            }

            return status;
        }

        /// <summary>
        /// The steps run in this order: base processing, then the label set (which may raise
        /// _RecalcDuration), the stored origin, the one-time variables, and finally the duration.
        /// The label step must come before the duration check so that a new label's duration is
        /// read in the same pass.
        /// </summary>
        protected override void ProcessSortedAttributes()
        {
            base.ProcessSortedAttributes();
            InitializeLabelSet();

            if ( _NewStoredOrigin )
            {
                Origin = _StoredOrigin;
            }

            // Reading Manager in this condition creates the BehaviorManager when it is absent, so
            // the first pass also makes sure the manager exists.
            if ( Variables != null && Manager != null && !_VarsEvaluatedOnce )
            {
                _VarsEvaluatedOnce = true;

                string value;
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if ( sc != null )
                {
                    // The flag starts false, so the hardware back button stays inactive unless
                    // _TRIGGERONBACKBUTTON parses as "true".
                    sc.InteractivityOnHardwareBackButton = false;

                    IMCPSystemEvent systemEvent;
                    if ( Variables.TryGet( "_TRIGGERONBACKBUTTON", out value ) )
                    {
                        bool triggerOnBack = false;
                        if ( bool.TryParse( value, out triggerOnBack ) )
                        {
                            sc.InteractivityOnHardwareBackButton = triggerOnBack;
                        }
                    }

                    // When the variable carries a system event, OnAnyDragBlockerChanged is
                    // registered with the component's ECHelper, so later changes to the variable
                    // re-apply the blocking flags.
                    if ( Variables.TryGet( "_BLOCK_HORIZONTAL_DRAG_INPUTS", out value, out systemEvent ) )
                    {
                        if ( systemEvent != null )
                        {
                            IMCPSystemEventCollection events = new RENRORIXSystemEventCollection();
                            events.Add( systemEvent );
                            sc.ECHelper.Add( "_BLOCK_HORIZONTAL_DRAG_INPUTS", events, new EventCollectionHelper.GetEventCollectionDelegate( OnAnyDragBlockerChanged ) );
                        }

                        bool blockHorizontal = false;
                        if ( bool.TryParse( value, out blockHorizontal ) )
                        {
                            _BlocksHorizontalDragInput = blockHorizontal;
                        }
                    }
                    // Assigned whether or not the variable exists, so the component always
                    // receives the field's current value, which is false unless a variable parsed.
                    sc.BlockHorizontalDragGestures = _BlocksHorizontalDragInput;

                    if ( Variables.TryGet( "_BLOCK_VERTICAL_DRAG_INPUTS", out value, out systemEvent ) )
                    {
                        if ( systemEvent != null )
                        {
                            IMCPSystemEventCollection events = new RENRORIXSystemEventCollection();
                            events.Add( systemEvent );
                            sc.ECHelper.Add( "_BLOCK_VERTICAL_DRAG_INPUTS", events, new EventCollectionHelper.GetEventCollectionDelegate( OnAnyDragBlockerChanged ) );
                        }

                        bool blockVertical = false;
                        if ( bool.TryParse( value, out blockVertical ) )
                        {
                            _BlocksVerticalDragInput = blockVertical;
                        }
                    }
                    sc.BlockVerticalDragGestures = _BlocksVerticalDragInput;
                }
            }

            if ( _RecalcDuration )
            {
                _RecalcDuration = false;
                CheckDurationVars( true );
            }
        }

        /// <summary>
        /// Each axis is reset to false before it is re-read, so a variable that disappears or no
        /// longer parses as a boolean unblocks dragging. Both axes are re-read whichever variable's
        /// event fired.
        /// </summary>
        private void OnAnyDragBlockerChanged( IMCPSystemEventCollection collection )
        {
            string value;
            IMCPGameComponent component = GetComponent();
            if ( component != null && component is ScreenComponent )
            {
                ScreenComponent sc = GetComponent() as ScreenComponent;
                if ( Variables != null )
                {
                    _BlocksHorizontalDragInput = false;
                    bool blockHorizontal;
                    if ( Variables.TryGet( "_BLOCK_HORIZONTAL_DRAG_INPUTS", out value ) && bool.TryParse( value, out blockHorizontal ) )
                    {
                        _BlocksHorizontalDragInput = blockHorizontal;
                    }
                    sc.BlockHorizontalDragGestures = _BlocksHorizontalDragInput;

                    _BlocksVerticalDragInput = false;
                    bool blockVertical;
                    if ( Variables.TryGet( "_BLOCK_VERTICAL_DRAG_INPUTS", out value ) && bool.TryParse( value, out blockVertical ) )
                    {
                        _BlocksVerticalDragInput = blockVertical;
                    }
                    sc.BlockVerticalDragGestures = _BlocksVerticalDragInput;
                }
            }
        }

        /// <summary>
        /// The status starts at Error, so a recognised key whose value does not parse returns
        /// Error, which stops the loops in Initialize and Alter. Keys without a case go to
        /// ParseCustomAttribute, whose status is returned unchanged.
        /// </summary>
        public override ParseAttributeStatus ParseAttribute( string attribname, IScriptAttribute attribvalue )
        {
            ParseAttributeStatus status = ParseAttributeStatus.Error;

            switch ( attribname )
            {
                // PARENT, TYPE, QUALIFICATION and RESETCONTENT are accepted with no action here;
                // Initialize and Alter act on RESETCONTENT themselves. Returning Success keeps the
                // loops going.
                case "PARENT":
                    status = ParseAttributeStatus.Success;
                    break;
                case "TYPE":
                    status = ParseAttributeStatus.Success;
                    break;
                case "NAME":
                    Name = attribvalue.Value.ToUpper();
                    status = ParseAttributeStatus.Success;
                    break;
                case "TOP":
                {
                    // Copies the current position so that TOP changes only Y (and LEFT only X),
                    // leaving the other axis as it was.
                    Vector2 position = Position;
                    int top;
                    if ( int.TryParse( attribvalue.Value, out top ) )
                    {
                        position.Y = top;
                        Position = position;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "LEFT":
                {
                    Vector2 position = Position;
                    int left;
                    if ( int.TryParse( attribvalue.Value, out left ) )
                    {
                        position.X = left;
                        Position = position;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "WIDTH":
                {
                    int width;
                    if ( int.TryParse( attribvalue.Value, out width ) )
                    {
                        Width = width;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "HEIGHT":
                {
                    int height;
                    if ( int.TryParse( attribvalue.Value, out height ) )
                    {
                        Height = height;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "VISIBLE":
                {
                    bool visible;
                    if ( bool.TryParse( attribvalue.Value, out visible ) )
                    {
                        Visible = visible;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "DEPTH":
                {
                    float depth;
                    // Invariant culture makes "0.5" parse even on devices whose locale uses a
                    // decimal comma. The integer cases use int.TryParse with the current culture.
                    if ( float.TryParse( attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out depth ) )
                    {
                        Depth = depth;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "ALPHA":
                {
                    byte alpha;
                    // The byte range is 0..255, so "300" or "-1" fails and the case returns Error.
                    if ( byte.TryParse( attribvalue.Value, out alpha ) )
                    {
                        Alpha = alpha;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "ROTATION":
                {
                    float rotation;
                    if ( float.TryParse( attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out rotation ) )
                    {
                        Rotation = MathHelper.ToRadians( rotation );
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "ORIGINX":
                {
                    float originX;
                    if ( float.TryParse( attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out originX ) )
                    {
                        // The new X is combined with the Y already stored, not with the current
                        // Origin's Y. So ORIGINX=0.5 followed by ORIGINY=0.25 gives (0.5, 0.25),
                        // and Origin itself is not changed until ProcessSortedAttributes.
                        Vector2 origin = Origin;
                        origin.X = originX;
                        origin.Y = _StoredOrigin.Y;
                        _StoredOrigin = origin;
                        _NewStoredOrigin = true;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "ORIGINY":
                {
                    float originY;
                    if ( float.TryParse( attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out originY ) )
                    {
                        Vector2 origin = Origin;
                        origin.Y = originY;
                        origin.X = _StoredOrigin.X;
                        _StoredOrigin = origin;
                        _NewStoredOrigin = true;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "LIGHTINGCOLOR":
                {
                    Color color = Color.White;
                    // Parsing is left to IScriptAttribute.TryParse. ScreenColor is assigned only
                    // on success; otherwise the case returns Error.
                    if ( attribvalue.TryParse( ref color ) )
                    {
                        ScreenColor = color;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "FRIENDLYNAME":
                    _FriendlyName = attribvalue.Value;
                    status = ParseAttributeStatus.Success;
                    break;
                case "FORMATGUID":
                    _FormatGuid = attribvalue.Value;
                    status = ParseAttributeStatus.Success;
                    break;
                case "QUALIFICATION":
                    status = ParseAttributeStatus.Success;
                    break;
                case "LOGCONTENTPLAY":
                {
                    bool logContentPlay = false;
                    if ( bool.TryParse( attribvalue.Value, out logContentPlay ) )
                    {
                        _LogContentPlay = logContentPlay;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "PLAYBEHAVIORS":
                {
                    // After the play behaviors are replaced, the component is told that its play
                    // triggers changed so it picks up the new set.
                    Manager.SetPlayBehaviors( attribvalue.Value );
                    ScreenComponent sc = GetComponent() as ScreenComponent;
                    if ( sc != null )
                    {
                        sc.PlayTriggersUpdated();
                    }
                    status = ParseAttributeStatus.Success;
                    break;
                }
                case "TRIGGEREDBEHAVIORS":
                    Manager.SetTriggeredBehaviors( attribvalue.Value );
                    status = ParseAttributeStatus.Success;
                    break;
                case "CLICKBEHAVIORS":
                    Manager.SetClickBehaviors( attribvalue.Value );
                    status = ParseAttributeStatus.Success;
                    break;
                case "DURATION":
                {
                    int duration;
                    // DURATION text goes through VariableContainer's expanded-duration parser, not
                    // int.TryParse. If that parser fails, Duration is left as it was and the case
                    // returns Error.
                    if ( VariableContainer.TryParseExpandedDuration( attribvalue.Value, out duration ) )
                    {
                        Duration = duration;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "DURATIONVARIABLE":
                    DurationVariable = attribvalue.Value;
                    status = ParseAttributeStatus.Success;
                    break;
                case "EXACTDURATION":
                {
                    bool exactDuration;
                    if ( bool.TryParse( attribvalue.Value, out exactDuration ) )
                    {
                        ExactDuration = exactDuration;
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "IGNOREINTERACTIVITY":
                {
                    bool ignoreInteractivity = false;
                    if ( bool.TryParse( attribvalue.Value, out ignoreInteractivity ) )
                    {
                        // With no component the parsed value is dropped, but Success is still
                        // returned.
                        ScreenComponent sc = GetComponent() as ScreenComponent;
                        if ( sc != null )
                        {
                            sc.IgnoreInteractivity = ignoreInteractivity;
                        }
                        status = ParseAttributeStatus.Success;
                    }
                    break;
                }
                case "RESETCONTENT":
                    status = ParseAttributeStatus.Success;
                    break;
                case "LABEL":
                    // A new label makes InitializeLabelSet rebuild the label set during
                    // ProcessSortedAttributes. _RecalcDuration makes sure the duration is
                    // recomputed even if the set itself is unchanged.
                    Label = attribvalue.Value;
                    _RecalcDuration = true;
                    status = ParseAttributeStatus.Success;
                    break;
                default:
                    status = ParseCustomAttribute( attribname, attribvalue );
                    break;
            }

            return status;
        }

        /// <summary>
        /// Does nothing when there is no component.
        /// </summary>
        protected virtual void ResetContent()
        {
            GetComponent()?.ResetContent();
        }

        /// <summary>
        /// Does nothing unless the component is a ScreenComponent.
        /// </summary>
        protected void TriggerPlayBehavior()
        {
            ScreenComponent sc = GetComponent() as ScreenComponent;
            if ( sc != null )
            {
                sc.TriggerPlayBehavior();
            }
        }

        /// <summary>
        /// EFFECT selects a named effect. Without it, INTRANSITION or OUTTRANSITION is handled
        /// instead. The effect text is upper-cased and trimmed, so " fade in " matches "FADE IN".
        /// ProcessSortedAttributes runs after either path.
        /// </summary>
        public override ParseAttributeStatus Transition( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            ParseAttributeStatus status = ParseAttributeStatus.Warning;
            ResetSortedAttributes();

            IScriptAttribute attribute;
            if ( attributelist.TryGetValue( "EFFECT", out attribute ) )
            {
                status = ProcessTransition( attribute.Value.ToUpper().Trim(), attributelist );
            }
            else
            {
                status = ParseDeploymentTransition( attributelist, status );
            }

            ProcessSortedAttributes();
            return status;
        }

        /// <summary>
        /// Every handler runs inside the try, so an exception in one, such as using TransHelper on
        /// a missing component, is logged with the effect name and reported as Error.
        /// </summary>
        protected ParseAttributeStatus ProcessTransition( string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            try
            {
                switch ( effect )
                {
                    case "FADE IN":
                        return FadeIn( attributelist );
                    case "FADE OUT":
                        return FadeOut( attributelist );
                    case "SLIDE":
                        return SlideWindow( attributelist );
                    case "WIPE ON":
                        return WipeOn( attributelist );
                    case "WIPE OFF":
                        return WipeOff( attributelist );
                    case "FADE TO":
                        return FadeTo( attributelist );
                    case "ROTATE":
                        return Rotate( attributelist );
                    case "ANIMATE":
                        return Animate( attributelist );
                    default:
                        return ProcessCustomTransition( effect, attributelist );
                }
            }
            catch ( Exception ex )
            {
                _Log.ErrorFormat( "Catching unknown exception in ScreenItem - ProcessTransition(): Effect={0}\n", effect, ex );
                return ParseAttributeStatus.Error;
            }
        }

        /// <summary>
        /// The COLOR text is parsed as hex into XNA's packed value, which holds red in the lowest
        /// byte. For example, "FF0000FF" becomes opaque red.
        /// </summary>
        protected ParseAttributeStatus FadeTo( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            IScriptAttribute attribute;
            attributelist.TryGetValue( "COLOR", out attribute );

            uint packedColor;
            if ( !uint.TryParse( attribute.Value, NumberStyles.HexNumber, null, out packedColor ) )
            {
                return ParseAttributeStatus.Warning;
            }

            // The PackedValue assignment overwrites all four channels, so the starting value does
            // not matter.
            Color color = default( Color );
            color.PackedValue = packedColor;

            if ( !attributelist.TryGetValue( "DURATION", out attribute ) )
            {
                return ParseAttributeStatus.Warning;
            }

            uint duration;
            // The duration is parsed as uint, so negative text fails. The method then returns
            // Warning and no fade is started.
            if ( !uint.TryParse( attribute.Value, out duration ) )
            {
                return ParseAttributeStatus.Warning;
            }

            ( (ScreenComponent)GetComponent() ).TransHelper.FadeTo( RENRORIXGameEngine.CurrentGameTime, color, duration );
            return ParseAttributeStatus.Success;
        }

        protected ParseAttributeStatus FadeIn( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            IScriptAttribute attribute;
            bool parsed = attributelist.TryGetValue( "DURATION", out attribute );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            uint duration;
            parsed = uint.TryParse( attribute.Value, out duration );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            // When no ALPHA is given, the fade-in target is 255 (fully opaque). An ALPHA that cannot
            // be parsed still starts the fade, but the status is Warning.
            float alpha = 255f;
            parsed = attributelist.TryGetValue( "ALPHA", out attribute );
            if ( parsed )
            {
                parsed = float.TryParse( attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha );
            }

            ( (ScreenComponent)GetComponent() ).TransHelper.FadeIn( RENRORIXGameEngine.CurrentGameTime, alpha, duration );

            // parsed still holds the result of the ALPHA lookup, so the status is Success only
            // when ALPHA is present and parses. Without ALPHA the fade to 255 still runs, but
            // Warning is returned.
            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        protected ParseAttributeStatus FadeOut( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            IScriptAttribute attribute;
            bool parsed = attributelist.TryGetValue( "DURATION", out attribute );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            uint duration;
            parsed = uint.TryParse( attribute.Value, out duration );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            // The fade-out target defaults to 0, fully transparent. The status follows the same
            // rule as FadeIn: Warning when ALPHA is absent or does not parse, although the fade
            // still runs.
            float alpha = 0f;
            parsed = attributelist.TryGetValue( "ALPHA", out attribute );
            if ( parsed )
            {
                parsed = float.TryParse( attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha );
            }

            ( (ScreenComponent)GetComponent() ).TransHelper.FadeOut( RENRORIXGameEngine.CurrentGameTime, alpha, duration );

            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        protected ParseAttributeStatus SlideWindow( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            IScriptAttribute attribute;
            ScreenComponent sc = (ScreenComponent)GetComponent();
            // Starting from the current position lets TOP or LEFT alone move a single axis. A TOP
            // or LEFT that does not parse is ignored and does not affect the returned status.
            Vector2 position = sc.Position;

            int coordinate;
            bool parsed = attributelist.TryGetValue( "TOP", out attribute );
            if ( parsed )
            {
                parsed = int.TryParse( attribute.Value, out coordinate );
                if ( parsed )
                {
                    position.Y = coordinate;
                }
            }

            parsed = attributelist.TryGetValue( "LEFT", out attribute );
            if ( parsed )
            {
                parsed = int.TryParse( attribute.Value, out coordinate );
                if ( parsed )
                {
                    position.X = coordinate;
                }
            }

            parsed = attributelist.TryGetValue( "DURATION", out attribute );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            uint duration;
            parsed = uint.TryParse( attribute.Value, out duration );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            int width = sc.Width;
            parsed = attributelist.TryGetValue( "WIDTH", out attribute );
            if ( parsed )
            {
                parsed = int.TryParse( attribute.Value, out width );
            }

            int height = sc.Height;
            parsed = attributelist.TryGetValue( "HEIGHT", out attribute );
            if ( parsed )
            {
                parsed = int.TryParse( attribute.Value, out height );
            }

            // This path passes false and LINEAR. Animate calls the same helper with true and the
            // parsed easing.
            sc.TransHelper.SlideWindow( RENRORIXGameEngine.CurrentGameTime, position, width, height, duration, false, AnimationTypes.LINEAR );

            // The status depends only on the HEIGHT lookup. The slide runs either way, but Warning
            // is returned when HEIGHT is absent or does not parse.
            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        protected ParseAttributeStatus WipeOn( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            IScriptAttribute attribute;
            bool parsed = attributelist.TryGetValue( "DURATION", out attribute );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            uint duration;
            parsed = uint.TryParse( attribute.Value, out duration );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            // The default direction is PiOver2. DIRECTION is used exactly as parsed, with no
            // degree conversion like the one ROTATE applies to ANGLE, so it must be in the same
            // unit as this default.
            float direction = MathHelper.PiOver2;
            parsed = attributelist.TryGetValue( "DIRECTION", out attribute );
            if ( parsed )
            {
                parsed = float.TryParse( attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out direction );
            }

            ( (ScreenComponent)GetComponent() ).TransHelper.WipeOn( RENRORIXGameEngine.CurrentGameTime, direction, duration );

            // As with the fades, leaving out DIRECTION still starts the wipe but returns Warning.
            // WipeOff below follows the same rules.
            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        protected ParseAttributeStatus WipeOff( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            IScriptAttribute attribute;
            bool parsed = attributelist.TryGetValue( "DURATION", out attribute );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            uint duration;
            parsed = uint.TryParse( attribute.Value, out duration );
            if ( !parsed )
            {
                return ParseAttributeStatus.Warning;
            }

            float direction = MathHelper.PiOver2;
            parsed = attributelist.TryGetValue( "DIRECTION", out attribute );
            if ( parsed )
            {
                parsed = float.TryParse( attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out direction );
            }

            ( (ScreenComponent)GetComponent() ).TransHelper.WipeOff( RENRORIXGameEngine.CurrentGameTime, direction, duration );

            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        protected ParseAttributeStatus Rotate( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            IScriptAttribute attribute;
            if ( !attributelist.TryGetValue( "DURATION", out attribute ) )
            {
                return ParseAttributeStatus.Warning;
            }

            uint duration;
            if ( !uint.TryParse( attribute.Value, out duration ) )
            {
                return ParseAttributeStatus.Warning;
            }

            if ( !attributelist.TryGetValue( "ANGLE", out attribute ) )
            {
                return ParseAttributeStatus.Warning;
            }

            float angle;
            bool parsed = float.TryParse( attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out angle );
            // ANGLE is given in degrees. If it does not parse, float.TryParse leaves 0, so the
            // item rotates by 0 radians and Warning is returned.
            float radians = MathHelper.ToRadians( angle );

            ( (ScreenComponent)GetComponent() ).TransHelper.Rotate( RENRORIXGameEngine.CurrentGameTime, radians, duration, false, AnimationTypes.LINEAR );

            return parsed ? ParseAttributeStatus.Success : ParseAttributeStatus.Warning;
        }

        /// <summary>
        /// Computes the end values for Animate, starting from the panel's current position, size
        /// and rotation. It returns true only when the component has a Panel and the list is not
        /// empty; otherwise every output stays zero and animType stays LINEAR.
        /// </summary>
        protected bool GetFinalAnimateTargets( ConcurrentDictionary<string, IScriptAttribute> animateAttributeList, out float outLeft, out float outTop, out int outWidth, out int outHeight, out float outRotation, out int outAnimateDuration, out AnimationTypes animType )
        {
            bool hasTargets = false;
            outLeft = 0f;
            outTop = 0f;
            outWidth = 0;
            outHeight = 0;
            outRotation = 0f;
            outAnimateDuration = 0;
            animType = AnimationTypes.LINEAR;

            ScreenComponent sc = (ScreenComponent)GetComponent();
            if ( sc != null && sc.Panel != null )
            {
                ScreenComponent panel = sc.Panel;
                outLeft = panel.Position.X;
                outTop = panel.Position.Y;
                outWidth = panel.Width;
                outHeight = panel.Height;
                outRotation = panel.Rotation;
                outAnimateDuration = 0;

                bool animateBy = false;
                if ( animateAttributeList != null && animateAttributeList.Any() )
                {
                    hasTargets = true;

                    IScriptAttribute attribute;
                    // When ANIMATEMETHOD is ANIMATEBY (compared case-insensitively), the values
                    // below are offsets added to the panel's current values; otherwise they are
                    // absolute targets.
                    if ( animateAttributeList.TryGetValue( "ANIMATEMETHOD", out attribute ) && attribute.Value.Equals( "ANIMATEBY", StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        animateBy = true;
                    }

                    // EASING is upper-cased and matched against AnimationTypes names.
                    // Enum.TryParse writes a default on failure, so a missing, empty or unknown
                    // easing is set back to LINEAR explicitly.
                    if ( !animateAttributeList.TryGetValue( "EASING", out attribute ) || string.IsNullOrEmpty( attribute.Value ) || !Enum.TryParse( attribute.Value.ToUpper(), out animType ) )
                    {
                        animType = AnimationTypes.LINEAR;
                    }

                    float floatValue;
                    int intValue;
                    if ( animateAttributeList.TryGetValue( "WIDTH", out attribute ) && int.TryParse( attribute.Value, out intValue ) )
                    {
                        outWidth = animateBy ? outWidth + intValue : intValue;
                        // Keeps the size at least 1. For example, ANIMATEBY with WIDTH=-500 on a
                        // width of 300 gives 1.
                        if ( outWidth < 1 )
                        {
                            outWidth = 1;
                        }
                    }

                    if ( animateAttributeList.TryGetValue( "HEIGHT", out attribute ) && int.TryParse( attribute.Value, out intValue ) )
                    {
                        outHeight = animateBy ? outHeight + intValue : intValue;
                        if ( outHeight < 1 )
                        {
                            outHeight = 1;
                        }
                    }

                    if ( animateAttributeList.TryGetValue( "LEFT", out attribute ) && float.TryParse( attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue ) )
                    {
                        outLeft = animateBy ? outLeft + floatValue : floatValue;
                        if ( !animateBy )
                        {
                            // An absolute LEFT is shifted by the panel origin, scaled by the
                            // target width over the starting width. With LEFT=100, target width
                            // 200, StartingWidth 100 and Origin.X 50, the scale is 2 and outLeft =
                            // 100 + 50 × 2 = 200. WIDTH is read before LEFT so the scale uses the
                            // target width.
                            float scaleX = (float)outWidth / (float)sc.Panel.StartingWidth;
                            outLeft = outLeft + panel.Origin.X * scaleX;
                        }
                    }

                    if ( animateAttributeList.TryGetValue( "TOP", out attribute ) && float.TryParse( attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue ) )
                    {
                        outTop = animateBy ? outTop + floatValue : floatValue;
                        if ( !animateBy )
                        {
                            // Same as LEFT, using the target height over StartingHeight and
                            // Origin.Y.
                            float scaleY = (float)outHeight / (float)sc.Panel.StartingHeight;
                            outTop = outTop + panel.Origin.Y * scaleY;
                        }
                    }

                    if ( animateAttributeList.TryGetValue( "ANGLE", out attribute ) && float.TryParse( attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue ) )
                    {
                        // Degrees are converted to radians before they are combined. For example,
                        // ANIMATEBY with ANGLE=90 on a rotation of 0.5 gives about 2.0708.
                        floatValue = MathHelper.ToRadians( floatValue );
                        outRotation = animateBy ? outRotation + floatValue : floatValue;
                    }

                    // A negative duration is clamped to 0. A missing duration logs a warning and
                    // also leaves 0, so the panel jumps straight to the targets.
                    if ( animateAttributeList.TryGetValue( "DURATION", out attribute ) && int.TryParse( attribute.Value, out intValue ) )
                    {
                        outAnimateDuration = intValue;
                        if ( outAnimateDuration < 0 )
                        {
                            outAnimateDuration = 0;
                        }
                    }
                    else
                    {
                        _Log?.Warn( "No duration parameter was specified for script call 'AnimateTo/By'. Defaulting to 0 and instant moving to destination upon execution" );
                    }
                }
            }

            return hasTargets;
        }

        /// <summary>
        /// Any non-empty list returns Success, even when nothing moves. A null or empty list
        /// returns NotProcessed.
        /// </summary>
        protected ParseAttributeStatus Animate( ConcurrentDictionary<string, IScriptAttribute> attributelist )
        {
            ParseAttributeStatus status = ParseAttributeStatus.NotProcessed;

            if ( attributelist != null && attributelist.Any() )
            {
                status = ParseAttributeStatus.Success;

                float left, top, rotation;
                int width, height, duration;
                AnimationTypes animType;
                if ( GetFinalAnimateTargets( attributelist, out left, out top, out width, out height, out rotation, out duration, out animType ) )
                {
                    ScreenComponent sc = (ScreenComponent)GetComponent();
                    if ( sc != null && sc.Panel != null && sc.TransHelper != null )
                    {
                        ScreenComponent panel = sc.Panel;
                        // The slide starts only if position or size differs from the target, using
                        // exact float comparison. Rotation is checked separately, so the two
                        // motions can run together.
                        if ( panel.Position.X != left || panel.Position.Y != top || panel.Width != width || panel.Height != height )
                        {
                            // The cast to uint is safe because GetFinalAnimateTargets clamps the
                            // duration to 0 or more.
                            sc.TransHelper.SlideWindow( RENRORIXGameEngine.CurrentGameTime, new Vector2( left, top ), width, height, (uint)duration, true, animType );
                        }

                        if ( rotation != panel.Rotation )
                        {
                            // Rotate takes a change in angle rather than a target. With the panel
                            // at 0.5 rad and a target of 1.5708, it rotates by 1.0708.
                            sc.TransHelper.Rotate( RENRORIXGameEngine.CurrentGameTime, rotation - panel.Rotation, (uint)duration, true, animType );
                        }
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// INTRANSITION takes precedence over OUTTRANSITION when both are present, and Success is
        /// returned whether or not a transition ran.
        /// </summary>
        private ParseAttributeStatus ParseDeploymentTransition( ConcurrentDictionary<string, IScriptAttribute> attributelist, ParseAttributeStatus retval )
        {
            bool invertEnterDirection = false;

            IScriptAttribute attribute;
            if ( attributelist.TryGetValue( "INVERTTRANSITIONENTERDIRECTION", out attribute ) )
            {
                bool invert = false;
                // The value is parsed by IScriptAttribute.TryParse. If that fails, the direction
                // is not inverted.
                if ( attribute.TryParse( ref invert ) )
                {
                    invertEnterDirection = invert;
                }
            }

            if ( attributelist.TryGetValue( "INTRANSITION", out attribute ) )
            {
                TransitionData transition = StringToTransitionConverter.GetInTransition( attribute.Value, _Log );
                // The in-transition passes the negated invert flag, while the out-transition below
                // passes it as given. If the factory returns no calculator, the null-conditional
                // call skips the transition.
                CmpTransitionCalculatorFactory.CreateCalculator( GetParentComponent() as IScreenComponent, transition, !invertEnterDirection )?.Transition( GetComponent() as IScreenComponent, RENRORIXGameEngine.CurrentGameTime );
            }
            else if ( attributelist.TryGetValue( "OUTTRANSITION", out attribute ) )
            {
                TransitionData transition = StringToTransitionConverter.GetInTransition( attribute.Value, _Log );
                CmpTransitionCalculatorFactory.CreateCalculator( GetParentComponent() as IScreenComponent, transition, invertEnterDirection )?.Transition( GetComponent() as IScreenComponent, RENRORIXGameEngine.CurrentGameTime );
            }

            return ParseAttributeStatus.Success;
        }

        /// <summary>
        /// Runs in this order: proof-of-play end entry, behavior manager, component, then base. The
        /// component is fetched first so the same instance is disposed at the end.
        /// </summary>
        public override void Dispose()
        {
            ScreenComponent sc = GetComponent() as ScreenComponent;

            if ( LogContentPlay && _ProofOfPlayLog != null )
            {
                _ProofOfPlayLog.WriteItemEndLog( Name );
            }

            if ( _BehaviorManager != null )
            {
                _BehaviorManager.Dispose();
                // Clearing the field means any later Manager access builds a new manager.
                _BehaviorManager = null;
            }

            if ( sc != null )
            {
                sc.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// The duration is chosen in this order: the label-prefixed "Duration" variable, then
        /// DurationVariable, then the Duration property. With Duration 5000 and a label variable
        /// giving 8000, EffectiveDuration becomes 8000. With addWatcher true, the events behind the
        /// chosen variables are watched under "DurationField".
        /// </summary>
        protected void CheckDurationVars( bool addWatcher )
        {
            try
            {
                double duration = Duration;
                bool found = false;

                string labelDurationName = _BaseLabelSet?.GetNameWithLabelPrefix( "Duration" );
                IMCPSystemEventCollection labelEvents = null;
                IMCPSystemEventCollection variableEvents = null;

                int labelDuration;
                if ( !string.IsNullOrEmpty( labelDurationName ) && Variables.TryParseDurationVariable( labelDurationName, out labelDuration, out labelEvents ) )
                {
                    duration = labelDuration;
                    found = true;
                }

                int variableDuration;
                // Skipped when the label variable already gave a duration, so in that case only
                // label events can be watched.
                if ( !found && !string.IsNullOrEmpty( DurationVariable ) && Variables.TryParseDuration( DurationVariable, out variableDuration, out variableEvents ) )
                {
                    duration = variableDuration;
                    found = true;
                }

                ScreenComponent sc = GetComponent() as ScreenComponent;
                if ( sc != null && addWatcher )
                {
                    // Combines the two event sources: label events are used alone when there are
                    // no variable events, and otherwise appended to them.
                    if ( variableEvents == null )
                    {
                        variableEvents = labelEvents;
                    }
                    else if ( labelEvents != null )
                    {
                        variableEvents.Add( labelEvents );
                    }

                    if ( variableEvents != null && variableEvents.Events.Any() )
                    {
                        sc.ECHelper.Add( "DurationField", variableEvents, new EventCollectionHelper.GetEventCollectionDelegate( OnDurationFieldCallback ) );
                    }
                }

                // The component is fetched again just before writing. Any exception above is
                // caught and ignored, leaving EffectiveDuration as it was.
                sc = GetComponent() as ScreenComponent;
                if ( sc != null )
                {
                    sc.EffectiveDuration = duration;
                }
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Returns defaultVal when the variable is missing or not a boolean. bool.TryParse accepts
        /// only "true" or "false" in any case, so GetVarBool("X", true) with "yes" returns true.
        /// </summary>
        protected bool GetVarBool( string varLookupName, bool defaultVal )
        {
            string value;
            bool result = defaultVal;
            if ( Variables.TryGet( varLookupName, out value ) )
            {
                bool parsed = false;
                if ( bool.TryParse( value, out parsed ) )
                {
                    result = parsed;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns defaultVal when the variable is missing or not an integer. For example,
        /// GetVarInt("X", 10) with "abc" returns 10.
        /// </summary>
        protected int GetVarInt( string varLookupName, int defaultVal )
        {
            string value;
            int result = defaultVal;
            int parsed;
            if ( Variables.TryGet( varLookupName, out value ) && int.TryParse( value, out parsed ) )
            {
                result = parsed;
            }
            return result;
        }

        /// <summary>
        /// Passes false so that re-evaluating the duration after a variable change does not
        /// register another watcher.
        /// </summary>
        private void OnDurationFieldCallback( IMCPSystemEventCollection collection )
        {
            CheckDurationVars( false );
        }

        /// <summary>
        /// Returns null for null or empty input, and also when deserialization throws; the
        /// exception is logged.
        /// </summary>
        public EffectData ParseEffectData( string effectXml )
        {
            EffectData effectData = null;
            try
            {
                if ( !string.IsNullOrEmpty( effectXml ) )
                {
                    effectData = ZalvatroXmlAttributeParsingHelper<EffectData>.DeserializeXmlToClass( "EffectData", effectXml, _Log );
                }
            }
            catch ( Exception ex )
            {
                _Log.Error( "Parsing Item effect attribute failed.", ex );
            }
            return effectData;
        }

        /// <summary>
        /// The JSON variant hands the text to ConverterHelper and has no exception handling of its
        /// own.
        /// </summary>
        public EffectData ParseEffectDataJson( string json )
        {
            return ConverterHelper.GetEffectDataFromJson( json );
        }

        /// <summary>
        /// InitializeLabelSet registers this as the label-value change callback. It takes no action
        /// at this level.
        /// </summary>
        public override void HandleLabelSetChanges( string fullName )
        {
        }

        /// <summary>
        /// Uses Label when it is set and FriendlyName otherwise. The set is rebuilt only when that
        /// name changes, and the old set is disposed first. The event helper is null when the
        /// component is not a RENRORIX.GameComponent.
        /// </summary>
        public override void InitializeLabelSet()
        {
            string labelName = !string.IsNullOrEmpty( Label ) ? Label : FriendlyName;
            if ( !string.IsNullOrEmpty( labelName ) )
            {
                if ( _BaseLabelSet == null || _BaseLabelSet.LabelName != labelName )
                {
                    _BaseLabelSet?.Dispose();
                    _BaseLabelSet = new ContentBaseLabelSet( labelName, new BaseLabelSet.OnLabelValueChangedDelegate( HandleLabelSetChanges ), ( GetComponent() as RENRORIX.GameComponent )?.ECHelper );
                    // Raised so the next duration check reads the new label's prefixed "Duration"
                    // variable.
                    _RecalcDuration = true;
                }
            }
        }

        /// <summary>
        /// Forwards the command to the component when it implements IZoomCommandHandler, and
        /// returns false otherwise.
        /// </summary>
        public bool HandleNewCommand( ZoomCommands command, object data, ZoomAnimationData animationData )
        {
            bool handled = false;
            IMCPGameComponent component = GetComponent();
            if ( component != null && component is IZoomCommandHandler )
            {
                handled = ( component as IZoomCommandHandler ).HandleNewCommand( command, data, animationData );
            }
            return handled;
        }
    }
}
