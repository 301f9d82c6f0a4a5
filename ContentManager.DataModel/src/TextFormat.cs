/*
 * Holds a font description for displayed text: GDI family, size and style, optional WPF stretch,
 * style, weight and decoration names, colour, alignment, an effect, a frame and an auto-size flag.
 * It can be rebuilt from a comma-separated key=value string, which ResolveFromVariables reads from
 * a named player variable and copies onto this instance through Assign. Colour and alignment are
 * serialized as text through the ForeColorHtml and AlignmentString wrappers. ToString summarizes
 * either the GDI or the WPF style, depending on whether any WPF field is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
  [Serializable]
  public class TextFormat : BaseLevel
  {
  	/// <summary>
  	/// A new instance defaults to 12 points, white text, MiddleCenter alignment and auto-size on.
  	/// </summary>
  	private float _sizeInPoints = 12;
  	private string _familyName = "Microsoft Sans Serif";
  	private FontStyle _style;

    /// <summary>
    /// The WPF font fields are kept as plain strings; when all four are empty the format counts as
    /// GDI-style.
    /// </summary>
    private string _wpfStretch;
    private string _wpfStyle;
    private string _wpfWeight;
    private string _wpfDecorations;
    
    private EffectData _effect;
		private Color _foreColor = Color.White;
  	private ContentAlignment _alignment = ContentAlignment.MiddleCenter;
  	
    private EventListLabelFrame _frame;

    private bool _autoSize = true;
    
    private string _variableName;
    
    
    public TextFormat()
    {
    }
    
    /// <summary>
    /// Sets the fields directly, bypassing the positive check in SizeInPoints, so a zero or
    /// negative pointSize is stored as given.
    /// </summary>
    public TextFormat(string family, int pointSize, FontStyle style, Color cr, ContentAlignment align)
    {
   		_familyName = family;
    	_sizeInPoints = pointSize;
    	_style = style;
    	_foreColor = cr;
    	_alignment = align;
    }
		
		/// <summary>
		/// Returning false keeps XmlSerializer from writing a name for a format.
		/// </summary>
		[XmlIgnore]
		public override bool NameSpecified
		{
			get
			{
				return false;
			}	
		}

		[ExternalPropertyAttribute("property_fontSize")]
		public virtual float SizeInPoints 
		{
			get { return _sizeInPoints; }
			// Zero or negative sizes are ignored and the previous size is kept.
			set { if (value > 0) { _sizeInPoints = value; } }
		}
		
		[ExternalPropertyAttribute("property_fontFamily")]
		public virtual string FamilyName { get { return _familyName; } set { _familyName = value; } }
		
		[ExternalPropertyAttribute("property_fontStyle")]
		public virtual FontStyle Style { get { return _style; } set { _style = value; } }
		
    [ExternalPropertyAttribute("property_wpfFontStretch")]		
    public virtual string WpfStretch { get { return _wpfStretch; } set { _wpfStretch = value; } }
    
    [ExternalPropertyAttribute("property_wpfFontStyle")]		
    public virtual string WpfStyle { get { return _wpfStyle; } set { _wpfStyle = value; } }

    [ExternalPropertyAttribute("property_wpfFontWeight")]		
    public virtual string WpfWeight { get { return _wpfWeight; } set { _wpfWeight = value; } }

    [ExternalPropertyAttribute("property_wpfTextDecorations")]		
    public virtual string WpfDecorations { get { return _wpfDecorations; } set { _wpfDecorations = value; } }
    
    public virtual EffectData Effect { get { return _effect; } set { this.ProcessChange(ref _effect, value); } }
    
    [XmlIgnore]
    public virtual Color ForeColor { get { return _foreColor; } set { _foreColor = value; } }
    
    /// <summary>
    /// Serialized form of the colour: it reads and writes ForeColor through the Util.Forms text
    /// conversion, because ForeColor itself is XmlIgnore.
    /// </summary>
    [ExternalPropertyAttribute("property_fontColor")]
    public virtual string ForeColorHtml { get { return Util.Forms.ColorToText(ForeColor); } set { ForeColor = Util.Forms.ColorFromText(value); } }

    [XmlIgnore]
    [ExternalPropertyAttribute("property_contentAlignment")]
    public virtual ContentAlignment Alignment { get { return _alignment; } set { _alignment = value; } }

    /// <summary>
    /// Stores Alignment by name under the Alignment element; parsing ignores case, and a value that
    /// does not parse leaves the current alignment unchanged.
    /// </summary>
    [XmlElement(ElementName = "Alignment")]
    public string AlignmentString {
      get { return Alignment.ToString(); }
      set {
        try
        {
          ContentAlignment value_alignment;
          if (Enum.TryParse(value, true, out value_alignment))
          {
            Alignment = value_alignment;
          }
        }
        catch (Exception)
        {
        }
      }
    }

		public virtual EventListLabelFrame Frame 
		{ 
			get { return _frame; }
			set { this.ProcessChange(ref _frame, value); }
		}

		[ExternalPropertyAttribute("property_autoSize")]
		public virtual bool AutoSize { get { return _autoSize; } set { _autoSize = value; } }
		
		[ExternalPropertyAttribute("property_textFormatVariable")]
		public virtual string VariableName {get { return _variableName; } set { _variableName = value; } }

    protected internal virtual void ResolveFromVariables (IPlayerContext context)
    {
        string optional_variable_name = VariableName;
        string text_format_string;
        // Acts only when VariableName is not blank, a context exists and it holds that variable;
        // otherwise this format keeps its own values.
        if (!string.IsNullOrWhiteSpace(optional_variable_name) && context != null && context.TryGetVariableValue(optional_variable_name, out text_format_string))
        {
            TextFormat format;
            // A value that fails to parse is only logged, and the current format stays as it is.
            if (TryParsePropertyString(text_format_string, out format))
            {
                format.VariableName = optional_variable_name;
                this.Assign(format);
            }
            else
                Logging.Logger.WarnFormat("Failure parsing text format variable: name={0}, value={1}", optional_variable_name, text_format_string);
        }
    }

		private static List<Tuple<string, string>> _frameTypes = new List<Tuple<string, string>>();
    /// <summary>
    /// Prefix that marks effect keys in a property string: Effect alone names the effect, and
    /// EffectX sets argument X.
    /// </summary>
    private const string EffectToken = "Effect";

		[XmlIgnore]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		
    /// <summary>
    /// True when none of the four WPF fields is set; ToString then reports the GDI Style instead of
    /// the WPF values.
    /// </summary>
    public virtual bool IsUsingGdiStyle()
    {
      return
        string.IsNullOrEmpty(WpfStretch) &&
        string.IsNullOrEmpty(WpfStyle) &&
        string.IsNullOrEmpty(WpfWeight) &&
        string.IsNullOrEmpty(WpfDecorations);
    }
    
    /// <summary>
    /// With GDI style the result reads like Arial 14 pt.; Style: Bold; Color: followed by the
    /// ForeColorHtml text and the alignment name.
    /// </summary>
    public override string ToString()
    {
      string styleDescription = IsUsingGdiStyle() ? "Style: " + Style
        : string.Format("Stretch: {0}; Style: {1}; Weight: {2}; Decorations: {3}", WpfStretch, WpfStyle, WpfWeight, WpfDecorations);
			string alignmentDescription = Alignment.ToString();
			
      return string.Format("{0} {1} pt.; {2}; Color: {3}; Alignment: {4}",
			                     FamilyName, SizeInPoints, styleDescription, ForeColorHtml,
                           alignmentDescription);
    }

		/// <summary>
		/// Decorations are stored comma-separated but written with '|' in a property string,
		/// because commas separate its items; Underline,Strikethrough becomes
		/// Underline|Strikethrough and converts back the same way.
		/// </summary>
		private string WpfDecorationsToPropertyString()
    {
      return WpfDecorations == null ? null : WpfDecorations.Replace(',', '|');
    }

		private static string WpfDecorationsFromPropertyString(string value)
    {
      return value == null ? null : value.Replace('|', ',');
    }

		public virtual string ToPropertyString()
		{
			return string.Empty;
		}

    /// <summary>
    /// Never throws: any exception from parsing, such as one raised for a null input, is logged and
    /// reported as false, and a string lacking font or size also gives false with textFormat left
    /// null.
    /// </summary>
    public static bool TryParsePropertyString(string val, out TextFormat textFormat)
    {
      bool succeeded = false;
      textFormat = null;
      try
      {
        textFormat = ParsePropertyString(val);
        succeeded = textFormat != null;
      }
      catch (Exception ex)
      {
        Logging.Logger.WarnFormat("Exception when parsing TextFormat string {0}, exception={1}", val, ex);
      }
      return succeeded;
    }

    private static TextFormat ParsePropertyString(string val)
    {
      const string fontKey = "font";
      const string sizeKey = "size";
      const string styleKey = "style";
      const string stretchKey = "stretch";
      const string faceKey = "face";
      const string weightKey = "weight";
      const string decorationsKey = "decorations";
      const string fontColorKey = "fontcolor";
      const string alignmentKey = "alignment";
      const string autoSizeKey = "autosize";
      
      const string frameOpacityKey = "frameopacity";
      // Items are split on commas with empty entries dropped, so a trailing comma does no harm; an
      // item without exactly one '=' is skipped.
      string[] items = val.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

      TextFormat result = new TextFormat();

      int frameOpacity = 0;
      string effectName = null;
      Dictionary<string, string> effectArgs = new Dictionary<string, string>();

      const System.Globalization.NumberStyles floatParseStyle =
        System.Globalization.NumberStyles.Float;

      bool familyIsSet = false;
      bool hasSize = false;
      foreach (var pair in items)
      {
        var keyValuePair = pair.Split('=');
        if (keyValuePair.Length != 2)
          continue;

        var key = keyValuePair[0].Trim();
        var value = keyValuePair[1].Trim();
        // Keys are trimmed first; any key starting with Effect, in any case, becomes the effect
        // name or an effect argument and never reaches the switch.
        if (key.StartsWith(EffectToken, StringComparison.CurrentCultureIgnoreCase))
        {
          var effectKey = key.Substring(EffectToken.Length);
          if (string.IsNullOrEmpty(effectKey))
            effectName = value;
          else
            effectArgs[effectKey] = value;
          continue;
        }

	      // Other keys are matched in lower case; unknown keys are ignored, and a repeated key
	      // overwrites the earlier value.
	      switch (key.ToLower())
	      {  
				case fontKey:
	        	result.FamilyName = value;
	        	familyIsSet = true;
					break;
	        	
	        case sizeKey:
						float size;
						// Size is parsed with the invariant culture, so 14.5 works in any locale;
						// an unparseable size is skipped and does not count as present, while a
						// parsed 0 does count even though SizeInPoints keeps its 12-point default.
						if (!float.TryParse(value, floatParseStyle, Util.I18n.InvariantCulture, out size))
							continue;
						
						result.SizeInPoints = size;
						hasSize = true;
						break;
						
	        case styleKey:
						FontStyle fstyle;
						// Style and alignment names are parsed case-sensitively, unlike
						// AlignmentString; a bad style or autosize value only skips that item.
						if (!Enum.TryParse(value, out fstyle))
							continue;
						result.Style = fstyle;
						break;
						
	        case stretchKey:
	          result.WpfStretch = value;
						break;
	        	
	        case faceKey:
	          result.WpfStyle = value;
						break;
						
	        case weightKey:
	          result.WpfWeight = value;
						break;
	        	
	        case decorationsKey:
	          result.WpfDecorations = WpfDecorationsFromPropertyString(value);
						break;
	        	
	        case fontColorKey:
	        	result.ForeColorHtml = value;
						break;
	        	
	        case alignmentKey:
						ContentAlignment align;
						if (Enum.TryParse(value, out align))
							result.Alignment = align;
						break;
						
	        case autoSizeKey:
						bool autosize;
						if (!bool.TryParse(value, out autosize))
							continue;
						result.AutoSize = autosize;
						break;
						
	        case frameOpacityKey:
	          int.TryParse(value, out frameOpacity);
						break;
					}
      }

      // Font and size are both required, and without either the whole string is rejected. Example:
      // font=Arial, size=14.5, style=Bold gives Arial at 14.5 points, bold.
      if (!familyIsSet || !hasSize)
        return null;
      
      // An effect is built only when a name was given; effect arguments without a name are
      // discarded.
      if (!string.IsNullOrEmpty(effectName))
      {
        EffectData effect = new EffectData() { Name = effectName };
        foreach (var effectKvp in effectArgs)
        {
            effect.SetAttribute(effectKvp.Key, effectKvp.Value);
        }
        result.Effect = effect;
      }

      return result;
    }

		public override void Assign (object source)
		{
			if(this == source)
				return;

			// Beyond base.Assign, only AutoSize is copied here.
			base.Assign (source);

			var source_t = source as TextFormat;
			AutoSize = source_t.AutoSize;
		}
		
		/// <summary>
		/// Adds nothing of its own; the result is a copy of the base list.
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems {
			get {
				return new List<ILevel>(base.DependentPersistentItems);
			}
		}
  }
}
