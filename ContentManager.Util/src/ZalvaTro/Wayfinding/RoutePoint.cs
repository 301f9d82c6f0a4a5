/*
 * Represents one point on a route: a MapLocation plus direction, vertex flag and path name, with
 * breadcrumbs parsed once in the constructor from the location's Variables. Each variable key is
 * split on commas: one part is a path breadcrumb, three parts are an intersection breadcrumb
 * (name, from token, to token), and any other count is logged and skipped. A token ending in + or
 * - carries a forward or backward direction, and all keys naming the same breadcrumb feed one
 * Breadcrumb object. Equality ignores IsVertex and the breadcrumbs.
 */
using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;

namespace ZalvaTro.Wayfinding {
    public class RoutePoint : IGraphKey {
        public RoutePoint(MapLocation location, bool isForward, bool isVertex, string pathName) {
            Location = location;
            IsForward = isForward;
            IsVertex = isVertex;
            PathName = pathName;
            // Must run after Location is assigned, because parsing reads Location.Variables.
            _breadcrumbs = CalculateBreadcrumbs();
        }

        public readonly MapLocation Location;

        /// <summary>
        /// Null, not empty, when the location has no Variables, so callers must check before
        /// enumerating.
        /// </summary>
        public IEnumerable<Breadcrumb> Breadcrumbs {
            get { return _breadcrumbs; }
        }

        public readonly  bool IsForward;

        //True if point represents a 'vertex' in a path (returns vertices of POIs).
        //False if point was created in 'Route.Extract' method for routing purposes.
        public readonly  bool IsVertex;

        public readonly string PathName;

        /// <summary>
        /// IsVertex is not compared, so a vertex point and a routing point with the same location,
        /// direction and path name are equal; Route's join relies on Equals to drop a shared
        /// junction point.
        /// </summary>
        public override bool Equals(object obj) {
            if (this == obj) return true;
            RoutePoint rp = obj as RoutePoint;
            return null != rp &&
                   Location.Equals(rp.Location) &&
                   IsForward == rp.IsForward &&
                   PathName.Equals(rp.PathName);
        }

        public override int GetHashCode() {
            return HashHelper.GetHashCode(Location, IsForward, PathName);
        }

        public override string ToString() {
            // Example: a forward point prints as the location text followed by [+].
            return Location.ToString() + "[" + (IsForward?'+':'-') + "]";
        }

        public int FloorIndex { get { return Location.FloorIndex; } }
        public string Zone { get { return Location.Zone; } }

        public const string IntersectionNameSeparator   = ",";
        public const string    ForwardToken             = "+";
        public const string   BackwardToken             = "-";

        private readonly List<Breadcrumb> _breadcrumbs;
        private List<Breadcrumb> CalculateBreadcrumbs() {
            // Leaves Breadcrumbs null rather than empty when there are no variables.
            if (null == Location.Variables) return null;

            List<Breadcrumb> breadcrumbs = new List<Breadcrumb>();
            foreach (KeyValuePair<string, string> kvp in Location.Variables) {
                // StringSplitOptions.None keeps empty parts, so a trailing comma still adds a
                // part. Example: key "Door,Hall+,Lobby-" splits into three parts and becomes an
                // intersection breadcrumb named Door from Hall forward to Lobby backward.
                string[] nameParts = kvp.Key.Split(new[] { IntersectionNameSeparator }, System.StringSplitOptions.None);
                if (1 == nameParts.Length) {
                    ParsePathBreadcrumb(kvp.Key, kvp.Value, breadcrumbs);
                }
                else if (3 == nameParts.Length) {
                    ParseIntersectionBreadcrumb(nameParts[0], nameParts[1], nameParts[2], kvp.Value, breadcrumbs);
                }
                else {
                    Logging.Warn("Could not parse breadcrumb name \"" + kvp.Key + "\". Ignoring.");
                }
            }
            return breadcrumbs;
        }

        private static void ParsePathBreadcrumb(string nameToken, string value, List<Breadcrumb> breadcrumbs) {
            string name;
            Breadcrumb.Direction dir;
            ParseDirectionalBreadcrumbToken(nameToken, out name, out dir);
            Breadcrumb currBreadcrumb = FindOrCreateBreadcrumb(name, breadcrumbs);
            currBreadcrumb.SetPathValue(dir, value);
        }

        private static void ParseIntersectionBreadcrumb(string name, string fromToken, string toToken, string value, List<Breadcrumb> breadcrumbs) {
            // The breadcrumb name is trimmed here because only the from and to tokens pass through
            // ParseDirectionalBreadcrumbToken.
            name = name.Trim();
            string fromName, toName;
            Breadcrumb.Direction  fromDir,  toDir;
            ParseDirectionalBreadcrumbToken(fromToken, out fromName, out fromDir);
            ParseDirectionalBreadcrumbToken(toToken,   out toName,   out toDir);
            Breadcrumb currBreadcrumb = FindOrCreateBreadcrumb(name, breadcrumbs);
            currBreadcrumb.SetIntersectionValue(fromName, fromDir, toName, toDir, value);
        }

        //Parses name<+> or name<->, and outputs name; Outputs name<+> to Breadcrumb.Direction.Forward and
        //outputs name<-> to Breadcrumb.Directions.Backward; outputs name to Breadcrumb.Directions.Default.
        private static void ParseDirectionalBreadcrumbToken(string token, out string name, out Breadcrumb.Direction dir) {
            // Trims before and after stripping the suffix, so " Hall + " yields Hall with Forward;
            // a bare "+" yields an empty name.
            name = token.Trim();
            if (name.EndsWith(ForwardToken)) {
                name = name.Substring(0, name.Length - ForwardToken.Length).Trim();
                dir = Breadcrumb.Direction.Forward;
            }
            else if (name.EndsWith(BackwardToken)) {
                name = name.Substring(0, name.Length - BackwardToken.Length).Trim();
                dir = Breadcrumb.Direction.Backward;
            }
            else {
                dir = Breadcrumb.Direction.Default;
            }
        }
        //Returns Breadcrumb whose name matches 'name' param, creating and returning it if necesssary.
        private static Breadcrumb FindOrCreateBreadcrumb(string name, List<Breadcrumb> breadcrumbs) {
            // Match is by exact, case-sensitive name, so "Exit+" and "Exit-" both fill the one
            // Breadcrumb named Exit.
            Breadcrumb breadcrumb = breadcrumbs.FirstOrDefault(x => x.Name == name);
            if (null == breadcrumb) {
                breadcrumb = new Breadcrumb(name);
                breadcrumbs.Add(breadcrumb);
            }
            return breadcrumb;
        }
    }
}
