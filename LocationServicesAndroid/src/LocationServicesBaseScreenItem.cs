using Common.DataManagement;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Serialization;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using static RENRORIX.Contracts.AnimationTypes;

namespace LocationServices
{
    /// <summary>
    /// A Script Refactor helper class that contains all candidate code that was moved from 
    /// ItemBase to BaseContentItem
    /// </summary>
    public abstract class LocationServicesBaseScreenItem : BaseContentItem
    {
        #region Class Member Variables

        /// <summary>
        /// Has the origin been correctly positioned?
        /// </summary>
        protected bool _NewStoredOrigin;

        /// <summary>
        /// Player Behavior Manager
        /// </summary>
        protected IBehaviorManager _BehaviorManager;

        /// <summary>
        /// Default value for the Position
        /// </summary>
        protected Vector2 _Position = Vector2.Zero;

        /// <summary>
        /// Default value for the Width
        /// </summary>
        protected int _Width = 0;

        /// <summary>
        /// Default value for the Height
        /// </summary>
        protected int _Height = 0;

        /// <summary>
        /// Default value for the Rotation
        /// </summary>
        protected float _Rotation = 0;

        /// <summary>
        /// Default value for the Origin
        /// </summary>
        protected Vector2 _StoredOrigin = Vector2.One;

        /// <summary>
        /// Default value for the Origin relative to the size of the Panel.
        /// </summary>
        /// <remarks>Overrides the Origin value.</remarks>
        protected Vector2 _RelativeOrigin = Vector2.Zero;

        /// <summary>
        /// Default value for the Depth
        /// </summary>
        protected float _Depth = 0;

        /// <summary>
        /// Indicator to calculate the exact duration
        /// </summary>
        bool _ExactDuration;

        /// <summary>
        /// Variable from which to obtain the duration value
        /// </summary>
        string _DurationVariable;

        /// <summary>
        /// Duration from Redeployment to next stop
        /// </summary>
        double _Duration;

        /// <summary>
        /// Value to control weather the item should be visible.
        /// </summary>
        bool _Visible;

        /// <summary>
        /// Default value for the colour.
        /// </summary>
        protected Microsoft.Xna.Framework.Color _ScreenColor = Microsoft.Xna.Framework.Color.White;

        #endregion Class Member Variables

        #region Class Properties

        public abstract ParseAttributeStatus ProcessCustomTransition(string effect, ConcurrentDictionary<string, IScriptAttribute> attributelist);

        /// <summary>
        /// Gets the Player Behavior Manager.
        /// </summary>
        public override IBehaviorManager Manager
        {
            get
            {
                // The manager is created lazily on first access. The component is captured at that
                // moment, and UpdatedComponent refreshes it later.
                if (_BehaviorManager == null)
                {
                    _BehaviorManager = new Behaviors.BehaviorManager()
                    {
                        NotifyItem = _Notify,
                        Services = RENRORIXGameEngine.RENRORIXLocalServiceProvider,
                        Component = GetComponent() as LocationServicesBaseComponent,
                        Handler = ScriptHandler,
                        TextResolverLocal = ItemTextResolver
                    };
                }

                return _BehaviorManager;
            }
        }

        /// <summary>
        /// Process any cached values once a new component is established.
        /// </summary>
        protected void UpdatedComponent()
        {
            // If no manager has been created yet there is nothing to update, because the getter
            // will pick up the current component when it is first used.
            if (_BehaviorManager != null)
            {
                _BehaviorManager.ComponentForScreen = GetComponent() as LocationServicesBaseComponent;
            }
        }
        /// <summary>
        /// Parameter relative to the whole screen in gane, how big the game screen should be.
        /// This typically the full screen, or can be set to leave a gap, before setting the depth further on to cover it
        /// </summary>
        public Vector2 Position
        {
            get
            {
                // The component value takes priority. The backing field is only a fallback when
                // there is no ScreenComponent.
                if (GetComponent() is ScreenComponent cmp) return cmp.Position;
                _Log.Error("ScreenComponent is null, returning default value for Position");
                return _Position;
            }
            set
            {
                // The backing field is written even when there is no component, so the value is
                // kept for the fallback getter.
                _Position = value;
                if (GetComponent() is ScreenComponent cmp) cmp.Position = value;
                else _Log.Error("ScreenComponent is null, Position could not be set");
            }
        }

        /// <summary>
        /// Parameter relative to the whole screen in game, how big the screen item width should be.
        /// This typically the full screen, or can be set to leave a gap
        /// </summary>
        public int Width
        {
            get
            {
                if (GetComponent() is ScreenComponent cmp) return cmp.Width;
                _Log.Error("ScreenComponent is null, returning default value for Width");
                return _Width;
            }
            set
            {
                _Width = value;
                if (GetComponent() is ScreenComponent cmp) cmp.Width = value;
                else _Log.Error("ScreenComponent is null, Width could not be set");
            }
        }

        /// <summary>
        /// Parameter relative to the whole screen in game, how big the screen item height should be.
        /// This typically the full screen, or can be set to leave a gap
        /// </summary>
        public int Height
        {
            get
            {
                if (GetComponent() is ScreenComponent cmp) return cmp.Height;
                _Log.Error("ScreenComponent is null, returning default value for Height");
                return _Height;
            }
            set
            {
                _Height = value;
                if (GetComponent() is ScreenComponent cmp) cmp.Height = value;
                else _Log.Error("ScreenComponent is null, Height could not be set");
            }
        }

        /// <summary>
        /// Parameter value for Rotation of Screen, typically 0
        /// </summary>
        public float Rotation
        {
            get
            {
                if (GetComponent() is ScreenComponent cmp) return cmp.Rotation;
                _Log.Error("ScreenComponent is null, returning default value for Rotation");
                return _Rotation;
            }
            set
            {
                _Rotation = value;
                if (GetComponent() is ScreenComponent cmp) cmp.Rotation = value;
                else _Log.Error("ScreenComponent is null, Rotation could not be set");
            }
        }

        /// <summary>
        /// Parameter value for Origin of Screen, typically 0
        /// </summary>
        public Vector2 Origin
        {
            get
            {
                // Origin maps to the component's RelativeOrigin, not an absolute origin.
                if (GetComponent() is ScreenComponent cmp) return cmp.RelativeOrigin;
                _Log.Error("ScreenComponent is null, returning default value for Origin");
                return _RelativeOrigin;
            }
            set
            {
                _RelativeOrigin = value;
                if (GetComponent() is ScreenComponent cmp) cmp.RelativeOrigin = value;
                else _Log.Error("ScreenComponent is null, Origin could not be set");
            }
        }

