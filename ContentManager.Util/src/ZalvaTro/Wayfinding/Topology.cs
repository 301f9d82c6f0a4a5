using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding
{
    /// <summary>
    /// The arcs of one floor, each bounding areas on its left and right, and the names of the
    /// attributes every area carries values for.
    /// </summary>
    public class Topology
    {
        public Topology(IEnumerable<Arc> arcs, IEnumerable<string> areaAttributeNames)
        {
            // Copied, so a builder may clear and refill its own lists afterwards.
            _arcs = arcs == null ? new List<Arc>() : arcs.ToList();
            _areaAttributeNames = areaAttributeNames == null ? new List<string>() : areaAttributeNames.ToList();
        }

        public IEnumerable<Arc> Arcs { get { return _arcs; } }

        public IEnumerable<string> AreaAttributeNames { get { return _areaAttributeNames; } }

        private readonly List<Arc> _arcs;
        private readonly List<string> _areaAttributeNames;
    }
}
