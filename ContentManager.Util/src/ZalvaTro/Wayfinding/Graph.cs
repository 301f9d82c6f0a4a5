/*
 * Builds a routable network from floor-plan paths and finds least-cost routes over it. The
 * constructor finds where pairs of paths on the same floor and zone cross, copies annotation
 * variables onto those crossing points, and splits each path into edges at the crossings. It then
 * attaches each egress to its nearest segment and links egresses that share an egress id but whose
 * locations differ in floor or zone. Route works on copies of the edge and vertex lists, splices
 * the start and end points in the same way egresses are spliced in, and runs Dijkstra's algorithm
 * with a caller-supplied cost comparer. Intersection refs hold indices into the path list, so that
 * list's order must stay fixed once built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	public class Graph
	{
		/// <summary>
		/// Filled only during construction. Route copies this list before splicing in its
		/// endpoints, so one query leaves nothing behind for the next.
		/// </summary>
		private readonly List<Edge> _edges = new List<Edge>();
		/// <summary>
		/// Holds path start and end points, every intersection vertex, and each attached egress
		/// with its snap point; seeds the Dijkstra cost table.
		/// </summary>
		private readonly List<MapLocation> _vertices = new List<MapLocation>();
		private readonly ICostCalculator _costCalculator;

		public Graph(IEnumerable<Path> paths, ICostCalculator costCalculator, IEnumerable<IntersectionRef> annotatedIntersections, IEnumerable<Asset> egresses)
		{
			if (paths == null) { throw new ArgumentNullException("paths"); }
			if (costCalculator == null) { throw new ArgumentNullException("costCalculator"); }

			_costCalculator = costCalculator;
			// Materialized once because intersection refs store indices into this list.
			_paths = paths.ToList();
			// Must run before annotation and edge building, since both read the computed refs.
			_intersectionRefs = ComputeIntersections(_paths);

			if (annotatedIntersections != null) {
				// Runs before edges are built, so the copied variables land on the same vertex
				// objects that the edges will contain.
				AnnotateIntersections(annotatedIntersections);
			}

			// Copy egresses
			var es = new List<Asset>();
			if (egresses != null) { es.AddRange(egresses); }

			// Egresses are attached only after the path edges exist, because AddPointToGraph snaps
			// to the nearest existing segment.
			ComputeEdgesAndVertices();

			for (var i = 0; i < es.Count; ++i)
			{
				var e1 = es[i];
				IList<MapLocation> newVertices;
				// Each egress is spliced in before the next is searched for, so a later egress can
				// snap onto an edge made for an earlier one. An egress with no edge on its floor
				// and zone adds no vertex but can still get egress-to-egress edges.
				AddPointToGraph(e1.Location, e1.EgressId, _edges, out newVertices);
				_vertices.AddRange(newVertices);

				// Each pair is checked once (j > i); the ids are sorted before joining so the edge
				// name is the same whichever egress comes first.
				for (var j = i + 1; j < es.Count; ++j) {
					var e2 = es[j];
					if (CanConnect(e1, e2)) {
						var pathName = string.Join("-", new[] { e1.EgressId, e2.EgressId }.OrderBy(x => x));
						var edge = new Edge(e1.Location, e2.Location, pathName);
						_edges.Add(edge);
					}
				}
			}
		}

		public IEnumerable<IntersectionRef> IntersectionRefs => _intersectionRefs;

		private void AnnotateIntersections(IEnumerable<IntersectionRef> annotatedIntersections)
		{
			// Copied so that matched annotations can be removed without touching the caller's
			// sequence.
			var aintersections = annotatedIntersections.ToList();

			foreach (var iref in _intersectionRefs) {
				// Find an annotated intersection with the same paths, preferring the closest match.
				var airef = ClosestMatchingIntersection(iref, aintersections);
				if (airef != null) {
					iref.Vertex.Variables = airef.Vertex.Variables;
					aintersections.Remove(airef); // Annotation should be applied only once
				}
			}
		}

		/// <summary>
		/// Returns the candidate with the same path and segment pair (in either order), on the same
		/// floor and zone, whose vertex is nearest the source's, or null. Squared distances keep
		/// the ordering without a square root, and ties keep the earlier candidate.
		/// </summary>
		private IntersectionRef ClosestMatchingIntersection(IntersectionRef source, List<IntersectionRef> candidates)
		{
			IntersectionRef closest = null;
			var shortestDistance2 = double.MaxValue;
			var matches = candidates.Where(candidate => IsIntersectionMatch(candidate, source));
			foreach (var candidate in matches) {
				var distance2 = Distance2(candidate.Vertex.Position, source.Vertex.Position); // the closest to the intersection
				if (distance2 < shortestDistance2) {
					closest = candidate;
					shortestDistance2 = distance2;
				}
			}
			return closest;
		}

		private bool IsIntersectionMatch(IntersectionRef intersection1, IntersectionRef intersection2)
		{
			return intersection1.PathsAndSegmentsMatch(intersection2) && intersection1.Vertex.IsSameFloorAndZone(intersection2.Vertex);
		}

		/// <summary>
		/// Squared Euclidean distance; for example, (0,0) to (3,4) gives 25.
		/// </summary>
		private static double Distance2(PointD p1, PointD p2)
		{
			var dx = p2.X - p1.X;
			var dy = p2.Y - p1.Y;
			return (dx * dx) + (dy * dy);
		}

		/// <summary>
		/// Snaps p to the nearest point on any non-transverse edge on p's floor and zone.
		/// newVertices receives p and, when an edge is split, the snap point, for the caller to add
		/// to its vertex list.
		/// </summary>
		private void AddPointToGraph(MapLocation p, string pName, IList<Edge> edges, out IList<MapLocation> newVertices)
		{
			// remove old edge & create new edges
			// (p1, p) and (p1, old1) and (p1, old2),
			// where p1 is the nearest point on segment(old1, old2) to p

			newVertices = new List<MapLocation>();
			int i1, i2;
			Edge e;
			MapLocation np;
			SegmentPointType npType;
			FindNearestSegment(edges, p, out e, out i1, out i2, out np, out npType);
			// With no candidate edge, p stays unattached and newVertices stays empty, so a route
			// from or to p comes back null.
			if (e == null) { return; }

			newVertices.Add(p);

			// The snap point is an end vertex, so the edge stays whole and p hangs off it by one
			// edge that carries the same path name.
			if (np == e.FromVertex || np == e.ToVertex)
			{
				// no subdivide needed; just add 1 edge from p to np
				Edge e1;
				if (np == e.FromVertex) {
					e1 = new Edge(p, np, e.PathName);
				}
				else {
					e1 = new Edge(np, p, e.PathName);
				}
				
				edges.Add(e1);
			}
			else
			{
				// subdivide existing segment and create 2 new edges
				var e1 = new Edge(np, p, e.PathName);
				edges.Add(e1);
				// The old edge is replaced by its split parts so that np becomes a vertex shared
				// with the new edge to p.
				edges.Remove(e);
				newVertices.Add(np);
				Edge[] parts;

				// P1 or P2 splits the edge at point index i1 or i2; otherwise the edge is split
				// between those indices at np.
				if (npType == SegmentPointType.P1) {
					parts = e.Split(i1);
				}
				else if (npType == SegmentPointType.P2) {
					parts = e.Split(i2);
				}
				else {
					parts = e.Split(i1, i2, np);
				}

				foreach (var part in parts) {
					edges.Add(part);
				}
			}
		}

		/// <summary>
		/// Scans every consecutive point pair of every candidate edge and keeps the strictly
		/// smallest distance, so ties go to the first pair found. Floor and zone are tested against
		/// each edge's from vertex only.
		/// </summary>
		private static void FindNearestSegment(IEnumerable<Edge> edges, MapLocation p, out Edge edge, out int sourcePointIndex1, out int sourcePointIndex2, out MapLocation nearestPoint, out SegmentPointType nearestPointType)
		{
			var minDistance = double.MaxValue;
			edge = null;
			sourcePointIndex1 = -1;
			sourcePointIndex2 = -1;
			nearestPoint = null;
			nearestPointType = SegmentPointType.Between;
			foreach (var e in edges)
			{
				if (e.IsTransverse) { continue; } // Skip transverse edges

				if (!e.FromVertex.IsSameFloorAndZone(p)) { continue; } // Don't consider edges on different floors

				for (var i = 1; i < e.PointCount; ++i) {
					var p1 = e.PointAt(i - 1);
					var p2 = e.PointAt(i);
					var segment = new Segment(p1, p2);
					MapLocation np;
					SegmentPointType nptype;
					var newMinDistance = segment.Distance(p.Position, out np, out nptype);
					if (newMinDistance < minDistance) {
						minDistance = newMinDistance;
						edge = e;
						sourcePointIndex1 = (i - 1);
						sourcePointIndex2 = i;
						nearestPoint = np;
						nearestPointType = nptype;
					}
				}
			}

			// The snap point takes p's floor and zone so that it passes later floor and zone
			// checks against p.
			if (nearestPoint != null) {
				nearestPoint.FloorIndex = p.FloorIndex;
				nearestPoint.Zone = p.Zone;
			}
		}

		/// <summary>
		/// Egresses connect only when both ids are non-empty, equal ignoring case, and their
		/// locations differ in floor or zone. Two egresses with one id on the same floor and zone
		/// get no direct edge.
		/// </summary>
		private static bool CanConnect(Asset e1, Asset e2)
		{
			return !string.IsNullOrEmpty(e1.EgressId)
			       && !string.IsNullOrEmpty(e2.EgressId)
			       && string.Equals(e1.EgressId, e2.EgressId, StringComparison.CurrentCultureIgnoreCase)
			       && !GraphKey.Matches(e1.Location, e2.Location); // can't connect nodes that are in the same place
		}

		/// <summary>
		/// Walks each path's segments in order and cuts an edge at each intersection on a segment,
		/// nearest to the segment start first. Each edge keeps the intermediate path points, so it
		/// is a polyline from one vertex to the next.
		/// </summary>
		private void ComputeEdgesAndVertices()
		{
			for (var pi = 0; pi < _paths.Count; ++pi) {
				var path = _paths[pi];
				if (path.Segments.Length == 0) { continue; } // Skip empty paths

				var thisPoint = path.Segments[0].P1;
				_vertices.Add(thisPoint);

				var lastPoint = thisPoint;
				var points = new List<MapLocation> { lastPoint };
				for (var si = 0; si < path.Segments.Length; ++si) {
					var intersectionRefs = FindIntersections(pi, si);
					foreach (var iref in intersectionRefs) {
						// An intersection exactly on the current edge start would produce a
						// zero-length edge, so it is skipped.
						if (iref.Vertex.Position == lastPoint.Position)
						{
							Logging.Warn("Wayfinder: An intersection and path point are at the same location ("
							             + iref.Vertex + "). This configuration is not recommended, as a route passing"
							             + " through this location can only use annotations from one of the points. Consider"
							             + " editing the path so that none of its nodes lie exactly on an intersection.");
							continue;
						}

						points.Add(iref.Vertex);
						var edge = new Edge(points, path.Name);
						_edges.Add(edge);
						thisPoint = iref.Vertex;
						lastPoint = thisPoint;
						points = new List<MapLocation> { lastPoint };
					}

					lastPoint = path.Segments[si].P2;
					points.Add(lastPoint);
				}

				lastPoint = path.Segments[path.Segments.Length - 1].P2;
				_vertices.Add(lastPoint);
				// Drops a trailing zero-length edge. For example, when the last intersection sits
				// on the path's final point, points is [intersection, end] at one position.
				if (lastPoint.Position != thisPoint.Position || points.Count > 2) {
					var edge = new Edge(points, path.Name);
					_edges.Add(edge);
				}
			}

			// Add all intersections (in case an intersection lies between two paths which do not meet each other)
			foreach (var intersectionRef in _intersectionRefs) {
				_vertices.Add(intersectionRef.Vertex);
			}
		}

		private readonly List<Path> _paths;

		private readonly IntersectionRef[] _intersectionRefs;

		/// <summary>
		/// Tests every segment pair of every pair of paths on the same floor and zone. A crossing
		/// yields one ref, and an overlap yields two refs with the same indices, one for each point
		/// Segment.Intersection returns.
		/// </summary>
		private static IntersectionRef[] ComputeIntersections(IList<Path> paths)
		{
			var intersectionRefs = new List<IntersectionRef>();

			for (var pi1 = 0; pi1 < paths.Count - 1; pi1++) {
				var path1 = paths[pi1];
				for (var pi2 = pi1 + 1; pi2 < paths.Count; pi2++) {
					var path2 = paths[pi2];

					if (!GraphKey.Matches(path1, path2)) { continue; }

					for (var si1 = 0; si1 < path1.Segments.Length; si1++) {
						var segment1 = path1.Segments[si1];
						for (var si2 = 0; si2 < path2.Segments.Length; si2++) {
							var segment2 = path2.Segments[si2];
							MapLocation intersection1, intersection2;
							var t = Segment.Intersection(segment1, segment2, out intersection1, out intersection2);
							if (t == IntersectionType.Point) {
								var intersectionRef = new IntersectionRef(intersection1, pi1, si1, pi2, si2);
								intersectionRefs.Add(intersectionRef);
							}
							else if (t == IntersectionType.Overlap) {
								intersectionRefs.Add(new IntersectionRef(intersection1, pi1, si1, pi2, si2));
								intersectionRefs.Add(new IntersectionRef(intersection2, pi1, si1, pi2, si2));
							}
						}
					}
				}
			}

			return intersectionRefs.ToArray();
		}

		/// <summary>
		/// Sorts by squared distance from the segment start. For example, with start (0,0),
		/// vertices at (3,4) and (1,1) compare as 25 and 2, so (1,1) comes first.
		/// </summary>
		private List<IntersectionRef> FindIntersections(int pathIndex, int segmentIndex)
		{
			var result = _intersectionRefs.Where(x => x.Contains(pathIndex, segmentIndex)).ToList();
			var path = _paths[pathIndex];
			var segment = path.Segments[segmentIndex];
			result.Sort((i1, i2) => {
				var start = segment.P1;
				var dp1 = new PointD(i1.Vertex.X - start.X, i1.Vertex.Y - start.Y);
				var dp2 = new PointD(i2.Vertex.X - start.X, i2.Vertex.Y - start.Y);
				var dp1LengthSquared = (dp1.X * dp1.X) + (dp1.Y * dp1.Y);
				var dp2LengthSquared = (dp2.X * dp2.X) + (dp2.Y * dp2.Y);
				if (dp1LengthSquared < dp2LengthSquared) { return -1; }
				return dp1LengthSquared == dp2LengthSquared ? 0 : 1;
			});

			return result;
		}

		/// <summary>
		/// Works on copies so the graph stays reusable. Returns null when either endpoint cannot be
		/// attached or the destination is unreachable.
		/// </summary>
		public Route Route(MapLocation from, MapLocation to, IComparer<Cost> costComparer)
		{
			var edges = new List<Edge>(_edges);
			var vertices = new List<MapLocation>(_vertices);

			var points = new[] { from, to };
			foreach (var p in points) {
				IList<MapLocation> newVertices;
				var pName = (p == from) ? "from" : "to";
				AddPointToGraph(p, pName, edges, out newVertices);
				vertices.AddRange(newVertices);
			}

			return Route(edges, vertices, from, to, costComparer);
		}

		/// <summary>
		/// Dijkstra's algorithm with a linear scan for the minimum. It stops when the destination
		/// is selected, or when MinCost finds no unvisited vertex below Cost.MaxValue, in which
		/// case route stays null. MapLocation overrides Equals and GetHashCode, so locations at the
		/// same place with equal variables share one entry in costs and previous.
		/// </summary>
		private Route Route(IEnumerable<Edge> edges, IList<MapLocation> vertices, MapLocation fromVertex, MapLocation toVertex, IComparer<Cost> costComparer)
		{
			var costs = new Dictionary<MapLocation, Cost>(vertices.Count);
			var previous = new Dictionary<MapLocation, MapLocation>(vertices.Count);

			foreach (var v in vertices) {
				costs[v] = Cost.MaxValue;
				previous[v] = null;
			}
			costs[fromVertex] = Cost.Zero;

			var unvisited = new List<MapLocation>(vertices);
			var neighbors = new List<Edge>();
			Route route = null;
			while (unvisited.Count > 0) {
				var v = MinCost(unvisited, costs, costComparer);
				if (v == null) { break; }

				if (v == toVertex) {
					route = AssembleRoute(edges, previous, v);
					break;
				}

				unvisited.Remove(v);
				// Only unvisited neighbours are relaxed; vertices already removed keep their
				// settled cost.
				FindNeighbors(edges, v, unvisited, neighbors);
				foreach (var e in neighbors) {
					var cost = costs[v] + e.Cost(_costCalculator);
					// Edges are traversed in either direction, so the neighbour is whichever end
					// is not v.
					var u = (e.FromVertex == v) ? e.ToVertex : e.FromVertex;
					if (costComparer.Compare(cost, costs[u]) < 0) {
						costs[u] = cost;
						previous[u] = v;
					}
				}
			}

			return route;
		}

		/// <summary>
		/// Follows predecessor links from the destination back to the source, whose predecessor is
		/// null, then reverses the list. For each consecutive pair it finds an edge with those
		/// vertices, falling back to one whose vertices are in the same place, and emits its points
		/// in travel order.
		/// </summary>
		private Route AssembleRoute(IEnumerable<Edge> edges, Dictionary<MapLocation, MapLocation> previous, MapLocation u)
		{
			var vertices = new List<MapLocation>(previous.Keys.Count);
			while (previous[u] != null) {
				vertices.Add(u);
				u = previous[u];
			}
			vertices.Add(u);
			vertices.Reverse();

			var edgesSequence = new Edge[vertices.Count - 1];
			var routePoints = new List<RoutePoint>();
			for (var i = 1; i < vertices.Count; ++i) {
				var src = vertices[i - 1];
				var dest = vertices[i];
				var edge = edges.FirstOrDefault(e => e.HasVertices(src, dest));
				if (edge == null) {
					edge = edges.FirstOrDefault(e => e.HasVerticesInSamePlace(src, dest));
					if (edge == null) {
						Logging.Warn("Wayfinder: Could not find an edge from vertices (" + src + ") and (" + dest + "). Check floor and zone of input data.");
						continue;
					}
				}
				edgesSequence[i - 1] = edge;
				var isForward = (edge.FromVertex == src);
				// Only the first and last points of an edge are marked as vertices. j is counted
				// before any reversal, which keeps the ends at the ends.
				IEnumerable<RoutePoint> ps = edge.Points.Select((p, j) => new RoutePoint(location: p, isForward: isForward, isVertex: (j == 0 || j == edge.PointCount - 1), pathName: edge.PathName));
				if (!isForward) {
					ps = ps.Reverse();
				}
				if (i > 1) {
					ps = ps.Skip(1); // Skip first point -- it's already been added by the edge segment from the previous vertex.
				}

				routePoints.AddRange(ps);
			}

			return new Route(vertices.ToArray(), edgesSequence, routePoints.ToArray(), _costCalculator);
		}

		private static void FindNeighbors(IEnumerable<Edge> edges, MapLocation v, List<MapLocation> candidates, List<Edge> result)
		{
			result.Clear();
			foreach (var e in edges) {
				if (e.FromVertex == v) {
					if (candidates.Contains(e.ToVertex)) {
						result.Add(e);
					}
				}
				else if (e.ToVertex == v) {
					if (candidates.Contains(e.FromVertex)) {
						result.Add(e);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first candidate with the strictly lowest cost, or null when every cost is at
		/// least Cost.MaxValue.
		/// </summary>
		private static MapLocation MinCost(List<MapLocation> candidates, Dictionary<MapLocation, Cost> costs, IComparer<Cost> costComparer)
		{
			MapLocation closestP = null;
			var minCost = Cost.MaxValue;
			foreach (var p in candidates) {
				if (costComparer.Compare(costs[p], minCost) < 0) {
					closestP = p;
					minCost = costs[p];
				}
			}

			return closestP;
		}
	}
}
