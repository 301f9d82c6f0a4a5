/*
 * Flattens a Topology into an index-based TopologyRef. ToRef walks the arcs in order, and each arc
 * registers its end nodes and side areas in first-seen lists. The arc refs store positions in
 * those lists, and the lists then become the Nodes and Areas arrays. Only nodes and areas reached
 * by some arc are included.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalvaTro.Base;
using ZalvaTro.Wayfinding;

namespace ContentManager.DataModel.Wayfinding
{
    public class TopologyRefBuilder
    {
        public TopologyRefBuilder(Topology topology)
        {
            _topology = topology;
        }

        public TopologyRef ToRef()
        {
            // This must run before Nodes and Areas are built, because those lists are filled only
            // during the arc pass; it also clears them, so ToRef can be called again.
            CreateArcRefs();

            TopologyRef  topologyRef = new TopologyRef
            {
                Arcs = _arcRefs.ToArray(),
                AreaAttributeNames = _topology.AreaAttributeNames.ToArray(),
                Areas = _areas.Select(area => CreateAreaRef(area)).ToArray(),
                Nodes = _nodes.Select(node => CreateNodeRef(node)).ToArray()
            };

            return topologyRef;
        }

        private void CreateArcRefs()
        {
            _arcRefs.Clear();
            _areas.Clear();
            _nodes.Clear();

            foreach (Arc arc in _topology.Arcs)
            {
                _arcRefs.Add(CreateArcRef(arc));
            }
        }

        private ArcRef CreateArcRef(Arc arc)
        {
            ArcRef  arcRef = new ArcRef
            {
                FromNodeIndex = NodeIndex(arc.From),
                InnerPoints = arc.InnerPoints.ToArray(),
                ToNodeIndex = NodeIndex(arc.To),
                LeftAreaIndex = AreaIndex(arc.LeftArea),
                RightAreaIndex = AreaIndex(arc.RightArea)
            };

            return arcRef;
        }

        private int NodeIndex(Node node)
        {
            // IndexOf compares with Equals and scans linearly. Example: arcs n1 to n2 and then n2
            // to n3 give nodes [n1, n2, n3] and index pairs (0,1) and (1,2).
            int nodeIndex = _nodes.IndexOf(node);
            if (nodeIndex < 0)
            {
                _nodes.Add(node);
                nodeIndex = _nodes.Count - 1;
            }
            return nodeIndex;
        }

        private int AreaIndex(Area area)
        {
            if (area == null)
            {
                // -1 marks a side with no area; it is never stored in the area list.
                return -1;
            }

            int areaIndex = _areas.IndexOf(area);
            if (areaIndex < 0)
            {
                _areas.Add(area);
                areaIndex = _areas.Count - 1;
            }
            return areaIndex;
        }

        private AreaRef CreateAreaRef(Area area)
        {
            return new AreaRef { AttributeValues = area.AttributeValues.ToArray() };
        }

        private NodeRef CreateNodeRef(Node node)
        {
            return new NodeRef { Location = node.Location };
        }

        private readonly List<ArcRef>  _arcRefs = new List<ArcRef>();
        private readonly List<Area>  _areas = new List<Area>();
        private readonly List<Node>  _nodes = new List<Node>();
        private readonly Topology _topology;
    }
}
