using ContentManager.Util;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// Creates an immutable constraint definition for graph interdependent objects (points, edges, assets) to aid intersection-matching.
	/// </summary>
	/// <remarks>
	/// Values are floor number & zone id.
	/// </remarks>
	public class GraphKey : IGraphKey
	{
		#region Public properties

		/// <summary>
		/// Gets the floor index.
		/// </summary>
		/// <value>The floor index.</value>
		public int FloorIndex => _floorIndex;

		/// <summary>
		/// Gets the zone.
		/// </summary>
		/// <value>The zone.</value>
		public string Zone => _zone;

		#endregion

		#region Public methods

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphKey"/> class.
		/// </summary>
		/// <param name="igk">A IGraphKey to copy state from.</param>
		public GraphKey(IGraphKey igk)
		{
			_floorIndex = igk.FloorIndex;
			_zone = igk.Zone;
		}

		/// <summary>
		/// Gets a hash code for this instance.
		/// </summary>
		/// <returns>The hash code computed from the <see cref="FloorIndex"/> and <see cref="Zone"/> properties.</returns>
		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(FloorIndex, Zone);
		}

		/// <summary>
		/// This is the equals override, which simply calls <see cref="Matches(IGraphKey, IGraphKey)"/>.
		/// </summary>
		/// <param name="obj">The other object to compare this to.</param>
		/// <returns>Whether these two objects are equal, as calculated by <see cref="Matches(IGraphKey, IGraphKey)"/></returns>
		public override bool Equals(object obj)
		{
			// Any IGraphKey with the same floor and zone counts as equal, not only a GraphKey; the
			// hash uses the same two values.
			return Matches(this, obj as IGraphKey);
		}

		/// <summary>
		/// Reports whether two objects (each a "graph key") are on the same floor.
		/// </summary>
		/// <param name="gk1">GraphKey.</param>
		/// <param name="gk2">GraphKey.</param>
		/// <seealso cref="Matches(IGraphKey, IGraphKey)"/>
		public static bool IsSameFloor(IGraphKey gk1, IGraphKey gk2)
		{
			return gk1.FloorIndex == gk2.FloorIndex;
		}

		/// <summary>
		/// Reports whether two objects (each a "graph key") are in the same zone.
		/// </summary>
		/// <param name="gk1">GraphKey.</param>
		/// <param name="gk2">GraphKey.</param>
		/// <seealso cref="Matches(IGraphKey, IGraphKey)"/>
		public static bool IsSameZone(IGraphKey gk1, IGraphKey gk2)
		{
			// Throws when the first zone is null, unless StringsMatch is an extension method that
			// accepts null.
			return gk1.Zone.StringsMatch(gk2.Zone);
		}

		/// <summary>
		/// Reports whether two objects (each a "graph key") satisfy constraints on adjacent tangent points in a path.
		/// </summary>
		/// <remarks>
		/// Two keys match when both are null, or when they are on the same floor and in the same zone.
		/// This overload allows objects with additional properties (like <see cref="MapLocation"/> and <see cref="Asset"/>) to be
		/// compared without converting them to a <see cref="GraphKey"/> first.
		/// </remarks>
		/// <param name="gk1">GraphKey.</param>
		/// <param name="gk2">GraphKey.</param>
		public static bool Matches(IGraphKey gk1, IGraphKey gk2)
		{
			// A null key matches only another null, never a real key.
			if (gk1 == null || gk2 == null) { return gk1 == null && gk2 == null; }

			return IsSameFloor(gk1, gk2) && IsSameZone(gk1, gk2);
		}
		#endregion

		#region Private fields

		private readonly int _floorIndex;
		private readonly string _zone;

		#endregion
	}
}
