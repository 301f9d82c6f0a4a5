/*
 * Builds a wayfinding topology from a TopologyRef, whose arcs refer to nodes and areas by index.
 * ToTopology rebuilds the node and area lists in the same order as the description, then creates
 * one arc per arc reference by resolving its indices into those lists. The lists are instance
 * state, so nodes and areas must be built before any arc.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Topology builder assembles a list of arcs given simple scenario
    /// describing the arcs.
    /// </summary>
    public class TopologyBuilder
    {
        /// <summary>
        /// Construct builder intantiation.
        /// </summary>
        /// <param name="topologyRef"> Source topology description. </param>
        public TopologyBuilder(TopologyRef topologyRef) { _topologyRef = topologyRef; }

        /// <summary>
        /// Create the topology component.
        /// </summary>
        /// <returns> The topology. </returns>
        [NotNull]
        public ZalvaTro.Wayfinding.Topology ToTopology()
        {
            CreateArcs();
            return new ZalvaTro.Wayfinding.Topology(_arcs, _topologyRef.AreaAttributeNames);
        }

        void CreateArcs()
        {
            // CreateArc looks nodes and areas up by index, so both lists must be filled first.
            CreateNodes();
            CreateAreas();

            // Clearing first keeps a repeated ToTopology call from appending a second copy of
            // every arc.
            _arcs.Clear();
            foreach (var arcRef in _topologyRef.Arcs)
            {
                _arcs.Add(CreateArc(arcRef));
            }
        }

        void CreateNodes()
        {
            _nodes.Clear();
            _nodes.AddRange(_topologyRef.Nodes.Select(nodeRef => CreateNode(nodeRef)));
        }

        ZalvaTro.Wayfinding.Node CreateNode(NodeRef nodeRef)
        {
            return new ZalvaTro.Wayfinding.Node(nodeRef.Location);
        }

        void CreateAreas()
        {
            _areas.Clear();
            _areas.AddRange(_topologyRef.Areas.Select(areaRef => CreateArea(areaRef)));
        }

        ZalvaTro.Wayfinding.Area CreateArea(AreaRef areaRef)
        {
            return new ZalvaTro.Wayfinding.Area(areaRef.AttributeValues);
        }

        ZalvaTro.Wayfinding.Arc CreateArc(ArcRef arcRef)
        {
            var fromNode = NodeFromIndex(arcRef.FromNodeIndex);
            var toNode = NodeFromIndex(arcRef.ToNodeIndex);
            var leftArea = AreaFromIndex(arcRef.LeftAreaIndex);
            var rightArea = AreaFromIndex(arcRef.RightAreaIndex);

            return new ZalvaTro.Wayfinding.Arc(fromNode, toNode, arcRef.InnerPoints, leftArea, rightArea);
        }

        [CanBeNull]
        ZalvaTro.Wayfinding.Node NodeFromIndex(int nodeIndex)
        {
            // There is no sentinel here: any index outside the node list throws from the List
            // indexer.
            return _nodes[nodeIndex];
        }

        [CanBeNull]
        ZalvaTro.Wayfinding.Area AreaFromIndex(int areaIndex)
        {
            // A negative index means no area on that side. For example, -1 gives null and 2 gives
            // the third area built.
            return (areaIndex < 0) ? null :
                _areas[areaIndex];
        }

        readonly TopologyRef _topologyRef;
        readonly List<ZalvaTro.Wayfinding.Arc> _arcs = new List<ZalvaTro.Wayfinding.Arc>();
        readonly List<ZalvaTro.Wayfinding.Area> _areas = new List<ZalvaTro.Wayfinding.Area>();
        /// <summary>
        /// Node index i in the description maps to _nodes[i], because nodes are added in the
        /// description's order.
        /// </summary>
        readonly List<ZalvaTro.Wayfinding.Node> _nodes = new List<ZalvaTro.Wayfinding.Node>();
    }
}
