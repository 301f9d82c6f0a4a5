/*
 * Applies font and text-format settings to a component that implements IFontComponent. The
 * settings come from one of three sources: a format named through a label, a format held in a
 * variable, or plain default attribute strings. ConfigureFont records the variable and label names
 * and looks up both formats through the variable container. ProcessTextFormatOrFontChanges then
 * applies the label format first, then the variable format, or falls back to the defaults, and
 * finally overlays any label-specific text color. Change callbacks from the label set and from the
 * screen component's event helper repeat the lookup and apply steps without adding watchers again.
 * _FontComponent is shared scratch state: methods set it from the component, use it, and reset it
 * to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Component.Labeling;
using Common.DataManagement;
using Common.Engine;
using ContentManager.DataModel;
using ZalvaTro.Serialization;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using CommonShared;

namespace RENRORIX.ContentItem
{
    /// <summary>
    /// Dispose releases the label set and the event-helper registrations made for this component.
    /// </summary>
    internal class ItemHelper : IDisposable
    {
        #region Constructor

        /// <summary>
        /// Stores the component whose font is configured, the variable container used for format
        /// and color lookups, and the data helper that fetches font files. None of them is checked
        /// for null here.
        /// </summary>
        public ItemHelper(IMCPGameComponent component, IVariableContainer vars, IExpandingDataHelper iDataHelper)
        {
            _Component = component;

            _Variables = vars;

            _IDataHelper = iDataHelper;
        }
        
        #endregion

        /********************
         * TEXTFORMAT / FONT
        *******************/

        #region Configuration

        public IMCPGameComponent GetComponent()
        {
            return _Component;
        }

        /// <summary>
        /// The label set and label format are rebuilt only when the label name really changes, so
        /// repeated calls with the same label keep its listeners. The variable format is looked up
        /// again on every call. For example, ("FmtA", "Title") followed by ("FmtB", "Title") keeps
        /// the "Title" label set but reads "FmtB".
        /// </summary>
        public void ConfigureFont(string textFormatVariable, string labelTextFormatName)
        {
            // Store for potential changes
            TextFormatVariableName = textFormatVariable;

            // Set the referenced label name
            if (LabelTextFormatName != labelTextFormatName)
            {
                // Changed the referenced label name
                _LabelTextFormatCollection = null; // Clear previously monitored events
                LabelTextFormatName = labelTextFormatName;
                // Disposing the previous label set before replacing it stops its listeners, so
                // changes to the old label no longer reach OnTextFormatLabelDataChanged.
                if (_TextFormatLabelSet != null) { _TextFormatLabelSet.Dispose(); }
                if (!string.IsNullOrEmpty(labelTextFormatName))
                {                    
                    // The event helper comes from the component only when it is a ScreenComponent;
                    // otherwise null is passed through the null-conditional access.
                    _TextFormatLabelSet = new BasicTextFormatLabelSet(LabelTextFormatName, OnTextFormatLabelDataChanged, ((GameComponent) (GetComponent() as ScreenComponent))?.ECHelper);
                }
                else
                {
                    _TextFormatLabelSet = null;                    
                }
                // Passing true lets the label's TextFormat variable get a change listener the
                // first time it is configured.
                DetermineLabelFormat(true);
            }

            // True here registers OnFontConfigureChangeCallback under "FontVariableField" when the
            // variable has a watcher.
            DetermineVariableFormat(true);

            // Determine configured with consideration of label format
            ProcessTextFormatOrFontChanges(true);
        }

        /// <summary>
        /// Only the raw strings are stored here. Parsing happens in
        /// ConfigureTextDataFromDefaultAttributes, and that method runs only when a format is
        /// applied. Values set after ConfigureFont therefore show up on the next change callback or
        /// ConfigureFont call.
        /// </summary>
        public void SetDefaultAttributeValues(
            string fontfamily, string weight, string style, string stretch, string fontcolor,
            string fontsize, string fontPointsize, string alignment, string autosize, string effectData)
        {
            _DefaultAttrFontFamily = fontfamily;
            _DefaultAttrFontWeight = weight;
            _DefaultAttrFontStyle = style;
            _DefaultAttrFontStretch = stretch;
            _DefaultAttrEffectData = effectData;
            _DefaultAttrFontAlignment = alignment;
            _DefaultAttrFontAutosize = autosize;
            _DefaultAttrFontColor = fontcolor;
            _DefaultAttrFontSize = fontsize;
            _DefaultAttrFontPointSize = fontPointsize;
        }

        #endregion

        #region Process Changes

        /// <summary>
        /// Order matters: the configured format or the defaults set the font color first, and the
        /// label's TextColor variable then overrides it.
        /// </summary>
        protected void ProcessTextFormatOrFontChanges(bool addwatchers)
        {            
            DetermineAndApplyConfiguredFormat();
            ApplyLabelSpecificFormatChanges(addwatchers);
        }

        /// <summary>
        /// An empty name is ignored. Passing false re-reads the label format and reapplies it
        /// without registering further listeners.
        /// </summary>
        protected void OnTextFormatLabelDataChanged(string name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                DetermineLabelFormat(false);                
                ProcessTextFormatOrFontChanges(false);               
            }
        }

        void OnFontConfigureChangeCallback(IMCPSystemEventCollection collection)
        {
            // The label format found earlier is kept, so if a label format exists it still wins
            // over the refreshed variable format.
            DetermineVariableFormat(false); // We know the variable name has already been set
            ProcessTextFormatOrFontChanges(false);            
        }

        /// <summary>
        /// Each default is applied only when its string is non-empty or parses, so bad values leave
        /// the component's current setting in place.
        /// </summary>
        protected void ConfigureTextDataFromDefaultAttributes()
        {
            _FontComponent = GetComponent() as IFontComponent;
            if (_FontComponent != null)
            {                
                if (!string.IsNullOrEmpty(_DefaultAttrFontFamily))
                {
                    _FontComponent.FontName = _DefaultAttrFontFamily;
                }
                if (!string.IsNullOrEmpty(_DefaultAttrFontWeight))
                {
                    _FontComponent.Weight = _DefaultAttrFontWeight;
                }
                if (!string.IsNullOrEmpty(_DefaultAttrFontStyle))
                {
                    _FontComponent.Style = _DefaultAttrFontStyle;
                }
                if (!string.IsNullOrEmpty(_DefaultAttrFontStretch))
                {
                    _FontComponent.Stretch = _DefaultAttrFontStretch;
                }

                #region Color
                uint parseresult;
                // The color is read as hex straight into XNA's packed value, which has red in the
                // low byte. For example, "FF0000FF" gives 0xFF0000FF, which is opaque red, not the
                // HTML-style order.
                if (System.UInt32.TryParse(_DefaultAttrFontColor, System.Globalization.NumberStyles.HexNumber, null, out parseresult))
                {
                    var colorparse = new Microsoft.Xna.Framework.Color() { PackedValue = parseresult };
                    _FontComponent.SetFontColor(colorparse);
                }
                #endregion   
             
                #region Font Size

                float parseFloat;
                // Invariant culture makes "12.5" parse the same on every device locale. Point size
                // is set before size.
                if (float.TryParse(_DefaultAttrFontPointSize, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parseFloat))
                    _FontComponent.FontPointSize = parseFloat;

                if (float.TryParse(_DefaultAttrFontSize, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parseFloat))
                    _FontComponent.FontSize = parseFloat;

                #endregion

                #region Alignment

                // SetTextAlignment relies on the _FontComponent assigned above and does nothing
                // without it.
                SetTextAlignment(_DefaultAttrFontAlignment);
                #endregion
                #region AutoSize
                bool parseBool;
                // Only "true" or "false" in any letter case parse; any other text leaves
                // AutoShrink unchanged.
                if (bool.TryParse(_DefaultAttrFontAutosize, out parseBool))
                    _FontComponent.AutoShrink = parseBool;           
                #endregion

                #region Effect

                // ParseEffectData gives null for empty or malformed XML, and null skips the
                // effect.
                EffectData temp = ParseEffectData(_DefaultAttrEffectData);
                if(temp != null)
                {
                    _FontComponent.SetEffectData(temp.Name, temp.Attributes);
                }
                #endregion
            }
            // Clearing the scratch field keeps RequestFontFile and SetTextAlignment from reusing a
            // stale reference later.
            _FontComponent = null;
        }

        /// <summary>
        /// Does nothing unless a format was chosen and the component supports fonts. Family, point
        /// size, styles, alignment, auto-shrink, color and effect all come from _ConfiguredFormat.
        /// </summary>
        protected void ConfigureTextFormat()
        {
            _FontComponent = GetComponent() as IFontComponent;
            if (_ConfiguredFormat != null && _FontComponent != null)
            {
                _FontComponent.FontName = _ConfiguredFormat.FamilyName;
                _FontComponent.FontPointSize = _ConfiguredFormat.SizeInPoints;

                // ConfigureFontStyles also requests the matching font file, using the
                // _FontComponent set above.
                ConfigureFontStyles();
                SetTextAlignment(_ConfiguredFormat.AlignmentString);
            
                _FontComponent.AutoShrink = _ConfiguredFormat.AutoSize;

                // Transparent is only the starting value for the ref parse; SetFontColor runs only
                // when ForeColorHtml parses.
                var colorparse = Microsoft.Xna.Framework.Color.Transparent;

                // Assume HTML, not ARGB
                if (ContentManager.DataModel.UiUtilityFunctions.TryParseColor(_ConfiguredFormat.ForeColorHtml, ref colorparse))
                    _FontComponent.SetFontColor(colorparse);

                #region Effect

                if (_ConfiguredFormat.Effect != null)
                {
                    _FontComponent.SetEffectData(_ConfiguredFormat.Effect.Name, _ConfiguredFormat.Effect.Attributes);
                }

                #endregion

            }
            _FontComponent = null;
        }

        /// <summary>
        /// Drops the previous label format and its event collection, then reads the label-prefixed
        /// "TextFormat" variable. A listener is added only when asked for and when the lookup
        /// returned at least one event.
        /// </summary>
        protected void DetermineLabelFormat(bool addWatcher)
        {
            // We no longer care about the old one
            _LabelFormat = null;
            _LabelTextFormatCollection = null; //No longer care about those events
            if (!string.IsNullOrEmpty(_TextFormatLabelSet?.LabelName))
            {                
                _LabelFormat = LookUpTextFormatFromVarName(_TextFormatLabelSet.GetNameWithLabelPrefix("TextFormat"), out _LabelTextFormatCollection);

                if (addWatcher)
                {
                    if (_LabelTextFormatCollection?.Events != null && _LabelTextFormatCollection.Events.Any())
                    {                                           
                        _TextFormatLabelSet.ListenForCollectionChanges("TextFormat", _LabelTextFormatCollection);                        
                    }
                }
            }
        }
        
        /// <summary>
        /// A variable watcher goes to the screen component's event helper under
        /// "FontVariableField"; components that are not ScreenComponent get no callback.
        /// </summary>
        protected void DetermineVariableFormat(bool addWatcher)
        {
            // We no longer care about the old one
            _VariableFormat = null;

            if (!string.IsNullOrEmpty(TextFormatVariableName))
            {
                IMCPSystemEventCollection varcoll;
                _VariableFormat = LookUpTextFormatFromVarName(TextFormatVariableName, out varcoll);
                if (addWatcher && varcoll != null && varcoll.Events.Any())
                {
                    //Updated the variable collection
                    (GetComponent() as ScreenComponent)?.ECHelper.Add("FontVariableField", varcoll, OnFontConfigureChangeCallback);
                }                
            }

        }

        /// <summary>
        /// The label format takes priority through ??. For example, when both formats exist the
        /// label one is applied; when neither exists the defaults are applied and the default
        /// family's font file is requested.
        /// </summary>
        protected void DetermineAndApplyConfiguredFormat()
        {
            _ConfiguredFormat = _LabelFormat ?? _VariableFormat;
            if (_ConfiguredFormat != null)
            {
                // Found specific format
                ConfigureTextFormat();                
            }
            else
            {
                // No found format. Do it from the defaults
                ConfigureTextDataFromDefaultAttributes();
                // ConfigureTextDataFromDefaultAttributes has already cleared _FontComponent, so
                // RequestFontFile fetches its own reference.
                RequestFontFile(_DefaultAttrFontFamily, _DefaultAttrFontWeight, _DefaultAttrFontStyle, _DefaultAttrFontStretch);
            }


            

            
        }

        /// <summary>
        /// Reads the label-prefixed "TextFormat.TextColor" variable. A non-empty value that fails
        /// to parse sets the color to Transparent rather than keeping the previous color.
        /// </summary>
        protected void ApplyLabelSpecificFormatChanges(bool addWatcher)
        {
            _FontComponent = GetComponent() as IFontComponent;
            if (_FontComponent != null)
            {
                // Reads text color from the label settings
                if (_TextFormatLabelSet != null && !String.IsNullOrEmpty(_TextFormatLabelSet.LabelName))
                {
                    String strvarvalue;
                    IMCPSystemEvent varwatcher;
                    if (_Variables.TryGet(_TextFormatLabelSet.GetNameWithLabelPrefix(@"TextFormat.TextColor"), out strvarvalue, out varwatcher) &&
                        !String.IsNullOrEmpty(strvarvalue))
                    {
                        Microsoft.Xna.Framework.Color labelparsedcolor;

                        if (!CommonShared.MiscUtilityFunctions.TryParseColor(strvarvalue, out labelparsedcolor))
                            labelparsedcolor = Microsoft.Xna.Framework.Color.Transparent;

                        _FontComponent.SetFontColor(labelparsedcolor);
                    }

                    // The color variable's watcher is merged with the label's TextFormat
                    // collection and registered under the same "TextFormat" key that
                    // DetermineLabelFormat uses.
                    if (varwatcher != null & addWatcher)
                    {
                        IMCPSystemEventCollection varcoll = new RENRORIXSystemEventCollection();
                        varcoll.Add(varwatcher);
                        // varcoll is never null here, so the label collection's events are added
                        // into it.
                        varcoll = CombineCollections(varcoll, _LabelTextFormatCollection);
                        _TextFormatLabelSet.ListenForCollectionChanges("TextFormat", varcoll);
                    }
                }
            }

            _FontComponent = null;
        }

        /// <summary>
        /// Returns null when the container is missing, the name is empty, the variable is absent or
        /// its value does not convert. The out collection is still filled whenever a watcher comes
        /// back, so callers can watch a variable that becomes valid later.
        /// </summary>
        protected TextFormat LookUpTextFormatFromVarName(string varFormat, out IMCPSystemEventCollection collection)
        {
            collection = null;
            TextFormat returnval = null;
            if (_Variables != null && !string.IsNullOrEmpty(varFormat))
            {
                // Try to find the text format from the variables
                string varvalue;
                IMCPSystemEvent watcher;
                if (_Variables.TryGet(varFormat, out varvalue, out watcher))
                {
                    TextFormat format;
                    ConverterHelper.ConvertTextFormatValueToTextFormatInstance(varvalue, out format);
                    if (format != null)
                    {
                        returnval = format;
                    }
                }

                if (watcher != null)
                {
                    collection = new RENRORIXSystemEventCollection();
                    collection.Add(watcher);
                }
            }

            return returnval;
        }        
       
        #endregion

        #region Parsing and Loading

        /// <summary>
        /// Needs _FontComponent set by the caller. An unknown string leaves the current alignment
        /// unchanged.
        /// </summary>
        protected void SetTextAlignment(string alignmentString)
        {
            CenterMode mode;
            if (_FontComponent != null && TryParseTextAlignment(alignmentString, out mode))
            {
                _FontComponent.TextCenterMode = mode;
            }
        }

        /// <summary>
        /// Matches nine names case-insensitively, so "middleCenter" gives MiddleCenter and true.
        /// Empty or unknown input returns false with mode left at TopRight.
        /// </summary>
        public static bool TryParseTextAlignment(string alignmentString, out CenterMode mode)
        {
            mode = CenterMode.TopRight; //Default to top right if the string is no good    
            bool returnval = false;
            if (!String.IsNullOrEmpty(alignmentString))
            {
                switch (alignmentString.ToUpper())
                {
                    case @"TOPLEFT":
                        mode = CenterMode.TopLeft;
                        returnval = true;
                        break;
                    case @"TOPCENTER":
                        mode = CenterMode.TopCenter;
                        returnval = true;
                        break;
                    case @"TOPRIGHT":
                        mode = CenterMode.TopRight;
                        returnval = true;
                        break;
                    case @"MIDDLELEFT":
                        mode = CenterMode.MiddleLeft;
                        returnval = true;
                        break;
                    case @"MIDDLECENTER":
                        mode = CenterMode.MiddleCenter;
                        returnval = true;
                        break;
                    case @"MIDDLERIGHT":
                        mode = CenterMode.MiddleRight;
                        returnval = true;
                        break;
                    case @"BOTTOMLEFT":
                        mode = CenterMode.BottomLeft;
                        returnval = true;
                        break;
                    case @"BOTTOMCENTER":
                        mode = CenterMode.BottomCenter;
                        returnval = true;
                        break;
                    case @"BOTTOMRIGHT":
                        mode = CenterMode.BottomRight;
                        returnval = true;
                        break;                 
                  
                    default:
                        break;
                }
            }

            return returnval;
        }

        /// <summary>
        /// Derives weight, style and stretch strings from _ConfiguredFormat, applies them when a
        /// font component is present, then requests the font file for that exact variant.
        /// </summary>
        private void ConfigureFontStyles()
        {
            string weight;
            string style;
            string stretch;
            
            ContentManager.DataModel.UiUtilityFunctions.GetTextFormatStyleAndWeightAndStretch(_ConfiguredFormat, out style, out weight, out stretch);
            
            if(_FontComponent != null)
            {
                _FontComponent.Weight = weight;
                _FontComponent.Style = style;
                _FontComponent.Stretch = stretch;
            }

            RequestFontFile(_ConfiguredFormat?.FamilyName, weight, style, stretch);
        }

        /// <summary>
        /// When the caller has not set _FontComponent, the method takes one for itself and clears
        /// it afterwards, so the caller's state is unchanged. Nothing is requested for an empty
        /// family name or when FontsContainer returns no URL.
        /// </summary>
        private void RequestFontFile(string familyname, string weight, string style, string stretch)
        {
            bool local = false;
            if(_FontComponent == null)
            {
                _FontComponent = GetComponent() as IFontComponent;
                local = true;
            }
            if (_FontComponent != null && !String.IsNullOrEmpty(familyname))
            {
                var asseturl = FontsContainer.Instance.GetFontUrl(familyname, weight, style, stretch, false);
                if (asseturl != null)
                {
                    var mcollection = new RENRORIXSystemEventCollection();
                    IAssetTicket ticket = null;

                    _IDataHelper.ExpandFile(asseturl, ref ticket, mcollection);

                    // ReadFont is called only when ExpandFile filled in a ticket.
                    if (ticket != null)
                      _FontComponent?.ReadFont(ticket);
                }    
            }
            if (local)
                _FontComponent = null;
        }

        /// <summary>
        /// Any exception from deserialization is swallowed and null returned, so malformed effect
        /// XML simply means no effect.
        /// </summary>
        private EffectData ParseEffectData(string effectXml)
        {
            EffectData returnval = null;
            try
            {
                if (!String.IsNullOrEmpty(effectXml))
                {
                    returnval = CommonShared.ZalvatroXmlAttributeParsingHelper<EffectData>.DeserializeXmlToClass("EffectData", effectXml, null);
                }
            }
            catch (Exception)
            {

            }
            return returnval;
        }


        #endregion


        public void Dispose()
        {
            _TextFormatLabelSet?.Dispose();
            (GetComponent() as ScreenComponent)?.ECHelper.Remove("DurationField");
            (GetComponent() as ScreenComponent)?.ECHelper.Remove("FontVariableField");

            // After this, GetComponent returns null.
            _Component = null;
        }


        /// <summary>
        /// Adds coll2 into coll1 and returns coll1, changing it in place. When coll1 is null, coll2
        /// itself is returned, so two nulls give null.
        /// </summary>
        public IMCPSystemEventCollection CombineCollections(IMCPSystemEventCollection coll1, IMCPSystemEventCollection coll2)
        {
            if (coll1 == null)
            {
                coll1 = coll2;
            }
            else if (coll2 != null)
            {
                coll1.Add(coll2);
            }
            return coll1;
        }

        /// <summary>
        /// A new collection is created only when coll1 is null and evt is not; a null evt returns
        /// coll1 as it was, possibly null.
        /// </summary>
        public IMCPSystemEventCollection CombineCollections(IMCPSystemEventCollection coll1, IMCPSystemEvent evt)
        {
            if (evt != null)
            {
                if (coll1 == null)
                {
                    //Needs a new collection
                    coll1 = new RENRORIXSystemEventCollection();
                }
                coll1.Add(evt);
            }
            return coll1;
        }

        #region Members   

        protected IMCPGameComponent _Component;
        protected IVariableContainer _Variables;
        protected RENRORIX.RENRORIXDownload.IExpandingDataHelper _IDataHelper;
        
        /// <summary>
        /// Public scratch reference, set and cleared by most methods above; outside those methods
        /// it is normally null.
        /// </summary>
        public IFontComponent _FontComponent;
        protected TextFormat _VariableFormat;
        protected TextFormat _LabelFormat;
        protected TextFormat _ConfiguredFormat; //The result of the above 2, determined in priority order

        /// <summary>
        /// Named values for the addWatcher arguments of the Determine and Apply methods.
        /// </summary>
        public const bool AddEventWatcher = true;
        public const bool NoEventWatcher = false;
        protected IMCPSystemEventCollection _LabelTextFormatCollection;
        protected string TextFormatVariableName;
        protected string LabelTextFormatName;
      
        private string _DefaultAttrFontColor;
        private string _DefaultAttrFontWeight;
        private string _DefaultAttrFontStyle;
        private string _DefaultAttrFontStretch;
        private string _DefaultAttrFontSize;
        private string _DefaultAttrFontPointSize;
        private string _DefaultAttrFontAlignment;
        private string _DefaultAttrFontAutosize;
        private string _DefaultAttrEffectData;
        private string _DefaultAttrFontFamily;
        private BasicTextFormatLabelSet _TextFormatLabelSet;

        #endregion

    }
}
