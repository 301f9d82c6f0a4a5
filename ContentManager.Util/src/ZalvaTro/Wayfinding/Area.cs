/*
 * Keeps an ordered list of string attribute values that is read and edited by position.
 * Constructors fill it from given values or, for an attribute count, with that many empty strings.
 * The AttributeValues setter replaces the whole list, clearing it for null, and the getter hands
 * out the list itself rather than a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util = ContentManager.Util;

namespace ZalvaTro.Wayfinding
{
    /// <summary>
    /// Logical construct for multiple <see cref="Polygon"/> instances.
    /// </summary>
    public class Area
    {
        public int AttributeValueCount
        {
            get
            {
                return _attributeValues.Count;
            }
        }

        public Area()
            : this(0)
        { }

        internal Area(int attributeCount)
            : this(Enumerable.Repeat(String.Empty, attributeCount))
        { }

        private readonly List<String> _attributeValues = new List<String>();

        public Area(IEnumerable<String> attributeValues)
        {
            _attributeValues.AddRange(attributeValues);
        }

        public IEnumerable<String> AttributeValues
        {
            get { return _attributeValues; }
            set
            {
                _attributeValues.Clear();
                if(value != null)
                {
                    _attributeValues.AddRange(value);
                }
            }
        }

        public String AttributeValueAt(int index)
        {
            return _attributeValues[index];
        }

        internal void AddAttributeValue(String value)
        {
            // Null is stored as an empty string here, while SetAttributeValueAt stores its value
            // unchanged.
            _attributeValues.Add(value ?? String.Empty);
        }

        internal void RemoveAttributeValueAt(int index)
        {
            _attributeValues.RemoveAt(index);
        }

        internal void SetAttributeValueAt(int index, String value)
        {
            _attributeValues[index] = value;
        }
    }
}
