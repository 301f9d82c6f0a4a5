using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
    internal class ArcGroup
    {
        /// <summary>
        /// The area that all arcs in this group pertain to.
        /// </summary>
        private readonly Area _area;

        /// <summary>
        /// The area that all arcs in this group pertain to.
        /// </summary>
        public Area Area
        {
            get
            {
                return _area;
            }
        }

        /// <summary>
        /// All arcs in this group belong to the area.
        /// </summary>
        private readonly HashSet<Arc> _arcs = new HashSet<Arc>();

        /// <summary>
        /// Initializes an instance of this class with its first arc, whose right area becomes this group's <see cref="Area"/>.
        /// </summary>
        public ArcGroup(Arc arc)
        {
            // The group's area is fixed by the first arc, and every later arc must share it as its
            // right area.
            _area = arc.RightArea;
            _arcs.Add(arc);
        }

        /// <summary>
        /// Adds an arc. Arcs in this group must have the same <see cref="Area"/>.
        /// </summary>
        /// <param name="arc">Add this arc to this group.</param>
        /// <exception cref="System.ArgumentException">If arc.RightArea does not match this instance's <see cref="Area"/>.</exception>
        public void Add(Arc arc)
        {
            if(arc.RightArea != Area)
            {
                throw new ArgumentException("ArcGroup.Add: arc.RightArea does not match this group's Area.", "arc");
            }

            _arcs.Add(arc);
        }

        /// <summary>
        /// Combines all arcs in this instance into zero or more polygons that relate
        /// to this instance's <see cref="Area"/>. Modifies this instance into having
        /// no arcs.
        /// </summary>
        public IEnumerable<Polygon> CreatePolygons()
        {
            List<Polygon> result = new List<Polygon>();
            while(_arcs.Any())
            {
                result.Add(NextPolygon());
            }
            return result;
        }

        private Polygon NextPolygon()
        {
            //Start with the first arc.
            List<Arc> connectedArcs = new List<Arc>() { _arcs.First() };
            // Each polygon takes arcs out of the set, so the outer loop always makes progress.
            _arcs.Remove(connectedArcs.First());

            //Find the node that this chain of arc needs to connect to.
            Node connectToNode = connectedArcs.First().From;

            bool foundCycle;
            do
            {
                //Grab the previous arc so we can get the node we need to connect from.
                Arc antecedent = connectedArcs.Last();

                // The loop stops when the chain returns to its first From node. A single closed
                // arc ends here at once.
                if(antecedent.To == connectToNode)
                {
                    //We've reached the end.
                    foundCycle = true;
                }
                else
                {
                    //Otherwise, we need to keep going. Find the next arc to start from.
                    Arc arcToAdd = NextArc(antecedent);
                    if(arcToAdd == null)
                    {
                        throw new InvalidOperationException("ArcGroup.CreatePolygon: A connecting arc was not found. Topology data is corrupt.");
                    }
                    else
                    {
                        //Add it to the result and remove it from the collection of available arcs.
                        connectedArcs.Add(arcToAdd);
                        _arcs.Remove(arcToAdd);

                        //We still haven't reached the end yet.
                        foundCycle = false;
                    }
                }
            } while(!foundCycle);

            return CreatePolygon(connectedArcs);
        }

        /// <summary>
        /// Finds the next arc in the chain that has its From node set to the To point
        /// of the antecedent arc.
        /// </summary>
        /// <param name="antecedent">Will be compared against the rest of the collection
        /// to indicate which arc should come next.</param>
        /// <returns>Returns the arc whose From node is the same as the antecedent's To
        /// node, or null if no such arc is known.</returns>
        private Arc NextArc(Arc antecedent)
        {
            if(!antecedent.IsClosed)
            {
                // Picks the first match, so where a node branches, the result depends on the
                // HashSet's order.
                return _arcs.FirstOrDefault(arc => arc.From == antecedent.To);
            }
            return null;
        }

        private Polygon CreatePolygon(List<Arc> connectedArcs)
        {
            // Each arc skips its From point, so shared nodes are not repeated. The closing point
            // appears once, as the last To.
            return new Polygon(
                connectedArcs.SelectMany(arc => arc.AllPoints.Skip(1)),
                Area.AttributeValues
            );
        }
    }
}
