/*
 * Carries a seek request made of the operation fixed at construction, an optional page number, a
 * wrap flag that defaults to true, and field name/value pairs.
 */
using System;
using System.Collections.Generic;

namespace Signage
{
    public class SeekEventArgs : EventArgs, RENRORIX.Contracts.ISeekEventArgs
    {
        public bool CanWrap { get; set; } = true;

        public SeekEventArgs( RENRORIX.Contracts.SeekOperation operation )
        {
            Operation = operation;
        }

        public RENRORIX.Contracts.SeekOperation Operation { get; private set; }

        public int PageNumber { get; set; }

        public IDictionary<string, string> FieldNameValuePairs { get { return _fieldNameValuePairs; } }

        /// <summary>
        /// Replaces the whole set: existing pairs are cleared first, a null argument leaves it
        /// empty, and entries are copied, so later changes to the argument have no effect here.
        /// </summary>
        public void SetFieldNameAndValues( IDictionary<string, string> fieldNameValuePairs )
        {
            _fieldNameValuePairs.Clear();
            if ( fieldNameValuePairs != null )
            {
                foreach ( KeyValuePair<string, string> keyValue in fieldNameValuePairs )
                {
                    _fieldNameValuePairs[keyValue.Key] = keyValue.Value;
                }
            }
        }

        private Dictionary<string, string> _fieldNameValuePairs = new Dictionary<string, string>();
    }
}
