/*
 * Three-part cost of a route: a floating weight plus floor and zone counts. Instances are
 * immutable and add component by component. Zero and MaxValue are shared instances.
 */
namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// Encapsulates the cost of a route.
	/// </summary>
	public class Cost
	{
		/// <summary>
		/// The identity for +: adding it leaves each component unchanged.
		/// </summary>
		public static readonly Cost Zero = new Cost (0, 0, 0);

		/// <summary>
		/// Approximates the maximum possible Cost value.
		/// </summary>
		public static readonly Cost MaxValue = new Cost (double.MaxValue, int.MaxValue, int.MaxValue);

		private readonly double _weight;
		private readonly int _floorMagnitude;
		private readonly int _zoneMagnitude;
		
		public Cost (double weight, int floorMagnitude, int zoneMagnitude)
		{
			_weight = weight;
			_floorMagnitude = floorMagnitude;
			_zoneMagnitude = zoneMagnitude;
		}
		
		public double Weight	
		{
			get { return _weight; }
		}
		
		public int FloorMagnitude
		{
			get { return _floorMagnitude; }
		}
		
		public int ZoneMagnitude
		{
			get { return _zoneMagnitude; }
		}
		
		public static Cost operator + (Cost x, Cost y)
		{
			// Returns a new instance; a null operand throws NullReferenceException.
			return new Cost(x.Weight + y.Weight, x.FloorMagnitude + y.FloorMagnitude, x.ZoneMagnitude + y.ZoneMagnitude);
		}
	}
}
