using System;

using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// topology node reference.
    /// </summary>
    public class NodeRef : ICloneable
    {
        /// <summary>
        /// Make a node reference.
        /// </summary>
        public NodeRef() { }

        /// <summary>
        /// Gets or sets reference location.
        /// </summary>
        /// <value>
        /// The location value.
        /// </value>
        public virtual PointD Location { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param><filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            var that = obj as NodeRef;
            if (that == null) return false;

            // Throws NullReferenceException when this reference's Location is null.
            return Location.Equals(that.Location);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode() { return Location.GetHashCode(); }

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString() { return Location.ToString(); }

        /// <summary>
        /// Deep clone of graph reference.
        /// </summary>
        /// <returns> </returns>
        public virtual object Clone()
        {
            // Location is copied by assignment; whether that makes a separate copy depends on
            // whether PointD is a struct or a class.
            var that = new NodeRef
                       {
                           Location = Location
                       };
            return that;
        }
    }
}
