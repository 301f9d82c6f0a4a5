/*
 * Holds a polygon as an array of vertices plus a list of attribute strings, with its axis-aligned
 * bounding box computed once in the constructor. Contains first rejects points outside that box,
 * then runs an even-odd ray-crossing test over every edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding {
    public class Polygon {
        public RectangleD BoundingBox { get { return _boundingBox; } }

        public Polygon(IEnumerable<PointD> points, IEnumerable<string> attributeValues) {
            // points is enumerated twice, once by Count and once by ToArray; fewer than three
            // vertices throws ArgumentException.
            if (points.Count() < 3) {
                throw new ArgumentException("Must provide at least three points to Polygon ctor.", "points");
            }
            
            _points = points.ToArray();
            _boundingBox = ComputeBoundingBox();

            _attributeValues.AddRange(attributeValues);
        }

        private RectangleD ComputeBoundingBox() {
            double minX = _points[0].X;
            double maxX = minX;
            double minY = _points[0].Y;
            double maxY = minY;
            foreach (PointD point in _points.Skip(1)) {
                minX = Math.Min(point.X, minX);
                maxX = Math.Max(point.X, maxX);
                minY = Math.Min(point.Y, minY);
                maxY = Math.Max(point.Y, maxY);
            }
            return RectangleD.FromLTRB(minX, minY, maxX, maxY);
        }

        readonly PointD[] _points;
        readonly RectangleD _boundingBox;
        public IEnumerable<PointD> Points { get { return _points; } }

        readonly List<string> _attributeValues = new List<string>();
        public IEnumerable<string> AttributeValues { get { return _attributeValues; } }
        public string AttributeValueAt(int index) { return _attributeValues[index]; }

        public bool Contains(PointD p) {
            if (!_boundingBox.Contains(p)) return false;
            
            bool result = false;
            // j trails i by one and starts at the last vertex, so each pass tests edge j to i and
            // the closing edge is included. An edge flips result only when it straddles p.Y and
            // crosses to the right of p; the straddle check also keeps the division from hitting
            // equal Y values. Example: square (0,0),(2,0),(2,2),(0,2) with p=(1,1): only edge
            // (2,0)-(2,2) crosses right of p, one flip, so inside.
            for (int i = 0, j = _points.Length-1; i < _points.Length; j=i++) {
                if (((_points[i].Y > p.Y) != (_points[j].Y > p.Y)) &&
                    (p.X < (_points[j].X-_points[i].X) * (p.Y-_points[i].Y) / (_points[j].Y-_points[i].Y) + _points[i].X) ) {
                    result = !result;
                }
            }
            return result;
        }
    }
}
