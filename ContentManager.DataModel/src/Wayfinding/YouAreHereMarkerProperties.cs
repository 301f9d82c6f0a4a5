/*
 * Stores the look of the animated You Are Here marker: diameters, thicknesses, ring spacing and
 * count, timing, per-step alpha values, colors, text format, default text and label, with defaults
 * set on the fields. Several setters silently drop values that break their rules, so assigning a
 * property does not guarantee that it changed. The colors and the alpha array also have string
 * forms for XML and storage. Equals, GetHashCode and Assign all cover the same set of properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;

using ContentManager.Util;
using System.Globalization;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Wayfinding
{
	/// <summary>
	/// Properties which can be used to modify the YouAreHere marker look & feel.
	/// </summary>
	[Serializable]
    public class YouAreHereMarkerProperties: BaseLevel
	{
		#region Members
		private int _beginDiameter = 10;
		/// <summary>
		/// Initial diameter size of solid circle
		/// </summary>
		public virtual int BeginDiameter
		{
			get { return _beginDiameter; }

			set
			{
				// Negative values are ignored and zero is accepted; only the sign is checked, and
				// EndDiameter is not consulted.
				if (value >= 0)
				{
					_beginDiameter = value;
				}
			}
		}

        private int _endDiameter = 120;
        /// <summary>
        /// Final diameter of the animated rings.
        /// </summary>
        public virtual int EndDiameter
        {
			get { return _endDiameter; }

			set
			{
                // An end diameter is kept only if it exceeds the current begin diameter, so the
                // order of setting matters. Example: with begin 100 and end 120, setting the end
                // to 50 is ignored, but setting the begin to 10 first lets 50 through.
                if (value > _beginDiameter)
				{
					_endDiameter = value;
				}
			}
		}

		private int _beginThickness = 6;
		/// <summary>
		/// GET Initial thickness of solid circle
		/// </summary>
		public virtual int BeginThickness
		{
			get { return _beginThickness; }

			set
			{
				_beginThickness = value;
			}
		}

		private int _endThickness = 20;
		/// <summary>
		/// GET Final thickness of animate rings
		/// </summary>
		public virtual int EndThickness
		{
			get { return _endThickness; }

			set
			{
				_endThickness = value;
			}
		}

        private int _ringSpacing = 46;
        /// <summary>
        /// Spacing betweens the rings
        /// </summary>
        public virtual int RingSpacing
        {
            get { return _ringSpacing; }
            set { _ringSpacing = value; }
        }

        private int _ringsPerIteration = 5;
        /// <summary>
        /// Number of rings shown per animation iteration.
        /// </summary>
        public virtual int RingsPerIteration
        {
            get { return _ringsPerIteration; }
            set { _ringsPerIteration = value; }
        }

        private int _duration = 2500;
        /// <summary>
        /// Animation duration of the rings.
        /// </summary>
        public virtual int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        private int _iterationInterval;
        /// <summary>
        /// A pause before next set of rings is drawn 
        /// </summary>
        public virtual int IterationInterval
        {
            get { return _iterationInterval; }
            
            set
            {
                // Zero and negative values are ignored, so once the interval is positive it cannot
                // be set back to its default of 0.
                if( value > 0 )
                    _iterationInterval = value; 
            }
        }

		/// <summary>
		/// Default alpha ramp with one value per step; the array is replaced as a whole, never
		/// copied element by element.
		/// </summary>
		private int[] _alphas = new int[] { 40, 80, 120, 160, 160, 100, 0 };
		public virtual int[] Alphas
		{
			get
			{
				return _alphas;
			}
			set
			{
                // Null and empty arrays are ignored here, although DbSerializableAlphas can still
                // store an empty array.
                if (value != null && value.Length != 0)
                    _alphas = value;
			}
		}

		public virtual string DbSerializableAlphas
		{
			get
			{
                StringBuilder  builder = new StringBuilder();
				// Joins the values with commas in invariant culture; the defaults give
				// "40,80,120,160,160,100,0".
				for (int index = 0; index < _alphas.Length; ++index)
				{
					if (index > 0)
						builder.Append(',');
					builder.Append(_alphas[index].ToString(CultureInfo.InvariantCulture));
				}
				return builder.ToString();
			}
			set
			{
                // A null or empty string sets a zero-length array, which the Alphas setter itself
                // would refuse.
                if (String.IsNullOrEmpty(value))
                {
                    _alphas = new int[0];
                    return;
                }
                // Any non-numeric item makes Int32.Parse throw a FormatException.
                string[]  alphas = value.Split(',');
				// A new array sized to the item count is built, so the stored length always equals
				// the number of comma-separated items.
				_alphas = new int[alphas.Length];
                for (int index = 0; index < alphas.Length; ++index)
                {
                    _alphas[index] = Int32.Parse(alphas[index], CultureInfo.InvariantCulture);
                }
			}
		}

        private Color _beginRingColor = Color.LightSalmon;
        /// <summary>
        /// GET Initial Ring color.  Start fill color for animation
        /// </summary>
        [XmlIgnore]
        public virtual Color BeginRingColor
        {
            get { return _beginRingColor; }
            set{ _beginRingColor = value; }
        }

        /// <summary>
        /// Serializable representation of the BeginRingColor property.
        /// </summary>
        [XmlElement("BeginRingColor")]
        public virtual string BeginRingColorHtml
        {
            // Color is marked XmlIgnore, so each color travels in XML as text through
            // Forms.ColorToText and Forms.ColorFromText.
            get{ return Forms.ColorToText(BeginRingColor); }
            set{ BeginRingColor = Forms.ColorFromText(value); }
        }

        private Color _endRingColor = Color.Red;
        /// <summary>
        /// GET Final Ring color.  End fill color for animation.
        /// </summary>
        [XmlIgnore]
        public virtual Color EndRingColor
        {
            get{ return _endRingColor; }
            set{ _endRingColor = value; }
        }

        /// <summary>
        /// Serializable representation of the EndRingColor property.
        /// </summary>
        [XmlElement("EndRingColor")]
        public virtual string EndRingColorHtml
        {
            get{ return Forms.ColorToText(EndRingColor); }
            set{ EndRingColor = Forms.ColorFromText(value); }
        }

        private Color _outlineColor = Color.White;
        /// <summary>
        /// Outline color of ring.  
        /// </summary>
        [XmlIgnore]
        public virtual Color OutlineColor
        {
            get{ return _outlineColor; }
            set{ _outlineColor = value; }
        }

        /// <summary>
        /// Serializable representation of the OutlineColor property.
        /// </summary>
        [XmlElement("OutlineColor")]
        public virtual string OutlineColorHtml
        {
            get{ return Forms.ColorToText(OutlineColor); }
            set{ OutlineColor = Forms.ColorFromText(value); }
        }

        private TextFormat _textFormat = new TextFormat("Tahoma", 9, FontStyle.Bold, Color.Red, ContentAlignment.MiddleCenter);
        /// <summary>
        /// GET/SET the TextFormat
        /// </summary>
        [ExternalProperty("property_textFormat")]
        public virtual TextFormat TextFormat
        {
			get { return _textFormat; }

			set
			{
                // Null is ignored, so the format stays non-null from its default; other values go
                // through ProcessChange.
                if (value != null)
				    this.ProcessChange(ref _textFormat, value);
			}
		}

        private bool _isAnimated = true;
        /// <summary>
        /// Indicates whether or not the marker is to be animated.
        /// </summary>
        public virtual bool IsAnimated
        {
            get { return _isAnimated; }
            set{ _isAnimated = value; }
        }

        /// <summary>
        /// The default text spans two lines using Environment.NewLine, so its length depends on the
        /// platform's line ending.
        /// </summary>
        private string _defaultText = String.Concat("YOU ARE", Environment.NewLine, "HERE");
        /// <summary>
        /// GET/SET Default display marker text
        /// </summary>
        public virtual string DefaultText
        {
			get { return _defaultText; }

			set
			{
                // Null becomes an empty string; text longer than 40 characters throws, while
                // exactly 40 is accepted.
                if( value == null )
                {
                    _defaultText = string.Empty;
                    return;
                }
                if( value.Length > 40 )
                    throw new ArgumentException( 
                        "Marker text must be at most 40 characters long." );
				_defaultText = value;
			}
		}

        private string _label;
        /// <summary>
        /// Label rendered on the Map
        /// </summary>
        [ExternalProperty("property_label")]
        public virtual string Label
        {
            get{ return _label; }
            set{ _label = value; }
        }
		#endregion Members

        #region BaseLevel overrides
        /// <summary>
        /// If this object is equal to object specified, return true.
        /// </summary>
		public override bool Equals(object obj)
		{
            YouAreHereMarkerProperties level = obj as YouAreHereMarkerProperties;

			if (level == null)
				return false;

            if (ReferenceEquals(this, obj))
                return true;

			// Colors are compared with Color.Equals, and the text, format and label with
			// EqualsHelpers.ObjectEquals; the alphas are compared element by element below.
			bool isEqual = (IsAnimated == level.IsAnimated)
                && (BeginDiameter == level.BeginDiameter)
                && (BeginRingColor.Equals(level.BeginRingColor))
				&& (BeginThickness == level.BeginThickness)
                && (Duration == level.Duration)
                && (EndDiameter == level.EndDiameter)
				&& (EndRingColor.Equals(level.EndRingColor))
				&& (EndThickness == level.EndThickness)
				&& (IterationInterval == level.IterationInterval)
				&& (OutlineColor.Equals(level.OutlineColor))
				&& (RingSpacing == level.RingSpacing)
                && (RingsPerIteration == level.RingsPerIteration)
                && EqualsHelpers.ObjectEquals(DefaultText, level.DefaultText)
                && EqualsHelpers.ObjectEquals(TextFormat, level.TextFormat)
                && EqualsHelpers.ObjectEquals(Label, level.Label);

            // Compare arrays
            if ((Alphas == null && level.Alphas != null) || (Alphas != null && level.Alphas == null))
                isEqual = false;

            // The loop stops at the end of the shorter array; the length check after the loop
            // covers arrays that differ only in length.
            if (isEqual && Alphas != null)
            {
                for (int index = 0; index < Alphas.Length && index < level.Alphas.Length; ++index)
                {
                    if (!Alphas[index].Equals(level.Alphas[index]))
                    {
                        isEqual = false;
                        break;
                    }
                }
                isEqual &= (Alphas.Length == level.Alphas.Length);
            }

			return isEqual;
		}

		public override int GetHashCode()
		{
            // Hashes the same properties that Equals compares and then appends each alpha value,
            // so equal objects give equal hashes.
            IEnumerable<object>  hashCodeEnum = 
                new object[]
                    {
                        IsAnimated,
                        BeginDiameter,
                        BeginRingColor,
                        BeginThickness,
                        Duration,
                        EndDiameter,
                        EndRingColor,
                        EndThickness,
                        IterationInterval,
                        OutlineColor,
                        RingSpacing,
                        RingsPerIteration,
                        TextFormat,
                        DefaultText,
                        Label
                    };
            if (Alphas != null)
                hashCodeEnum = hashCodeEnum.Concat(Alphas.Select((int a) => (object) a));

            return HashHelper.GetHashCode(hashCodeEnum);
		}

		/// <summary>
		/// For IAssign
		/// </summary>
		public override void Assign(object source)
		{
			if (this != source)
			{
				base.Assign(source);

				YouAreHereMarkerProperties level = (YouAreHereMarkerProperties)source;

				// Values go through the setters, so the source's values can be rejected: an empty
				// Alphas array or a zero IterationInterval leaves this object's own value in
				// place.
				IsAnimated = level.IsAnimated;
                DefaultText = level.DefaultText;
                // Without Cloning, both objects share one alpha array, so changing an element in
                // one shows in the other.
                Alphas = Cloning ? this.Clone(level.Alphas) : level.Alphas;
                // BeginDiameter is set before EndDiameter so that the end is checked against the
                // new begin. Example: this object at begin 100 and end 120, source at 10 and 50;
                // the begin becomes 10, and then 50 is accepted.
                BeginDiameter = level.BeginDiameter;
                BeginRingColor = level.BeginRingColor;
                BeginThickness = level.BeginThickness;
                Duration = level.Duration;
                EndDiameter = level.EndDiameter;
                EndRingColor = level.EndRingColor;
                EndThickness = level.EndThickness;
                IterationInterval = level.IterationInterval;
                OutlineColor = level.OutlineColor;
                RingSpacing = level.RingSpacing;
                RingsPerIteration = level.RingsPerIteration;
                // Without Cloning, both objects share the same TextFormat instance.
                TextFormat = Cloning ? this.Clone(level.TextFormat) : level.TextFormat;
				Label = level.Label;
			}
		}

		/// <summary>
		/// DependentPersistentItems
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
                // Base dependents, plus the TextFormat when present.
                List<ILevel>  items = new List<ILevel>(base.DependentPersistentItems);
                if (TextFormat != null)
				    items.Add(TextFormat);
				return items;
			}
		}
        #endregion BaseLevel overrides
    }
}
