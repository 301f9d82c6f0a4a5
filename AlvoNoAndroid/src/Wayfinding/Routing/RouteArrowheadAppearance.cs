using System.Drawing;

namespace AlvoNo.Wayfinding.Routing
{
    /// <summary>
    /// Provides the visual appearance of an <see cref="RouteArrowheadComponent"/> of a <see cref="WayfindingRoutePath"/>.
    /// </summary>
    public class RouteArrowheadAppearance : RouteComponentAppearance
    {
        #region Constants

        /// <summary>
        /// The ratio of the width of the arrowhead versus the <see cref="WayfindingRoutePath.PathThickness"/>.
        /// </summary>
        private const float WidthToPathThicknessRatio = 4f;

        /// <summary>
        /// The ratio of the height of the arrowhead versus the <see cref="WayfindingRoutePath.PathThickness"/>.
        /// </summary>
        private const float HeightToPathThicknessRatio = 3f;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the width in pixels of the arrowhead.
        /// <para>May be overridden by <see cref="WayfindingRoutePath.PathThickness"/>.</para>
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// Gets or sets the height in pixels of the arrowhead.
        /// <para>May be overridden by <see cref="WayfindingRoutePath.PathThickness"/>.</para>
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the arrowhead will render open-ended. False means it will render closed.
        /// </summary>
        public bool Open { get; set; }

        /// <summary>
        /// Gets or sets the thickness in pixels of the frame of the arrowhead. Zero means no frame will be drawn.
        /// <para>Will be resized, with <see cref="Height"/> and <see cref="Width"/>, based on <see cref="WayfindingRoutePath.PathThickness"/>.</para>
        /// </summary>
        public float FrameThickness { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the Width and Height ratio <see cref="SizeF"/> to be used with a <see cref="WayfindingRoutePath.PathThickness"/>.
        /// </summary>
        /// <param name="pathThickness">The <see cref="WayfindingRoutePath.PathThickness"/> for which to get the <see cref="SizeF"/> associated with the <see cref="WidthToPathThicknessRatio"/>
        /// and <see cref="HeightToPathThicknessRatio"/> ratios.</param>
        /// <returns>The <see cref="SizeF"/> containing Width and Height values that are proportional to the <paramref name="pathThickness"/>, based
        /// on the <see cref="WidthToPathThicknessRatio"/> and <see cref="HeightToPathThicknessRatio"/> ratios.</returns>
        public static SizeF GetSizeBasedOnPathThickness(float pathThickness)
        {
            // Width is four times and height three times the path thickness, so a path thickness
            // of 5 gives a 20 by 15 arrowhead. Zero thickness gives a zero size, and negative
            // thickness gives a negative size.
            return new SizeF(WidthToPathThicknessRatio * pathThickness, HeightToPathThicknessRatio * pathThickness);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Only other arrowhead appearances can compare equal, so a base appearance or an elbow
            // appearance with the same colour is never equal to this one.
            RouteArrowheadAppearance other = obj as RouteArrowheadAppearance;
            if (other == null)
            {
                return false;
            }
            // The == here compares references, because the class does not overload the operator,
            // so this is the identity shortcut and not a recursive call to Equals.
            if (this == other)
            {
                return true;
            }

            // The fields are compared with float.Equals, so NaN equals NaN. Base.Equals adds the
            // Color check, which keeps the shared colour part of the comparison.
            return Width.Equals(other.Width) && Height.Equals(other.Height) &&
                   Open == other.Open && FrameThickness.Equals(other.FrameThickness) &&
                   base.Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The base hash covers Color, and combining it with the data hash keeps GetHashCode
            // consistent with Equals, which also compares colour.
            int appearanceHashCode = base.GetHashCode();
            int dataHashCode = ContentManager.Util.HashHelper.GetHashCode<object>(Width, Height, Open, FrameThickness);

            return ContentManager.Util.HashHelper.GetHashCode(appearanceHashCode, dataHashCode);
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // Color is assigned explicitly because it lives in the base class. Any new property
            // has to be added both here and to Equals and GetHashCode.
            return new RouteArrowheadAppearance
            {
                Color = Color,
                Width = Width,
                Height = Height,
                Open = Open,
                FrameThickness = FrameThickness
            };
        }

        #endregion
    }
}
