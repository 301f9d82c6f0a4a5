using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// This class is a container for a bunch of values.
	/// 
	/// The values are associated with a path in a multi-dimensional graph.
	/// The path might have turns that connect one dimension to another.
	/// 
	/// The values directly associated with the path are the "path values" that are set with 
	/// <see cref="SetPathValue"/> and read with <see cref="PathValue"/>.
	/// 
	/// Each turn in a path has two "path values" - one value for the source path and one for the destination
	/// path.
	/// 
	/// The directional turns have an additional "intersection value".  This value is set with
	/// <see cref="SetIntersectionValue"/> and read with <see cref="IntersectionValue"/>.
	/// </summary>
	public class Breadcrumb
	{
		public readonly string Name;

		#region Support Types

		/// <summary>
		/// Array indexes below rely on these values running 0..2, with Default at 0.
		/// </summary>
		public enum Direction { Default = 0, Forward, Backward }
		// Note that the indexes in the Direction enum are an asset of the implementation.
		// (They are not inherent to Breadcrumb except insomuch as Breadcumb's implementation relies on the specific
		// index values.  No client code relies on the values of the enum.  In fact, client code is better off not depending
		// on a particular value but instead relying on the names.

		private class IntersectionConnection
		{
			public readonly string FromPathName;
			public readonly string ToPathName;

			// This implementation is more flexible than it needs to be to allow for the case of path names that can be turned
			// at an intersection for which the path has no forward/backward direction.
			private 
				readonly string[,]
				_values = new string[Enum.GetValues(typeof(Direction)).Length, Enum.GetValues(typeof(Direction)).Length];

			public IntersectionConnection(string fromPathName, string toPathName)
			{
				FromPathName = fromPathName;
				ToPathName = toPathName;
			}

			public void SetValue(Direction from, Direction to, string value)
			{
				_values[(int)from, (int)to] = value;
			}

			public string Value(Direction from, Direction to)
			{
				return _values[(int)from, (int)to];
			}

			/// <summary>
			/// Falls back from the exact direction pair, to a Default destination direction, then
			/// to a Default source direction, then to Default for both, returning null only when
			/// all four are unset.
			/// </summary>
			public string ClosestValue(Direction from, Direction to)
			{
				string value = Value(from, to);
				if (value != null)
					return value;
				
				value = Value(from, Direction.Default);
				if (value != null)
					return value;
				
				value = Value(Direction.Default, to);
				if (value != null)
					return value;
				
				return Value(Direction.Default, Direction.Default);
			}

			/// <summary>
			/// A stored user-named path such as "Lobby" also matches the generated name "Path
			/// Lobby", compared ignoring case in the current culture.
			/// </summary>
			private static bool PathNamesMatch(string breadcrumbPathName, string testPathName)
			{
				// First check for exact match.
				if (string.Equals(breadcrumbPathName, testPathName, StringComparison.CurrentCultureIgnoreCase))
					return true;
				
				// If this breadcrumb's path name is a default-generated value, then don't check for a match
				// with the default path name prefix.  (That should be impossible since the only two ways to
				// generate a default path name are (1) using DefaultName and (2) using an wildcard "*".
				// In the case of a wildcard, there's no need to check for a "Path %n" match since an exact match
				// would already have been checked.)
				if (breadcrumbPathName.StartsWith(DefaultPathNamePrefix, StringComparison.CurrentCultureIgnoreCase))
					return false;
				
				// If we get here then this can only be a user-named path.
				// Check to see if the user-name value is the same as generated default path name.
				return string.Equals(
					DefaultPathNamePrefix + breadcrumbPathName, testPathName, StringComparison.CurrentCultureIgnoreCase
					);
			}
			
			public bool Matches(string fromPathName, string toPathName)
			{
				return PathNamesMatch(FromPathName, fromPathName) && PathNamesMatch(ToPathName, toPathName);
			}
		}

		#endregion

		public static readonly string DefaultPathNamePrefix = "Path ";
		public const string WildcardPathName = "*";

		private static Direction BoolToDir(bool isForward)
		{
			return isForward ? Direction.Forward : Direction.Backward;
		}

		#region Path Values

		private readonly string[] _pathValues = new string[Enum.GetValues(typeof(Direction)).Length];

		public Breadcrumb(string name) 
		{
			Name = name;
		}

		/// <summary>
		/// Sets the value associated with an entire one-dimensional path in this class.
		/// </summary>
		/// <remarks>
		/// Setting this value for a path applies to the entire path, regardless of how the route enters the path.
		/// If a value is set with a particular direction to a path, the value applies to all trips through the path
		/// regardless of how the route enters the path.
		/// 
		/// Generally speaking a path does not actually have a valid <see cref="Direction.Forward"/> or 
		/// <see cref="Direction.Backward"/> component when its value is set with this method.  The "direction"
		/// property for the path is, for completeness, an argument because the backing implementation for this class
		/// supports the ability for such a path to be iterated forward or backward.  However, this class has no
		/// way to detect a backward path that's given a forward <paramref name="dir"/> value.  Hence, it's best to pass
		/// values of <see cref="Direction.Default"/> for the <paramref name="dir"/> parameter of this method.
		/// </remarks>
		public void SetPathValue (Direction dir, string value)
		{
			_pathValues[(int)dir] = value;
		}
		
		public string PathValue (RoutePoint rp)
		{
			// A direction-specific value wins; otherwise the value stored under Default is used,
			// which may be null.
			string ret = _pathValues[(int)BoolToDir(rp.IsForward)];
			return (ret != null) ? ret : _pathValues[(int)Direction.Default];
		}

		#endregion Path Values

		private List<IntersectionConnection> _connections;

		private void EnsureConnectionsCreated()
		{
			if (_connections == null)
				_connections = new List<IntersectionConnection>();
		}

		private IntersectionConnection FindConnection (string fromPathName, string toPathName)
		{
			if (_connections == null)
				return null;

			return
				(from connection in _connections 
				 where connection.Matches(fromPathName, toPathName)
				 select connection).FirstOrDefault();
		}

		public void SetIntersectionValue (
			string fromPathName, Direction fromDir, string toPathName, Direction toDir, string value
			)
		{
			EnsureConnectionsCreated();
			
			// Reuses any connection whose names match, including the "Path " prefixed form, so a
			// second call overwrites one direction pair rather than adding a duplicate connection.
			IntersectionConnection connection = FindConnection(fromPathName, toPathName);
			if (connection == null)
			{
				connection = new IntersectionConnection(fromPathName, toPathName);
				_connections.Add(connection);
			}
			
			connection.SetValue(fromDir, toDir, value);
		}

		/// <summary>
		/// Candidates are collected from most to least specific: exact pair, from-path to any, any
		/// to to-path, then any to any.
		/// </summary>
		private List<IntersectionConnection> ClosestPairs (string fromPathName, string toPathName)
		{
			List<IntersectionConnection> ret = new List<IntersectionConnection>();
			
			IntersectionConnection c = FindConnection(fromPathName, toPathName);
			if (c != null)
				ret.Add(c);
			
			c = FindConnection(fromPathName, Breadcrumb.WildcardPathName);
			if (c != null)
				ret.Add(c);
			
			c = FindConnection(Breadcrumb.WildcardPathName, toPathName);
			if (c != null)
				ret.Add(c);
			
			c = FindConnection(Breadcrumb.WildcardPathName, Breadcrumb.WildcardPathName);
			if (c != null)
				ret.Add(c);
			
			return ret;
		}

		/// <summary>
		/// Queries for the most-specific intersection value that is one step away from the two given
		/// points.
		/// </summary>
		/// <returns>
		/// Returns <c>null</c> if no matching intersection value is found.
		/// </returns>
		public string IntersectionValue (RoutePoint fromPoint, RoutePoint toPoint)
		{
			// With no intersection values ever set, the result is always null.
			if (_connections == null)
				return null;

			Direction fromDir = BoolToDir(fromPoint.IsForward);
			Direction toDir = BoolToDir(toPoint.IsForward);

			// Check in order of most-specific to least-specific.
			foreach (
				IntersectionConnection connection 
				in ClosestPairs(fromPoint.PathName, toPoint.PathName)
				)
			{
				if (connection == null)
					continue;

				string value = connection.ClosestValue(fromDir, toDir);
				if (value != null)
					return value;
			}

			return null;
		}
	}
}
