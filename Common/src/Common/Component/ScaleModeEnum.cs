using Microsoft.Xna.Framework;

namespace Common.Component
{
    /// <summary>
    /// How a drawing is placed relative to its target rectangle.
    /// </summary>
    public enum ScaleModeEnum
    {
		/// <summary>
		/// Display the drawing as-is. No scaling, no rotation.
		/// </summary>
		None,

		/// <summary>
		/// Center the drawing on the coordinate specified. No scaling, no rotation.
		/// </summary>
		Center,

		/// <summary>
		/// Scale the drawing to fit the coordinates while maintaining proportions of sizes.
		/// </summary>
		FillProportionate,

		/// <summary>
		/// Scale the drawing to fit the coordinates without regard to maintaining proportions.
		/// </summary>
		FillNonProportionate,

		/// <summary>
		/// This is for use with images. Scale the drawing to fit the coordinates while maintaining x-y proportions 
		/// but from the top left hand corner not the center.
		/// </summary>
		FillProportionateTopLeft,

		/// <summary>
		/// Scale the drawing to fit the coordinates while maintaining proportions of sizes. Fractional scales will be clipped for 
		/// a cleaner look at the expense of white space.
		/// </summary>
		ClipProportionate,

		/// <summary>
		/// Scale mode names of child script engines and live data fields. They are compared by name
		/// (Enum.GetName), so each keeps a value of its own.
		/// </summary>
		CropToFill,
		Stretch,
		ScaleToFill,
		NativeSize,
		Fit,
		FitNoEnlarge,
		File,
    }
}
