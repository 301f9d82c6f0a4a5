/*
 * Contract for opening live-data files and processing records against join definitions into an
 * event list.
 */
using ContentManager.DataModel;
using System.Collections.Generic;
using System.IO;
namespace AlvoNo
{
	public interface ILiveDataReader
	{
		StreamReader OpenFile(string filename);
		List<Event> EventList { get; }
		bool ProcessRecords(LiveDataJoin[] joinCollection, bool compareEventChange);
	}
}