        /// <summary>
        /// Parameter value for depth of screen in game, this ensures that one Item is drawn over another
        /// </summary>
        /// <remarks>
        /// Depth between 0.0 and 1.0 where 1.0 is drawn first and 0.0 is the back. https://msdn.microsoft.com/en-us/library/microsoft.xna.framework.graphics.spritebatch.draw.aspx
        /// Panels have to have depth 0, so all panels are at the back. The game doesn't recognise two panels overlapping.
        /// Graphics have to have a depth of 1.0, so they are in front of the panels. Text will also try and be drawn at these depths. 
        /// Text however can be drawn in between graphics as long as the panel is at 0    
        /// </remarks>
        public float Depth
        {
            get
            {
                if (GetComponent() is ScreenComponent cmp) return cmp.Depth;
                _Log.Error("ScreenComponent is null, returning default value for Depth");
                return _Depth;
            }
            set
            {
                // Depth is clamped to the range 0 to 1 before it reaches the component. For
                // example, 1.5 is stored as 1 and -0.2 as 0.
                _Depth = value;
                //assert the depth to be validate and set a debug error message in depth level is out of range.

                ScreenComponent cmp = GetComponent() as ScreenComponent;

                if (value < 0f)
                {
                    _Log.Debug(string.Format("Valid range for Depth is 0.0 - 1.0, changing set value: {0}, to 0", value));
                    _Depth = 0f;
                }
                else if (value > 1.0f)
                {
                    _Log.Debug(string.Format("Valid range for Depth is 0.0 - 1.0, changing set value: {0}, to 1", value));
                    _Depth = 1f;
                }

                if (cmp != null) cmp.Depth = _Depth;
                else _Log.Error("ScreenComponent is null, Depth could not be set");
            }
        }

        /// <summary>
        /// Check if the need to calculate the full exact time to next stop deployment.
        /// </summary>
        public virtual bool ExactDuration
        {
            get
            {
                // Reading refreshes the backing field from the component, so the field follows the
                // live value.
                if (GetComponent() is ScreenComponent cmp) _ExactDuration = cmp.ExactDuration;
                return _ExactDuration;
            }
            set
            {
                _ExactDuration = value;
                if (GetComponent() is ScreenComponent cmp) cmp.ExactDuration = _ExactDuration;
            }
        }

        /// <summary>
        /// Dyanmic display duration on screen, variable taken from (i.e Time To Next Stop)
        /// </summary>
        public virtual string DurationVariable
        {
            get
            {
                if (GetComponent() is ScreenComponent cmp) _DurationVariable = cmp.DurationVariable;
                return _DurationVariable;
            }
            set
            {
                _DurationVariable = value;
                if (GetComponent() is ScreenComponent cmp) cmp.DurationVariable = _DurationVariable;
                // Changing the variable recomputes the effective duration and registers a watcher
                // for future updates of the variable.
                CheckDurationVars(true);
            }
        }

        /// <summary>
        /// User expected duration on the screen (wait time before screen moves to the next one)
        /// </summary>
        public virtual double Duration
        {
            get
            {
                if (GetComponent() is ScreenComponent cmp) _Duration = cmp.Duration;
                return _Duration;
            }
            set
            {
                _Duration = value;
                if (GetComponent() is ScreenComponent cmp) cmp.Duration = _Duration;
                // Setting a fixed duration also re-runs the check, so a DurationVariable still
                // takes priority over it.
                CheckDurationVars(true);
            }
        }

        /// <summary>
        /// Parameter value for Opacity level of Screen. Fading effect, where fading the screen into the
        /// next one (like a transition effect. Value between 0 - transparent to 255 solid
        /// </summary>
        public byte Alpha
        {
            get
            {
                if (GetComponent() is ScreenComponent cmp) _ScreenColor = cmp.ScreenComponentColor;
                return _ScreenColor.A;
            }
            set
            {
                // The current colour is read back first so that only the alpha channel changes and
                // RGB is kept.
                if (GetComponent() is ScreenComponent cmp)
                {
                    _ScreenColor = cmp.ScreenComponentColor;
                    _ScreenColor.A = value;
                    cmp.ScreenComponentColor = _ScreenColor;
                }
                else _ScreenColor.A = value;
            }
        }

        /// <summary>
        ///Parameter value for lighting colour of Screen, values ranged from 0 - 255 for each component RGB (red, green and blue)
        ///This lighting colour replicates a light beaming down onto the screen item from the top
        /// </summary>
        public Microsoft.Xna.Framework.Color ScreenColor
        {
            get
            {
                if (GetComponent() is ScreenComponent cmp) _ScreenColor = cmp.ScreenComponentColor;
                return _ScreenColor;
            }
            set
            {
                _ScreenColor = value;
                if (GetComponent() is ScreenComponent cmp) cmp.ScreenComponentColor = value;
            }
        }

        /// <summary>
        /// Parameter value for visible property of Screen with BOOL values, true is item its drawn
        /// </summary>
        /// <remarks>Don't forget to set this for the panel itself, any children will already inherit this property from the panel</remarks>
        public bool Visible
        {
            get
            {
                // This check uses the wider IMCPGameComponent, unlike the other properties, and
                // reports false when there is no component.
                if (GetComponent() is IMCPGameComponent cmp) _Visible = cmp.Visible;
                else { _Log.Error("ScreenComponent is null, returning default value for Visible (false)"); _Visible = false; }
                return _Visible;
            }
            set
            {
                _Visible = value;
                if (GetComponent() is IMCPGameComponent cmp) cmp.Visible = _Visible;
                else _Log.Error("ScreenComponent is null, Visible could not be set");
            }
        }
        #endregion  //Class Properties

        #region Class Constructors 

        /// <summary>
        /// Initializes a new instance of the Item class for the specified screen, parent, notifier and content manager.
        /// </summary>
        public LocationServicesBaseScreenItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr) : base(gameScreen, parent, notify, mgr)
        {
            ContentItemCategory = BaseContentItem.ContentItemCategories.SCREEN_ContentItem;
        }
        #endregion  //Class Constructors 

