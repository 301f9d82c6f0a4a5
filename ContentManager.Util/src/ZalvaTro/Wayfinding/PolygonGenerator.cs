/*
 * Builds polygons from a Topology by sorting its arcs into one ArcGroup per Area, keyed by
 * RightArea. An arc with a LeftArea contributes a reversed copy grouped by that copy's RightArea,
 * and an arc with a RightArea is grouped as is, so one arc can land in two groups. Each group then
 * produces its own polygons, which are concatenated.
 */
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding {
    public class PolygonGenerator {
        public PolygonGenerator(Topology topology) { _topology = topology; }

        public IEnumerable<Polygon> CreatePolygons() {
            CreateArcGroups();
            return CreatePolygonsFromArcGroups();
        }

        private void CreateArcGroups() {
            // Cleared first so repeated CreatePolygons calls start fresh instead of adding arcs to
            // old groups.
            _arcGroups.Clear();
            foreach (Arc arc in _topology.Arcs) {
                GroupArcByLeftArea(arc);
                GroupArcByRightArea(arc);
            }
        }
        private void GroupArcByLeftArea(Arc arc) {
            if (arc.LeftArea == null) return;
            GroupArcByRightArea(arc.Reverse());
        }
        private void GroupArcByRightArea(Arc arc) {
            if (arc.RightArea == null) return;
            ArcGroup group = FindArcGroup(arc.RightArea);
            if (group == null) {
                // The first arc seen for an area creates its group.
                _arcGroups.Add(new ArcGroup(arc));
            }
            else {
                group.Add(arc);
            }
        }
        private ArcGroup FindArcGroup(Area area) {
            // Linear search comparing Area with ==; returns null when the area has no group yet.
            return _arcGroups.FirstOrDefault(arcGroup => arcGroup.Area == area);
        }
        private IEnumerable<Polygon> CreatePolygonsFromArcGroups() {
            List<Polygon> polygons = new List<Polygon>();
            foreach (ArcGroup arcGroup in _arcGroups) {
                polygons.AddRange(arcGroup.CreatePolygons());
            }
            return polygons;
        }

        readonly Topology _topology;
        readonly List<ArcGroup> _arcGroups = new List<ArcGroup>();
    }
}
