using System;
using System.Drawing;
using System.Xml.Serialization;
using JetBrains.Annotations;
using ContentManager.Util;
using Forms = ContentManager.Util.Forms;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Map location appearance.
    /// </summary>
    [Serializable]
    [PublicAPI]
    public class PointAppearance : BaseLevel, ICloneable
    {
        #region Fields needed to serialize to app data

        /// <summary>
        /// Colours are stored as text; new instances default to a cornflower blue interior and a
        /// black frame.
        /// </summary>
        string _colorHtml = Forms.ColorToText(Color.CornflowerBlue);
        bool _colorIsPathColor;
        MarkerShape _shape;
        int _size;
        string _frameColorHtml = Forms.ColorToText(Color.Black);
        int _frameThickness;

        #endregion

        /// <summary>
        /// Construct a new point appearance.
        /// </summary>
        public PointAppearance() { }

        /// <summary>
        /// Gets or sets marker point shape.
        /// </summary>
        /// <value>
        /// <see cref="MarkerShape"/>.
        /// </value>
        public virtual MarkerShape Shape
        {
            get { return _shape; }
            set { _shape = value; }
        }

        /// <summary>
        /// Gets or sets marker size, in pixels.
        /// </summary>
        /// <value>
        /// Marker size, in pixels.
        /// </value>
        public virtual int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// Keep a serializable representation of color for backward and forward
        /// compatibility. <see cref="Color"/> property value is serialized into
        /// this field.
        /// </summary>
        [UsedImplicitly]
        [XmlElement("Color")]
        public virtual string ColorHtml
        {
            get { return _colorHtml; }
            set { _colorHtml = value; }
        }

        /// <summary>
        /// Gets or sets marker interior color.
        /// </summary>
        /// <value>
        /// Interior color.
        /// </value>
        [UsedImplicitly]
        [XmlIgnore]
        public virtual Color Color
        {
            // Parsed again on every read, so stored text that cannot be read as a colour only
            // shows up when the colour is used.
            get { return Forms.ColorFromText(ColorHtml); }
            set { ColorHtml = Forms.ColorToText(value); }
        }

        /// <summary>
        /// Gets whether this appearances uses the path color.
        /// </summary>
        /// <value>
        /// <c>True</c> of symbol fill/interior color matches path color.
        /// </value>
        public virtual bool ColorIsPathColor
        {
            get { return _colorIsPathColor; }
            set { _colorIsPathColor = value; }
        }

        /// <summary>
        /// Keep a serializable representation of color for backward and forward
        /// compatibility. <see cref="FrameColor"/> property value is serialized into
        /// this field.
        /// </summary>
        [UsedImplicitly]
        [XmlElement("FrameColor")]
        public virtual string FrameColorHtml
        {
            get { return _frameColorHtml; }
            set { _frameColorHtml = value; }
        }

        /// <summary>
        /// Gets or sets marker frame color.
        /// </summary>
        /// <value>
        /// Frame color.
        /// </value>
        [UsedImplicitly]
        [XmlIgnore]
        public virtual Color FrameColor
        {
            get { return Forms.ColorFromText(FrameColorHtml); }
            set { FrameColorHtml = Forms.ColorToText(value); }
        }

        /// <summary>
        /// Gets or sets marker frame thickness, in pixels.
        /// </summary>
        /// <value>
        /// Thickness, in pixels.
        /// </value>
        public virtual int FrameThickness
        {
            get { return _frameThickness; }
            set { _frameThickness = value; }
        }

        /// <summary>
        /// Tests this Point Appearance instance for equivalence with another.
        /// </summary>
        /// <param name="obj">
        /// The other object being compared with this instance.
        /// </param>
        /// <returns>
        /// <c>True</c> if the other instance is equivalent to this one.
        /// <c>False</c> if the other instance is does not equal this one.
        /// </returns>
        public override bool Equals(object obj)
        {
            var that = obj as PointAppearance;
            if (that == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares the parsed colours rather than the stored text, so two text spellings of
            // the same colour count as equal.
            return (Color == that.Color)
                   && (ColorIsPathColor == that.ColorIsPathColor)
                   && (FrameColor == that.FrameColor)
                   && (FrameThickness == that.FrameThickness)
                   && (Shape == that.Shape)
                   && (Size == that.Size);
        }

        /// <summary>
        /// Computes a hash code for this instance.
        /// </summary>
        /// <returns>
        /// The hash code value for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(Color,
                                          ColorIsPathColor,
                                          FrameColor,
                                          FrameThickness,
                                          Shape,
                                          Size);
        }

        /// <summary>
        /// Assign all property values from another source instance.
        /// </summary>
        /// <param name="source">
        /// An object instance to copy property values from.
        /// </param>
        public override void Assign(object source)
        {
            if (ReferenceEquals(this, source)) return;
            
            base.Assign(source);

            var that = (PointAppearance) source;
            // Goes through the Color properties, so the colour text is rewritten in its normalized
            // form instead of being copied as stored.
            Color = that.Color;
            ColorIsPathColor = that.ColorIsPathColor;
            FrameColor = that.FrameColor;
            FrameThickness = that.FrameThickness;
            Shape = that.Shape;
            Size = that.Size;
        }
    }
}