        #region Class Methods
        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus retval = ParseAttributeStatus.ATTRIBUTE_UNKNOWN;
            // Sorted attributes are reset before parsing, so ProcessSortedAttributes only sees the
            // ones queued during this call.
            ResetSortedAttributes();

            // Parse the atrributes first
            if (attributelist.TryGetValue("NAME", out IScriptAttribute val))
            {
                Name = val.Value;
                retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
            }

            if (attributelist.TryGetValue("WIDTH", out val))
            {
                if (int.TryParse(val.Value, out int width))
                {
                    Width = width;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                }
            }

            if (attributelist.TryGetValue("HEIGHT", out val))
            {
                if (int.TryParse(val.Value, out int height))
                {
                    Height = height;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                }
            }

            // Parsing stops at the first INVALID attribute. The result is the status of the last
            // attribute parsed, not a combination of all of them.
            for (int i = 0; i < attributelist.Count && retval != ParseAttributeStatus.ATTRIBUTE_INVALID; ++i)
            {
                val = attributelist.ElementAt(i).Value;
                // Keys are upper-cased so that script attribute names match case-insensitively.
                retval = ParseAttribute(attributelist.ElementAt(i).Key.ToUpper(), val);
            }

            // An unnamed item gets a random GUID, so every item keeps a usable name.
            if (string.IsNullOrEmpty(_Name)) _Name = Guid.NewGuid().ToString();
            ProcessSortedAttributes();
            return retval;
        }

        /// <summary>
        /// Parse the ScreenPanel's attributes and apply them. (Apart from the NAME attribute)
        /// </summary>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <returns>Return value of the processing status</returns>
        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus retval = ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            ResetSortedAttributes();

            // Keys are upper-cased here, as in Initialize.
            for (int i = 0; i < attributelist.Count && retval != ParseAttributeStatus.ATTRIBUTE_INVALID; ++i)
            {
                IScriptAttribute val = attributelist.ElementAt(i).Value;
                string attribName = attributelist.ElementAt(i).Key.ToUpper();

                // Apply attributes if they are not 'NAME'. As name must only parse, as we have to know which screen object to apply the 
                // remaining attributes to
                if (attribName != "NAME") retval = ParseAttribute(attribName, val);
            }

            ProcessSortedAttributes();

            // A change to PLAYBEHAVIORS takes effect immediately. This runs after sorted
            // processing so that other attributes are applied first.
            if (attributelist.Any(a => a.Key.Equals("PLAYBEHAVIORS")))
            {
                TriggerPlayBehavior();
            }

            return retval;
        }

        /// <summary>
        /// Call back for processing ScreenPanel attributes after they have been parsed.  <see cref="ha3.ItemBase.Begin"/> 
        /// for a more thorough explanation of the processing order
        /// </summary>
        /// <remarks>Base.ProcessSortedAttributes sets the event handlers so that these attributes 
        /// are processed in the order declared in the RENRORIX document.  When the end of the ordered list is reached this 
        /// method is called automatically.  You do not need to call it.  You only need to declare 
        /// it if you want your attributes processed in a specific order.  This can be done by 
        /// calling the internal <see cref="ha3.ItemBase.ProcessAttribute(string,System.Xml.XmlNode)"/>
        /// method which in turn will call <see cref="ha3.ItemBase.ParseAttribute(string,System.Xml.XmlNode)"/>
        /// for your savings.</remarks>
        protected override void ProcessSortedAttributes()
        {
            base.ProcessSortedAttributes();

            //Update Origin
            if (_NewStoredOrigin)
            {
                Origin = _StoredOrigin;
            }

            if (Variables != null)
            {
                string outpVal;
                RENRORIX.GameComponent cmp = GetComponent() as RENRORIX.GameComponent;
                if (cmp != null && cmp is RENRORIX.ScreenComponent)
                {
                    RENRORIX.ScreenComponent cmpScreen = cmp as RENRORIX.ScreenComponent;
                    // The back-button flag is cleared every time and is only set again when the
                    // variable parses as true. A missing or bad _TRIGGERONBACKBUTTON therefore
                    // disables it.
                    cmpScreen.InteractivityOnHardwareBackButton = false;
                    if (Variables.TryGet("_TRIGGERONBACKBUTTON", out outpVal))
                    {
                        bool ret = false;
                        if (bool.TryParse(outpVal, out ret))
                        {
                            cmpScreen.InteractivityOnHardwareBackButton = ret;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Base method used in parsing the attributes for the ScreenPanel class.
        /// </summary>
        /// <param name="attribname">The name of the attribute to process</param>
        /// <param name="attribvalue">The XML element containing the attribute's value</param>
        /// <returns>Return value indicates the result of the parsing process</returns>
        public override ParseAttributeStatus ParseAttribute(string attribname, IScriptAttribute attribvalue)
        {
            ParseAttributeStatus retval = ParseAttributeStatus.ATTRIBUTE_INVALID;

            switch (attribname)
            {
                //common attributes
                case "PARENT":
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "TYPE":
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "NAME":
                    Name = attribvalue.Value.ToUpper();
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "TOP":
                    // The current position is copied so that TOP changes only Y. Vector2 is a
                    // struct, so the copy has to be written back.
                    var tempPositionTop = Position;
                    if (!int.TryParse(attribvalue.Value, out int top))
                    {
                        break;
                    }
                    tempPositionTop.Y = top;
                    Position = tempPositionTop;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "LEFT":
                    var tempPositionLeft = Position;
                    if (!int.TryParse(attribvalue.Value, out int left))
                    {
                        break;
                    }
                    tempPositionLeft.X = left;
                    Position = tempPositionLeft;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "WIDTH":
                    if (!int.TryParse(attribvalue.Value, out int width))
                    {
                        break;
                    }
                    Width = width;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "HEIGHT":
                    if (!int.TryParse(attribvalue.Value, out int height))
                    {
                        break;
                    }
                    Height = height;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "VISIBLE":
                    if (!bool.TryParse(attribvalue.Value, out bool visible))
                    {
                        break;
                    }
                    Visible = visible;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "DEPTH":
                    if (!float.TryParse(attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float depth))
                    {
                        break;
                    }
                    Depth = depth;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "ALPHA":
                    if (!byte.TryParse(attribvalue.Value, out byte alpha))
                    {
                        break;
                    }
                    Alpha = alpha;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "ROTATION":
                    if (!float.TryParse(attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float rotation))
                    {
                        break;
                    }
                    // Script rotation is in degrees and the component rotation is in radians. For
                    // example, 90 becomes about 1.5708.
                    Rotation = Microsoft.Xna.Framework.MathHelper.ToRadians(rotation);
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "ORIGINX":
                    if (!float.TryParse(attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float originx))
                    {
                        break;
                    }
                    var tempOrigin = Origin;
                    tempOrigin.X = originx;
                    // Y comes from the stored origin, not the live one, so ORIGINX followed by
                    // ORIGINY keeps both values before they are applied.
                    tempOrigin.Y = _StoredOrigin.Y;
                    _StoredOrigin = tempOrigin;
                    _NewStoredOrigin = true;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;

                    break;
                case "ORIGINY":
                    if (!float.TryParse(attribvalue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float originy))
                    {
                        break;
                    }
                    var tempOrigin2 = Origin;
                    tempOrigin2.Y = originy;
                    tempOrigin2.X = _StoredOrigin.X;
                    _StoredOrigin = tempOrigin2;
                    _NewStoredOrigin = true;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "LIGHTINGCOLOR":
                    var lightingcolor = Microsoft.Xna.Framework.Color.White;
                    if (!attribvalue.TryParse(ref lightingcolor))
                    {
                        break;
                    }
                    ScreenColor = lightingcolor;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;

                //Logging Parameters

                case "FRIENDLYNAME":
                    _FriendlyName = attribvalue.Value;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "FORMATGUID":
                    _FormatGuid = attribvalue.Value;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "QUALIFICATION":
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "LOGCONTENTPLAY":
                    if (!bool.TryParse(attribvalue.Value, out bool logContentPlay))
                    {
                        break;
                    }
                    _LogContentPlay = logContentPlay;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;

                // Mobile Interaction Behaviors
                case "PLAYBEHAVIORS":
                    Manager.SetPlayBehaviors(attribvalue.Value);
                    // The screen component is told when play triggers change. A
                    // non-ScreenComponent skips this.
                    if (GetComponent() as RENRORIX.ScreenComponent is { } digiCmp) digiCmp.PlayTriggersUpdated();

                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;

                    break;
                case "TRIGGEREDBEHAVIORS":
                    Manager.SetTriggeredBehaviors(attribvalue.Value);
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "CLICKBEHAVIORS":
                    Manager.SetClickBehaviors(attribvalue.Value);
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;

                //Duration
                case "DURATION":
                    // DURATION goes through the variable container's expanded parser rather than
                    // int.Parse, so formats other than a plain integer are accepted.
                    if (!VariableContainer.TryParseExpandedDuration(attribvalue.Value, out int duration))
                    {
                        break;
                    }
                    Duration = duration;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "DURATIONVARIABLE":
                    DurationVariable = attribvalue.Value;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "EXACTDURATION":
                    if (!bool.TryParse(attribvalue.Value, out bool exactDuration))
                    {
                        break;
                    }
                    ExactDuration = exactDuration;
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                case "IGNOREINTERACTIVITY":
                    if (!bool.TryParse(attribvalue.Value, out bool ignoreInteractivity))
                    {
                        break;
                    }
                    if (GetComponent() as ScreenComponent is { } comp)
                    {
                        comp.IgnoreInteractivity = ignoreInteractivity;
                    }
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;

                case "RESETCONTENT":
                    ResetContent();
                    retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                    break;
                default:
                    // Names that are not listed are handled by the subclass. This includes the
                    // case where ParseCustomAttribute returns INVALID, which stops the Initialize
                    // and Alter loops.
                    retval = ParseCustomAttribute(attribname, attribvalue);
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Resets the state of the contents on the screen so that it returns to it's initial state when it is re-played.
        /// </summary>
        protected virtual void ResetContent()
        {
            GetComponent()?.ResetContent();
        }

        /// <summary>
        /// Immediately triggers the play behavior for any contents that have a play behavior.  This is the "BG Color" Behavior 
        /// name for the standard Play Behavior.
        /// </summary>
        protected void TriggerPlayBehavior()
        {
            ScreenComponent cmp = GetComponent() as ScreenComponent;
            cmp?.TriggerPlayBehavior();
        }

        /// <summary>
        /// A transition is an effect for moving between ScreenPanels.  The Transition method parses the XML 
        /// attributes to acquire the effect's parameters and then instructs the underlying ScreenPanel 
        /// component to perform the effect.  The effect will be displayed when this ScreenPanel's 
        /// component is added to the game.
        /// </summary>
        /// <param name="attributelist">Dictionary listing of all the attributes</param>
        /// <returns>Return value indicates the result of the parse</returns>
        public override ParseAttributeStatus Transition(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            ParseAttributeStatus retval = ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            ResetSortedAttributes();

            // EFFECT takes priority. Without it, the call is treated as an in or out deployment
            // transition.
            if (attributelist.TryGetValue("EFFECT", out IScriptAttribute val))
            {
                // The effect name is trimmed and upper-cased, so script values match the switch
                // regardless of case or surrounding spaces.
                retval = ProcessTransition(val.Value.ToUpper().Trim(), attributelist);
            }
            else
            {
                retval = ParseDeploymentTransition(attributelist, retval);
            }

            ProcessSortedAttributes();

            return retval;
        }

        /// <summary>
        /// Executes the desired transition effect on the ScreenPanel's component.
        /// </summary>
        /// <param name="effect">Identifies which transition effect to invoke</param>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <returns>Return value indicates the result of the parsing process</returns>
        protected ParseAttributeStatus ProcessTransition(string effect,
            ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            try
            {
                // Any name not listed here goes to the subclass through ProcessCustomTransition.
                return effect switch
                {
                    "FADE IN" => FadeIn(attributelist),
                    "FADE OUT" => FadeOut(attributelist),
                    "SLIDE" => SlideWindow(attributelist),
                    "WIPE ON" => WipeOn(attributelist),
                    "WIPE OFF" => WipeOff(attributelist),
                    "FADE TO" => FadeTo(attributelist),
                    "ROTATE" => Rotate(attributelist),
                    "ANIMATE" => Animate(attributelist),
                    _ => ProcessCustomTransition(effect, attributelist),
                };
            }
            catch (Exception e)
            {
                // Exceptions thrown by any effect, such as a failed cast when the component is not
                // a ScreenComponent, are reported as INVALID instead of propagating.
                _Log.Error("Catching unknown exception in ScreenItem - ProcessTransition(): Effect={0}\n", e);
                return ParseAttributeStatus.ATTRIBUTE_INVALID;
            }
        }

        /// <summary>
        /// Process the FadeTo method using the specifid attribute list.
        /// </summary>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <returns>Return value indicates the result of the parsing process</returns>
        protected ParseAttributeStatus FadeTo(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Processing XML to be replaced with Attribute list
            _ = attributelist.TryGetValue("COLOR", out IScriptAttribute val);
            // COLOR is read as a hexadecimal packed value and assigned directly to
            // Color.PackedValue. No channel reordering is done here.
            if (!uint.TryParse(val.Value, System.Globalization.NumberStyles.HexNumber, null, out uint hexResult))
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;

            // The packed value is taken exactly as parsed, so byte order follows MonoGame's
            // PackedValue layout.
            Color color = new Color { PackedValue = hexResult };

            // Get duration
            if (!attributelist.TryGetValue("DURATION", out val))
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            if (!uint.TryParse(val.Value, out uint duration))
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;

            ((ScreenComponent)GetComponent()).TransHelper.FadeTo(RENRORIXGameEngine.CurrentGameTime, color, duration);
            return ParseAttributeStatus.ATTRIBUTE_PARSED;
        }

        /// <summary>
        /// Process the FadeIn method using the specifid attribute list.
        /// </summary>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <returns>Return value indicates the result of the parsing process</returns>
        protected ParseAttributeStatus FadeIn(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Processing XML to be replaced with Attribute list

            // Get duration
            bool tryState = attributelist.TryGetValue("DURATION", out IScriptAttribute val);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }
            tryState = uint.TryParse(val.Value, out uint duration);


            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            // Get Alpha (0-255; fully opaque when none is given)
            float alpha = 255f;

            tryState = attributelist.TryGetValue("ALPHA", out val);
            if (tryState)
            {
                // If ALPHA is present but unparsable, TryParse leaves alpha at 0. The fade still
                // runs, but the result is reported as NOT_CHANGED.
                tryState = float.TryParse(val.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha);
            }
            ((ScreenComponent)GetComponent()).TransHelper.FadeIn(RENRORIXGameEngine.CurrentGameTime, alpha, duration);
            return tryState ? ParseAttributeStatus.ATTRIBUTE_PARSED : ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
        }

        /// <summary>
        /// Process the FadeOut method using the specifid attribute list.
        /// </summary>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <returns>Return value indicates the result of the parsing process</returns>
        protected ParseAttributeStatus FadeOut(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Processing XML to be replaced with Attribute list

            // Get duration
            bool tryState = attributelist.TryGetValue("DURATION", out IScriptAttribute val);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }
            tryState = uint.TryParse(val.Value, out uint duration);

            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            // Get Alpha
            float alpha = 0f;

            tryState = attributelist.TryGetValue("ALPHA", out val);
            if (tryState)
            {
                // A bad ALPHA value yields 0, which is the same as the default. The result is
                // still reported as NOT_CHANGED.
                tryState = float.TryParse(val.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha);
            }
            ((ScreenComponent)GetComponent()).TransHelper.FadeOut(RENRORIXGameEngine.CurrentGameTime, alpha, duration);
            return tryState ? ParseAttributeStatus.ATTRIBUTE_PARSED : ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
        }

        /// <summary>
        /// Process the SlideWindow method using the specifid attribute list.
        /// </summary>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <returns>Return value indicates the result of the parsing process</returns>
        protected ParseAttributeStatus SlideWindow(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Processing XML to be replaced with Attribute list
            ScreenComponent cmp = (ScreenComponent)GetComponent();
            // The slide target starts from the current position, so an omitted TOP or LEFT keeps
            // that axis unchanged.
            Vector2 originalPosition = cmp.Position;

            bool tryState = attributelist.TryGetValue("TOP", out IScriptAttribute val);
            if (tryState)
            {
                tryState = int.TryParse(val.Value, out int top);
                if (tryState)
                {
                    originalPosition.Y = top;
                }
            }
            tryState = attributelist.TryGetValue("LEFT", out val);
            if (tryState)
            {
                tryState = int.TryParse(val.Value, out int left);
                if (tryState)
                {
                    originalPosition.X = left;
                }
            }

            // Get duration
            tryState = attributelist.TryGetValue("DURATION", out val);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }
            tryState = uint.TryParse(val.Value, out uint duration);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            // Get new width
            int originalWidth = cmp.Width;
            tryState = attributelist.TryGetValue("WIDTH", out val);
            if (tryState)
            {
                // A failed parse sets the width to 0, because int.TryParse zeroes its out value.
                // It does not keep the current width.
                tryState = int.TryParse(val.Value, out originalWidth);
            }

            // Get new height
            int originalHeight = cmp.Height;
            tryState = attributelist.TryGetValue("HEIGHT", out val);
            if (tryState)
            {
                tryState = int.TryParse(val.Value, out originalHeight);
            }

            // A false flag and fixed quadratic easing make this differ from the Animate path,
            // which passes true and the scripted easing.
            cmp.TransHelper.SlideWindow(RENRORIXGameEngine.CurrentGameTime, originalPosition, originalWidth, originalHeight,
                duration, false, AnimationTypes.QUADRATIC_EASE_IN_OUT);

            // The status reflects only the HEIGHT step: PARSED if HEIGHT was absent or parsed, and
            // NOT_CHANGED if it failed. Earlier outcomes are overwritten.
            return tryState ? ParseAttributeStatus.ATTRIBUTE_PARSED : ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
        }

        /// <summary>
        /// Process the WipeOn method using the specifid attribute list.
        /// </summary>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <returns>Return value indicates the result of the parsing process</returns>
        protected ParseAttributeStatus WipeOn(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Processing XML to be replaced with Attribute list

            // Get duration
            bool tryState = attributelist.TryGetValue("DURATION", out IScriptAttribute val);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }


            tryState = uint.TryParse(val.Value, out uint duration);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            // Get direction
            float direction = Microsoft.Xna.Framework.MathHelper.PiOver2;

            tryState = attributelist.TryGetValue("DIRECTION", out val);
            if (tryState)
            {
                tryState = float.TryParse(val.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out direction);
            }
            ((ScreenComponent)GetComponent()).TransHelper.WipeOn(RENRORIXGameEngine.CurrentGameTime, direction, duration);
            return tryState ? ParseAttributeStatus.ATTRIBUTE_PARSED : ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
        }

        /// <summary>
        /// Process the WipeOff method using the specifid attribute list.
        /// </summary>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <returns>Return value indicates the result of the parsing process</returns>
        protected ParseAttributeStatus WipeOff(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Processing XML to be replaced with Attribute list

            // Get duration
            bool tryState = attributelist.TryGetValue("DURATION", out IScriptAttribute val);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            tryState = uint.TryParse(val.Value, out uint duration);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            // Get direction
            float direction = Microsoft.Xna.Framework.MathHelper.PiOver2;

            tryState = attributelist.TryGetValue("DIRECTION", out val);
            if (tryState)
            {
                tryState = float.TryParse(val.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out direction);
            }
            ((ScreenComponent)GetComponent()).TransHelper.WipeOff(RENRORIXGameEngine.CurrentGameTime, direction, duration);
            return tryState ? ParseAttributeStatus.ATTRIBUTE_PARSED : ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
        }

        /// <summary>
        /// Process the Rotate method using the specifid attribute list.
        /// </summary>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <returns>Return value indicates the result of the parsing process</returns>
        protected ParseAttributeStatus Rotate(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Processing XML to be replaced with Attribute list

            // Get duration
            bool tryState = attributelist.TryGetValue("DURATION", out IScriptAttribute val);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            tryState = uint.TryParse(val.Value, out uint duration);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            // Get angle
            tryState = attributelist.TryGetValue("ANGLE", out val);
            if (!tryState)
            {
                return ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
            }

            tryState = float.TryParse(val.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float angle);
            // The angle is converted from degrees. A failed parse leaves angle at 0, so the
            // rotation still starts with a zero step.
            float angleRad = Microsoft.Xna.Framework.MathHelper.ToRadians(angle);

            ((ScreenComponent)GetComponent()).TransHelper.Rotate(RENRORIXGameEngine.CurrentGameTime, angleRad, duration, false, AnimationTypes.QUADRATIC_EASE_IN_OUT);
            return tryState ? ParseAttributeStatus.ATTRIBUTE_PARSED : ParseAttributeStatus.ATTRIBUTE_NOT_CHANGED;
        }

        /// <summary>
        /// Check out that the animate scrip call is well formed and preLoad the attribute list. 
        /// Return the determination of whether the call is calculated (else, is instantaneous
        /// </summary>
        /// <param name="animateAttributeList">A ConcurrentDictionary containing the key-value attribute pairs from the 
        /// script call to animate the Panel</param>
        /// <param name="outLeft">Out variable to load the final left position of the Panel</param>
        /// <param name="outTop">Out variable to load the final top position of the Panel</param>
        /// <param name="outWidth">Out variable to load the final width of the Panel</param>
        /// <param name="outHeight">Out variable to load the final height of the Panel</param>
        /// <param name="outRotation">Out variable to load the final rotation (in radians) of the Panel</param>
        /// <param name="outAnimateDuration">Out variable to load the final duration of the animation</param>
        /// <param name="animType">Out variable to load the final animation method to be used (i.e. easing type)</param>
        /// <returns>Return a boolean indicating weather this call should be performed with interpolated animation (true) 
        /// or should the Transition calculation be avoid and take effect instantaneously (false)</returns>
        protected bool GetFinalAnimateTargets(ConcurrentDictionary<string, IScriptAttribute> animateAttributeList,
            out float outLeft, out float outTop, out int outWidth, out int outHeight,
            out float outRotation, out int outAnimateDuration, out AnimationTypes animType)
        {
            bool retval = false;

            // Every out value is first set to zero so that callers get defined values when there
            // is no component or panel. In that case the method returns false.
            outLeft = outTop = outRotation = 0;
            outWidth = outHeight = outAnimateDuration = 0;
            animType = AnimationTypes.QUADRATIC_EASE_IN_OUT;

            var panel = (ScreenComponent)GetComponent();
            if (panel != null && panel.Panel != null)
            {
                outLeft = panel.Panel.Position.X;
                outTop = panel.Panel.Position.Y;
                outWidth = panel.Panel.Width;
                outHeight = panel.Panel.Height;
                outRotation = panel.Panel.Rotation;
                outAnimateDuration = 0;

                bool animateByCall = false;
                if (animateAttributeList is not null && animateAttributeList.Any())
                {
                    // Any non-empty attribute list counts as an animated call, even if nothing in
                    // it parses. Targets that are absent keep the panel's current values.
                    retval = true;
                    if (animateAttributeList.TryGetValue("ANIMATEMETHOD", out IScriptAttribute scriptVal))
                    {
                        if (scriptVal.Value.Equals("ANIMATEBY", StringComparison.InvariantCultureIgnoreCase))
                        {
                            animateByCall = true;
                        }
                    }

                    if (animateAttributeList.TryGetValue("EASING", out scriptVal) && !string.IsNullOrEmpty(scriptVal.Value))
                    {
                        // The EASING value is upper-cased to match the enum names. An unrecognised
                        // value falls back to quadratic ease in-out.
                        if (!Enum.TryParse(scriptVal.Value.ToUpper(), out animType))
                        {
                            animType = AnimationTypes.QUADRATIC_EASE_IN_OUT;
                        }
                    }
                    else
                    {
                        animType = AnimationTypes.QUADRATIC_EASE_IN_OUT;
                    }

                    // Get new width
                    if (animateAttributeList.TryGetValue("WIDTH", out scriptVal) &&
                        int.TryParse(scriptVal.Value, out int newWidth))
                    {
                        // For ANIMATEBY the value is added to the current width, and for any other
                        // method it replaces it. Either way the result is held at 1 or more, so a
                        // shrink of -500 on a 300 wide panel ends at 1.
                        outWidth = animateByCall ? outWidth + newWidth : newWidth;
                        if (outWidth < 1) outWidth = 1;
                    }

                    // Get new height
                    if (animateAttributeList.TryGetValue("HEIGHT", out scriptVal) &&
                        int.TryParse(scriptVal.Value, out int newHeight))
                    {
                        // This applies the same relative-or-absolute rule as width. The height is
                        // held at 1 or more.
                        outHeight = animateByCall ? outHeight + newHeight : newHeight;
                        if (outHeight < 1) outHeight = 1;
                    }

                    if (animateAttributeList.TryGetValue("LEFT", out scriptVal) &&
                        float.TryParse(scriptVal.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float argLeft))
                    {
                        // For ANIMATEBY the position is offset from the current one and no origin
                        // shift is applied, because the current position already includes it.
                        outLeft = animateByCall ? outLeft + argLeft : argLeft;

                        // Fix the left argument to be absolute, basic on the desired 'origin' position defined 
                        if (!animateByCall)
                        {
                            // For AnimateTo the target left is shifted by the panel origin scaled
                            // to the new width, so a scripted left is where the origin lands
                            // rather than the top-left corner. Example: origin X 100, starting
                            // width 400, target width 200 gives a ratio of 0.5, so left 50 becomes
                            // 100.
                            float fWidthReduceRatio = (float)outWidth / (float)panel.Panel.StartingWidth;
                            outLeft += panel.Panel.Origin.X * fWidthReduceRatio;
                        }
                    }

                    if (animateAttributeList.TryGetValue("TOP", out scriptVal)
                        && float.TryParse(scriptVal.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float argTop))
                    {
                        outTop = animateByCall ? outTop + argTop : argTop;

                        // Fix the top argument to be absolut, basic on the desired 'origin' position defined 
                        if (!animateByCall)
                        {
                            // This is the vertical counterpart of the left shift. The origin Y is
                            // scaled by the target height over the starting height, and the scaled
                            // value is added to the scripted top.
                            float fHeightReduceRatio = (float)outHeight / (float)panel.Panel.StartingHeight;
                            outTop += panel.Panel.Origin.Y * fHeightReduceRatio;
                        }
                    }

                    // Get angle
                    if (animateAttributeList.TryGetValue("ANGLE", out scriptVal) &&
                        float.TryParse(scriptVal.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float angle))
                    {
                        float angleRad = Microsoft.Xna.Framework.MathHelper.ToRadians(angle);
                        // The angle is scripted in degrees and stored in radians. ANIMATEBY adds
                        // it to the current rotation, and otherwise it becomes the absolute
                        // target.
                        outRotation = animateByCall ? outRotation + angleRad : angleRad;
                    }

                    // Get duration
                    if (animateAttributeList.TryGetValue("DURATION", out scriptVal) && int.TryParse(scriptVal.Value, out int duration))
                    {
                        outAnimateDuration = duration;
                        // A negative duration is raised to 0, which makes the move instant. This
                        // matters because Animate casts the value to uint.
                        if (outAnimateDuration < 0) outAnimateDuration = 0;
                    }
                    else
                    {
                        _Log?.Warn("No duration parameter was specified for script call 'AnimateTo/By'. Defaulting to 0 and instant moving to destination upon execution");
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Prepare the parameters and process the Animate command in either AnimateBy or AnimateTo, depending of the Key-Value pair
        /// in the ScriptAttribute.
        /// This method uses the following attributes and information elements from the script call and the ScreenComponent in order 
        /// to prepare the transformation target parameters:
        /// 
        ///   1- Uses the script call presence of 'AnimateMethod' with value as AnimateBy/To (where Animate By is used for relative 
        ///      coordinates and AnimateTo by definitive target coordinates).
        ///   2- Determine the teare apart of the drawing Panel of the screen (i.e. get the current drawing Panel's top-left corner,
        ///      width, height and rotation).  This step is needed for the prepare the Animation object with starting coordinates.
        ///   3- Uses the script call presence of 'Easing' parameter in order to indicate which interpolation transformation calculation
        ///      should be used (contained in the AnimationTypes enumeration).
        ///   4- Uses the script call presence of 'Width' parameter in order to extract the final target of the screen's Panel width.  
        ///      In case of not present, then final target width is the same as starting width.
        ///   5- Uses the script call presence of 'Height' parameter in order to extract the final target of the screen's Panel height.  
        ///      In case of not present, then final target height is the same as starting height.
        ///   6- Uses the script call presence of 'Left' parameter in order to extract the final target of the screen's Panel left coordinate.  
        ///      In case of not present, then final target left is the same as starting left.
        ///   7- Uses the script call presence of 'Top' parameter in order to extract the final target of the screen's Panel top coordinate.  
        ///      In case of not present, then final target top is the same as starting top.
        ///   8- Uses the script call presence of 'Angle' parameter in order to extract the final target of the screen's Panel angle.  
        ///      In case of not present, then final target angle is the same as starting angle.
        ///   9- Uses the script call presence of 'Duration' parameter in order to extract the animation interpolation parameter that was requested (defaults to 0).
        ///   10- Make the invocation to the ScreenComponent.Slide method with the targets, in case that there is an object (ScreenComponent Panel), and
        ///       a duration parameter is provided in the script call.
        /// </summary>
        /// <param name="attributelist">A ConcurrentDictionary containing the attributes to apply in regards to animation calculation.</param>
        /// <returns>Returns an instance of the ParseAttributeStatus enumeration, indicating the results of the script processing. 
        /// In general terms, and for this scripting handling method, ParseAttributeStatus.ATTRIBUTE_PARSED is expected to be the 
        /// enum value to be returned.</returns>
        protected ParseAttributeStatus Animate(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // Retrieve the following predefined enhanced target parameters in the provided attribute list: 1.AnimateMethod, 2.Easing, 3.Left, 4.Top, 5.Width, 6.Height, 7.Angle, 8.Duration
            ParseAttributeStatus retval = ParseAttributeStatus.ATTRIBUTE_UNKNOWN;

            //  In case the attribute list is valid, then apply the animate script arguments.
            if (attributelist is not null && attributelist.Any())
            {
                retval = ParseAttributeStatus.ATTRIBUTE_PARSED;
                // The return value is PARSED whenever the list is non-empty, whether or not any
                // animation was started.
                if (GetFinalAnimateTargets(attributelist,
                    out float outLeft, out float outTop, out int outWidth, out int outHeight,
                    out float outRotation, out int outAnimateDuration, out AnimationTypes animType))
                {
                    var panel = (ScreenComponent)GetComponent();
                    if (panel != null && panel.Panel != null && panel.TransHelper != null)
                    {
                        // A slide only starts when the position or size actually differs from the
                        // panel. This avoids starting a no-op transition.
                        if (panel.Panel.Position.X != outLeft || panel.Panel.Position.Y != outTop || 
                            panel.Panel.Width != outWidth || panel.Panel.Height != outHeight)
                        {
                            panel.TransHelper.SlideWindow(RENRORIXGameEngine.CurrentGameTime,
                                new Vector2(outLeft, outTop), outWidth, outHeight, (uint) outAnimateDuration, 
                                true, animType);
                        }

                        // The rotate helper is given the difference from the current rotation, not
                        // the absolute target angle.
                        if (outRotation != panel.Panel.Rotation) 
                            panel.TransHelper.Rotate(RENRORIXGameEngine.CurrentGameTime, outRotation - panel.Panel.Rotation, 
                                (uint) outAnimateDuration, true, animType);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Performs the parsing calculation and handling of Transition Effects that determine
        /// how the screen's entrance and exit transitions should proceed
        /// </summary>
        /// <param name="attributelist">Dictionary list of all the attributes</param>
        /// <param name="retval"></param>
        /// <returns>The parsed status.</returns>
        private ParseAttributeStatus ParseDeploymentTransition(ConcurrentDictionary<string, IScriptAttribute> attributelist,
            ParseAttributeStatus retval)
        {
            bool invertTransitionDirection = false;


            //Check for invert transition direction
            if (attributelist.TryGetValue("INVERTTRANSITIONENTERDIRECTION", out IScriptAttribute val))
            {
                bool b = false;
                if (val.TryParse(ref b))
                {
                    invertTransitionDirection = b;
                }
            }

            // When both keys are present, only INTRANSITION is applied, because of the else-if.
            if (attributelist.TryGetValue("INTRANSITION", out val))
            {
                // By default INTRANSITION animates inward and OUTTRANSITION outward.
                // INVERTTRANSITIONENTERDIRECTION swaps both.
                bool isIn = !invertTransitionDirection;
                ContentManager.DataModel.TransitionData tdIn = CommonItem.StringToTransitionConverter.GetInTransition(val.Value, _Log);
                CommonItem.Calculators.CmpTransitionCalculatorFactory.CreateCalculator(GetParentComponent() as IScreenComponent, tdIn, isIn)?.Transition(GetComponent() as IScreenComponent, RENRORIXGameEngine.CurrentGameTime);
            }
            else if (attributelist.TryGetValue("OUTTRANSITION", out val))
            {
                bool isIn = invertTransitionDirection;
                ContentManager.DataModel.TransitionData tdOut = CommonItem.StringToTransitionConverter.GetInTransition(val.Value, _Log);
                CommonItem.Calculators.CmpTransitionCalculatorFactory.CreateCalculator(GetParentComponent() as IScreenComponent, tdOut, isIn)?.Transition(GetComponent() as IScreenComponent, RENRORIXGameEngine.CurrentGameTime);
            }

            // This reports PARSED whatever happened, including when neither transition key exists
            // or the calculator factory returns null.
            return ParseAttributeStatus.ATTRIBUTE_PARSED;
        }

        /// <summary>
        /// ScreenPanels contain and support several custom resource items that are managed outside 
        /// the scope of the framework.
        /// </summary>
        /// <remarks>
        /// Any call to Dispose() must be sure to dispose of the component that was added to the game
        /// <seealso cref="ha3.TS_ScreenPanel.GetComponent"/>
        /// </remarks>
        public override void Dispose()
        {
            ScreenComponent cmp = GetComponent() as ScreenComponent;
            // The end-of-play log is written before teardown, while Name is still available.
            if (LogContentPlay && _ProofOfPlayLog != null)
            {
                //Update the move on log with the item that has just been moved on from.
                _ProofOfPlayLog.WriteItemEndLog(Name);
            }

            if (_BehaviorManager != null)
            {
                // The field is set to null after disposal, so the Manager getter would create a
                // new manager if it were used again.
                _BehaviorManager.Dispose();
                _BehaviorManager = null;
            }
            if (cmp != null)
            {
                // The component added to the game is disposed here, before the base item.
                cmp.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Helper method to calculate Duration with the given formula.
        /// </summary>
        protected void CheckDurationVars(bool addWatcher)
        {
            try
            {
                // The fixed Duration is the fallback when the variable is missing or does not
                // resolve.
                double retval = Duration;

                if (!string.IsNullOrEmpty(DurationVariable))
                {
                    //Structured in a way so that all the duration evaluate at the end. 
                    if (Variables.TryParseDuration(DurationVariable, out int durationValue, out RENRORIX.Contracts.IMCPSystemEventCollection eventCollection))
                    {
                        retval = durationValue;
                    }

                    if (GetComponent() as ScreenComponent is { } cmp)
                    {
                        // Register the delegate for duration field updates.
                        if (addWatcher && eventCollection != null) cmp.ECHelper.Add("DurationField", eventCollection, OnDurationFieldCallback);
                    }
                }


                if (GetComponent() as ScreenComponent is { } comp)
                {
                    // The component uses EffectiveDuration as the real display time, whichever
                    // source it came from.
                    comp.EffectiveDuration = retval;
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// On Duration Field Callback
        /// </summary>
        /// <param name="collection">Event collection to operate on.</param>
        private void OnDurationFieldCallback(RENRORIX.Contracts.IMCPSystemEventCollection collection)
        {
            CheckDurationVars(false);
        }
        #endregion Class Methods

        public ContentManager.DataModel.EffectData ParseEffectData(string effectXml)
        {
            ContentManager.DataModel.EffectData effectData = null;

            try
            {
                // An empty or null input returns null without logging. A failed parse also returns
                // null, after logging.
                if (!string.IsNullOrEmpty(effectXml))
                    effectData = CommonShared.ZalvatroXmlAttributeParsingHelper<ContentManager.DataModel.EffectData>
                        .DeserializeXmlToClass("EffectData", effectXml, _Log);
            }
            catch (Exception e)
            {
                _Log.Error("Parsing Item effect attribute failed.", e);
            }

            return effectData;
        }

        public ContentManager.DataModel.EffectData ParseEffectDataJson(string json)
        {
            return ConverterHelper.GetEffectDataFromJson(json);
        }
    }

}
