using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZalvaTro.Download
{
	/// <summary>
	/// EventArgs for events raised by the LiveData type.
	/// </summary>
	public class LiveDataEventArgs : EventArgs
	{
		#region Public Instance Fields
		/// <summary>
		/// The resulting Events, potentially grouped.
		/// </summary>
		public readonly IList<Event> Data;
		/// <summary>
		/// The field names by which <see cref="Data"/> is grouped.
		/// </summary>
		public readonly IEnumerable<String> GroupByFieldNames;
		/// <summary>
		/// Whether the regeneration of the <see cref="Data"/> field changed the contents.
		/// </summary>
		public readonly Boolean DidChange;
		/// <summary>
		/// The Context GetHashCodes for all IPlayerContexts to which the Data field is subscribed to at the time of the FillComplete event.
		/// </summary>
		/// <remarks>
		/// Although this value is used internally by LiveData subscribers, being part of the
		/// public API may facilitate subscriber subclassing that incorporates additional field declarations.
		/// </remarks>
		public readonly Int32 DataHashCode;
		#endregion
		#region Constructor
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public LiveDataEventArgs(
			IList<Event> data,
			IEnumerable<String> groupByFieldNames,
			Boolean didChange,
			Int32 dataHashCode)
		{
			// The list is stored as given, not copied, so later changes to it show through this
			// field.
			Data = data;
			GroupByFieldNames = groupByFieldNames;
			// Lets subscribers skip redrawing when the refreshed data is unchanged.
			DidChange = didChange;
			DataHashCode = dataHashCode;
		}
		#endregion
	}
}
