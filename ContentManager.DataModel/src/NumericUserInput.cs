/*
 * Holds the layout and behavior settings of a numeric keypad input: digit format and size,
 * spacing, maximum digits, an optional text box with its bounds, password masking and audio.
 * Setters record changes through ProcessChange. The string forms of the size and bounds used for
 * storage write the fields directly and fall back to defaults on empty input. Equals, GetHashCode
 * and Assign all cover the same set of fields on top of the base input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class NumericUserInput : UserInput
    {
        /// <summary>
        /// Default digit size, restored when a stored size string is empty.
        /// </summary>
        private static readonly Size _defaultNumberSize = new Size(100, 66);
        private TextFormat _numberFormat = new TextFormat();
        private Size _numberSize = _defaultNumberSize;
        private int _numberSpacing;
        private int _maxLength;
        private bool _useTextBox = true;

        /// <summary>
        /// Default text box rectangle at x 22, y 25, 439 wide and 100 high, restored when the
        /// stored bounds are empty.
        /// </summary>
        private static readonly Rectangle _defaultTextBoxBounds = new Rectangle(22, 25, 439, 100);
        private Rectangle _textBoxBounds = _defaultTextBoxBounds;
        private bool _usePasswordChar = true;
        private bool _useAudio;

        [XmlIgnore]
        public override bool NameSpecified
        {
            // Under XmlSerializer's Specified naming pattern, returning false keeps Name out of
            // the XML for this input.
            get { return false; }
        }

        [ExternalProperty("property_numberTextFormat")]
        public virtual TextFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                if (value == null)
                {
                    // A null format is rejected here.
                    throw new ArgumentNullException("NumberFormat");
                }
                ProcessChange(ref _numberFormat, value, "Number format");
            }
        }

        public virtual Size NumberSize
        {
            get { return _numberSize; }
            set { ProcessChange(ref _numberSize, value, "Number size"); }
        }

        /**
         * The size is serialized in this format: "Width;Height"
         */
        [XmlIgnore]
        public virtual string SerializableNumberSize
        {
            get
            {
                // The size is written as Width;Height, so the default size reads 100;66.
                var numberSize = NumberSize;
                return numberSize.Width.ToString() + ";" + numberSize.Height;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _numberSize = _defaultNumberSize;
                }
                else
                {
                    // Splits at the first semicolon, so 120;80 gives width 120 and height 80.
                    // Input without a semicolon makes Substring throw, and int.Parse throws on
                    // non-numeric parts.
                    var i = value.IndexOf(';');
                    var w = int.Parse(value.Substring(0, i));
                    var h = int.Parse(value.Substring(i + 1));
                    _numberSize = new Size(w, h);
                }
            }
        }

        public virtual int NumberSpacing
        {
            get { return _numberSpacing; }
            set { ProcessChange(ref _numberSpacing, value, "Number spacing"); }
        }

        public virtual int MaxLength
        {
            get { return _maxLength; }
            set { ProcessChange(ref _maxLength, value, "Maximum digits"); }
        }

        public virtual bool UseTextBox
        {
            get { return _useTextBox; }
            set { ProcessChange(ref _useTextBox, value, "Use text box"); }
        }

        public virtual Rectangle TextBoxBounds
        {
            get { return _textBoxBounds; }
            set { ProcessChange(ref _textBoxBounds, value, "Text box bounds"); }
        }

        /**
         * The rectangle is serialized in this format: "X;Y;Width;Height"
         */
        [XmlIgnore]
        public virtual string SerializableTextBoxBounds
        {
            get
            {
                // The invariant culture keeps the stored numbers independent of the current
                // locale.
                return Forms.RectangleToText(TextBoxBounds, I18n.InvariantCulture, ";");
            }
            set
            {
                // Starting from the default rectangle means empty text resets the bounds.
                var rect = _defaultTextBoxBounds;
                if (!string.IsNullOrEmpty(value))
                {
                    rect = Forms.RectangleFromText(value, I18n.InvariantCulture, ";");
                }
                _textBoxBounds = rect;
            }
        }

        public virtual bool UsePasswordChar
        {
            get { return _usePasswordChar; }
            set { ProcessChange(ref _usePasswordChar, value, "Use password character"); }
        }

        public virtual bool UseAudio
        {
            get { return _useAudio; }
            set { ProcessChange(ref _useAudio, value, "Use audio"); }
        }

        public override bool Equals(Object obj)
        {
            var si = obj as NumericUserInput;
            if (si == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // The type and reference checks come first, and the base fields are compared before
            // any keypad field.
            if (!(base.Equals(obj)))
            {
                return false;
            }

            // NumberFormat is not compared here, and so it is left out of the hash.
            if (NumberSize != si.NumberSize)
            {
                return false;
            }

            if (NumberSpacing != si.NumberSpacing)
            {
                return false;
            }

            if (MaxLength != si.MaxLength)
            {
                return false;
            }

            if (UseTextBox != si.UseTextBox)
            {
                return false;
            }

            if (TextBoxBounds != si.TextBoxBounds)
            {
                return false;
            }

            if (UsePasswordChar != si.UsePasswordChar)
            {
                return false;
            }

            if(UseAudio != si.UseAudio)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Hashes the same fields that Equals compares, so equal inputs hash alike. Because the
            // fields are XORed, matching values cancel: UseTextBox and UsePasswordChar both true
            // contribute 1 ^ 1 = 0, the same as both false.
            var hash = base.GetHashCode() ^ NumberSize.GetHashCode() ^ NumberSpacing.GetHashCode() ^ MaxLength.GetHashCode()
                       ^ UseTextBox.GetHashCode() ^ TextBoxBounds.GetHashCode() ^ UsePasswordChar.GetHashCode() ^ UseAudio.GetHashCode();

            return hash;
        }

        /*
        * Copy a ancient version of fields from given object to this object, but only if they are not equal.
        * Triggers Change if deemed necessary.
        * This is only meant to be used by the datamodel implementations, for purposes of "copy constructor", the clone() and equals() methods.
        * The client SHOULD be using setProperties() instead.
        */
        public override void Assign(Object source)
        {
            if (this == source)
            {
                return;
            }
            // Base fields are copied first. The cast throws InvalidCastException if the source is
            // not a NumericUserInput, and each copied value passes through its setter so that
            // differences are recorded.
            base.Assign(source);
            NumericUserInput userInputSource = (NumericUserInput)source;
            NumberSize = userInputSource.NumberSize;
            NumberSpacing = userInputSource.NumberSpacing;
            MaxLength = userInputSource.MaxLength;
            UseTextBox = userInputSource.UseTextBox;
            TextBoxBounds = userInputSource.TextBoxBounds;
            UsePasswordChar = userInputSource.UsePasswordChar;
            UseAudio = userInputSource.UseAudio;
        }

        public override string ToString()
        {
            return "Numeric keypad";
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Returns a fresh copy of the base list without adding anything, so callers can
                // change it without touching the base result.
                return new List<ILevel>(base.DependentPersistentItems);
            }
        }
    }
}
