using System;
using System.Collections.Generic;

using ContentManager.DataModel;

namespace AlvoNo
{
	/// <summary>
	/// Live data event arguments.
	/// </summary>
	public class LiveDataEventArgs : EventArgs
    {

        /// <summary>
        /// The data.
        /// </summary>
        public readonly IList<Event> Data;

        /// <summary>
        /// The group by field names.
        /// </summary>
        public readonly IEnumerable<string> GroupByFieldNames;

        /// <summary>
        /// The did change.
        /// </summary>
        public readonly bool DidChange;

        /// <summary>
        /// The data hash code.
        /// </summary>
        public readonly int DataHashCode;

        /// <summary>
        /// DidChange and DataHashCode are taken as given. The caller pairs them with the same
        /// processing run as Data.
        /// </summary>
        public LiveDataEventArgs(IList<Event> data, IEnumerable<string> groupByFieldNames, bool didChange, int dataHashCode)
        {
            this.Data = data;
            this.GroupByFieldNames = groupByFieldNames;
            this.DidChange = didChange;
            this.DataHashCode = dataHashCode;
        }
    }
}
