/*
 * Wraps one PointD location as a graph node whose identity is its position: equality, hashing and
 * ToString all defer to Location, so two nodes at the same coordinates compare equal.
 */
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding {
    public class Node {
        private PointD _location;
        public Node(double x, double y) : this(new PointD(x, y)) {}
        public Node(PointD location) { _location = location; }
        public PointD Location { get { return _location; } set { _location = value; } }
        public double X { get { return _location.X; } set { _location.X = value; } }
        public double Y { get { return _location.Y; } set { _location.Y = value; } }
        /// <summary>
        /// Changing X, Y or Location while a node sits in a hash set or dictionary can change its
        /// hash and strand it there.
        /// </summary>
        public override bool Equals(object obj) {
            Node node = obj as Node;
            return node != null && Location.Equals(node.Location);
        }
        public override int GetHashCode() { return Location.GetHashCode(); }
        public override string ToString() { return Location.ToString(); }
    }
}
