using Microsoft.Xna.Framework;

namespace RENRORIX.Component.Odometer
{
	/// <summary>
	/// A rolling number display whose value animates toward a target, or jumps there.
	/// </summary>
	public interface IOdometerControl
	{
		/// <summary>
		/// Make the background opaque.
		/// </summary>
		/// <value><c>true</c> if background on; otherwise, <c>false</c>.</value>
		bool BackgroundOn
		{
			get;
			set;
		}

		/// <summary>
		/// The color of the background.
		/// </summary>
		/// <value>The color of the background.</value>
		Color BackgroundColor
		{
			get;
			set;
		}

		/// <summary>
		/// Set the value to the target value.
		/// </summary>
		/// <param name="value">Value.</param>
		void RollToValue(ulong value);

		/// <summary>
		/// Will cause the value to immediately display. No animation.
		/// Useful for just displaying resumes.
		/// </summary>
		/// <param name="value">Value to snap to.</param>
		void SnapToValue(ulong value);

		/// <summary>
		/// Are the numbers after the decimal place displayed.
		/// </summary>
		/// <value><c>true</c> if display fractionals; otherwise, <c>false</c>.</value>
		bool DisplayFractionals
		{
			get;
			set;
		}

		/// <summary>
		/// This should be false unless you're seriously wanting to display fractional money. 
		/// This is a lame rule that few people use.
		/// </summary>
		/// <value><c>true</c> if increment fractionals; otherwise, <c>false</c>.</value>
		bool IncrementFractionals
		{
			get;
			set;
		}

		/// <summary>
		/// If the difference between the current value and the target value is equal or
		/// less (in absolute terms) than this value, then the control will automatically
		/// jump to the target value rather than animate.
		/// You would typically want this number quite small: this in most cases makes the
		/// movement of the value look nicer, but in some cases you'd want to set this value
		/// to something quite large to create a funky effect where the odometer would jump
		/// a lot and only start animating the value once it becomes less than the snap threshold.
		/// If you don't want the odometer to be snapping, set this value to 0.
		/// </summary>
		/// <value>The snap threshold.</value>
		ulong SnapThreshold
		{
			get;
			set;
		}

		/// <summary>
		/// This determines the animation max possible speed. The higher the value, the
		/// faster the odometer rolls or coasts. This will have effects at the beginning of
		/// rolling, while the odometer accelerates to the MaxVelocity and at the beginning
		/// of a coast, when it is at the MaxVelocity and starts to slow down because of friction.
		/// This is essentially determines how 'fast' in pixels the odometer resets at the beginning
		/// of each successive number. You'll need to play with these settings. The higher the values
		/// you choose, the faster the odometer will seem to roll up.
		/// </summary>
		/// <value>The max velocity.</value>
		float MaxVelocity
		{
			get;
			set;
		}

		/// <summary>
		/// Mind these two values.
		/// Make sure that their ratio is low enough so that the odometer doesn't quite initially.
		/// This value specifies how fast the odometer will accelerate from stop as the movement
		/// begins to MaxVelocity.
		/// What will happen if you would choose too low MaximumAcceleration related to the MaximumVelocity
		/// is that the odometer will animate for too long: because of too slow acceleration or because the
		/// acceleration is proportionately cut off by friction, the odometer will start visibly rolling up
		/// to the rolling speed actually too late.
		/// </summary>
		/// <value>The max acceleration.</value>
		float MaxAcceleration
		{
			get;
			set;
		}

		/// <summary>
		/// Number of digits reserved for the displayed value.
		/// </summary>
		/// <value>The optimum digits.</value>
		byte OptimumDigits
		{
			get;
			set;
		}

		/// <summary>
		/// Display leading zeros in the text value.
		/// </summary>
		/// <value><c>true</c> if show leading zeros; otherwise, <c>false</c>.</value>
		bool ShowLeadingZeros
		{
			get;
			set;
		}

		/// <summary>
		/// The position of the odometer control on the screen.
		/// </summary>
		/// <value>The position.</value>
		Vector2 Position
		{
			get;
		}

		/// <summary>
		/// The width of the odometer control in pixels.
		/// </summary>
		/// <value>The width.</value>
		int Width
		{
			get;
			set;
		}

		/// <summary>
		/// The height of the odometer control in pixels.
		/// </summary>
		/// <value>The height.</value>
		int Height
		{
			get;
			set;
		}

		/// <summary>
		/// Display the seperator symbol in the text. Example 1,000,000 vs. 1000000.
		/// </summary>
		/// <value><c>true</c> if display seperators; otherwise, <c>false</c>.</value>
		bool DisplaySeperators
		{
			get;
			set;
		}

		/// <summary>
		/// Display the currency symbol in the text. "$1.53"
		/// </summary>
		/// <value><c>true</c> if display currency symbol; otherwise, <c>false</c>.</value>
		bool DisplayCurrencySymbol
		{
			get;
			set;
		}

		/// <summary>
		/// Put the currency symbol behind the value.  This is for European use.
		/// </summary>
		/// <value><c>true</c> if trailing currency symbol; otherwise, <c>false</c>.</value>
		bool TrailingCurrencySymbol
		{
			get;
			set;
		}

		/// <summary>
		/// The value currently returned by the odometer control.
		/// </summary>
		/// <value>The current value.</value>
		ulong CurrentValue
		{
			get;
		}

		/// <summary>
		/// The final animated value.
		/// </summary>
		/// <value>The final value.</value>
		ulong FinalValue
		{
			get;
		}
	}
}
