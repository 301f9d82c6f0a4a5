/*
 * Loads a list of events once and then reprocesses it on demand. The constructor chooses a parser
 * from the data format and reads the ticket's storage, which can be a file path, inline text or a
 * ready object, into the master events, and it takes grouping, shuffle and static rules from an
 * optional layout. Each ProcessRecords copies the master events into the resolver's container and
 * merges in every join's events. It then runs the core processing and shuffles, and reports
 * whether the data hash or the combined status changed since the last run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ContentManager.DataModel;

using RENRORIX.Contracts;

using ZalvaTro.Download;
using ZalvaTro.Download.Parsers;

using static Logging;

namespace AlvoNo
{
	/// <summary>
	/// Live data parser.
	/// </summary>
	public class LiveDataParser : LiveDataReader
	{

		/// <summary>
		/// Never null once the constructor ends: any load that yields nothing leaves an empty list
		/// and sets DataReadError.
		/// </summary>
		readonly List<Event> _MasterEvents;
		public const int DataSuccess = 0;
		public const int DataReadError = 10;

		readonly int _FileStatus;
		readonly int _ParseStatus;
		int _ProcessStatus;
		/// <summary>
		/// Starts at -1, which differs from both DataSuccess and DataReadError, so a first run
		/// ending in either status always counts as a change.
		/// </summary>
		int _LastProcessedStatusCode=-1;

		/// <summary>
		/// Initializes a new instance of the <see cref="AlvoNo.LiveDataParser"/> class.
		/// </summary>
		/// <param name="iresolver">Iresolver.</param>
		/// <param name="ticket">Ticket.</param>
		/// <param name="format">Format.</param>
		/// <param name="layout">Layout.</param>
		public LiveDataParser (ITextResolver iresolver, IAssetTicket ticket, DataFormat format, EventListLayout layout = null) : base (iresolver)
		{
			_FileStatus = DataSuccess;
			bool isTicket = ticket != null && ticket.Storage != null;
			if (isTicket && ticket.Storage.IsError())
			{
				// A storage error is recorded, but loading is still attempted; StatusCode reports
				// this file status ahead of any other.
				_FileStatus = ticket.Storage.StatusCode;
			}
			_ParseStatus = DataSuccess;
			_ProcessStatus = DataSuccess;

			// An unrecognised format gives no parser, so nothing is loaded and the null check
			// below sets DataReadError.
			DataParser myParser = GetParserType (format);
			if (myParser != null)
			{
				try
				{
					if (isTicket)
					{
						if (ticket.Storage.Medium == AssetStorageMedium.RedirectedPath)
						{
							// A missing file leaves the master events null, which becomes
							// DataReadError below.
							if (File.Exists(ticket.Storage.Path))
							{
								using (var reader = OpenFile(ticket.Storage.Path))
								{
									if (reader != null)
									{
										_MasterEvents = myParser.ParsedDataFromStream(reader.BaseStream);
									}
								}
							}
						}
						else if (ticket.Storage.Medium == AssetStorageMedium.RedirectedData)
						{
							using (var strm = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(ticket.Storage.Data)))
							{
								_MasterEvents = myParser.ParsedDataFromStream(strm);
							}
						}
						else if (ticket.Storage.Medium == AssetStorageMedium.RedirectedObject)
						{
							// The as cast yields null for any object that is not a List<Event>,
							// which again ends in DataReadError.
							_MasterEvents = ticket.Storage.ObjectData as List<Event>;
						}
					}
					else if (!format.RequiresUrl)
					{
						// With no ticket storage, and a format that needs no URL, the parser is
						// called with a null stream.
						_MasterEvents = myParser.ParsedDataFromStream(null);
					}
				}
				catch(Exception es)
				{
					Logger.Error ("Failed to load live data file.", es);
					_ParseStatus = DataReadError;
				}
			}
			// Covers a missing parser, a missing file, a failed cast, a parser returning null and
			// a caught exception.
			if (_MasterEvents == null)
			{
				_MasterEvents = new List<Event> ();
				_ParseStatus = DataReadError;
			}

			if (layout != null)
			{
				_groupByBands = layout.GroupByBands;
				_shuffleProperties = layout.ShuffleProperties;
				_staticRules.SortRules = layout.SortRules;
				_staticRules.Filter = layout.Filter;
				_staticRules.DistinctFields = layout.DistinctFields;
			}
		}

		/// <summary>
		/// Processes the records.
		/// </summary>
		/// <returns><c>true</c>, if records was processed, <c>false</c> otherwise.</returns>
		public override bool ProcessRecords (LiveDataJoin[] joinCollection,bool compareEventChange)
		{
			int oldStatusCode = _LastProcessedStatusCode;
			_ProcessStatus = DataSuccess;

			CopyMasterEvents();


			bool hasJoin = joinCollection != null ? joinCollection.Any() : false;
			EventList?.ForEach(delegate(Event ev) {
				// With joins present, ordinal string comparison is used while combining; the
				// default Event.Comparer is put back after the joins.
				if (hasJoin)ev.ChangeValuesComparer(StringComparer.Ordinal);
				ev.StartEvaluation();
			});

			if (joinCollection != null)
			{
				foreach (var join in joinCollection)
				{
					var md = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver (new LiveDataContainer (_DataResolver.Container.Context));
					var reader = join.GetNewDataReader(md);
					// A join whose reader cannot be created empties the whole event list, yet its
					// status code is still collected below.
					if (reader == null)
						EventList?.Clear();
					else if (EventList != null && EventList.Any())
					{
						// The joined reader is processed without joins of its own and without
						// change comparison.
						reader.ProcessRecords (null,false);

						reader.EventList.ForEach (delegate (Event ev)
							{
								ev.ChangeValuesComparer (StringComparer.Ordinal);
							});
						LiveDataEvaluator.JoinCombine (join.JoinData, EventList, reader.EventList, Context, md);
					}

					// Only the first non-success join status is kept; later joins cannot overwrite
					// it.
					if (_ProcessStatus == DataSuccess)
						_ProcessStatus = join.GetStatusCode();
				}
			}

			if (hasJoin)
				EventList?.ForEach(delegate(Event ev) {
					ev.ChangeValuesComparer(Event.Comparer);
				});

			var oldHashCode = _dataHashCode;
			ProcessAllItemsCore();
			// Example: the hash is unchanged and the status is 0 both before and now, so the
			// result is false; if the status went from 0 to 10, the result is true.
			bool didChange = oldHashCode != _dataHashCode || (oldStatusCode != StatusCode);

			EventList?.ForEach(delegate(Event ev) {
				ev.EndEvaluation();
			});
			// Shuffling runs after the hash is taken, so a reshuffle alone never sets didChange.
			ReshuffleEvents ();

			_LastProcessedStatusCode = StatusCode;

			return didChange;
		}

		/// <summary>
		/// Reshuffles the events.
		/// </summary>
		/// <returns><c>true</c>, if events was reshuffled, <c>false</c> otherwise.</returns>
		public bool ReshuffleEvents()
		{
			if (_shuffleProperties != null)
				LiveDataReader.Shuffle(EventList, _shuffleProperties);
			return _shuffleProperties != null;
		}

		void CopyMasterEvents()
		{
			// With master events the container gets a new list, so a list handed in through
			// SaveOldEventList is replaced, not changed. Without any (a failed parse) it is kept.
			if (_MasterEvents != null && _MasterEvents.Any() && _DataResolver.Container.EventList != null) {
				// A fresh list is used, so a list given through SaveOldEventList is replaced
				// rather than modified.
				_DataResolver.Container.EventList = new List<ContentManager.DataModel.Event>();
				_DataResolver.Container.EventList.AddRange (_MasterEvents.ToArray ());
			}
		}

		DataParser GetParserType (DataFormat format)
		{
			DataParser parser = null;
			if (format is ContentManager.DataModel.RssDataFormat)
			{
				parser = new RssDataParser((XmlDataFormat)format, _DataResolver);
			}
			else if (format is ContentManager.DataModel.XmlDataFormat)
			{
				parser = new XmlDataParser((XmlDataFormat)format, _DataResolver);
			}
			else if (format is ContentManager.DataModel.CsvDataFormat)
			{
				parser = new CsvDataParser((CsvDataFormat)format);
			}
			else if (format is ContentManager.DataModel.Wayfinding.MapDataFormat)
			{
				parser = new MapDataParser((ContentManager.DataModel.Wayfinding.MapDataFormat)format, Context.DataHelper);
			}
			else if (format is ContentManager.DataModel.JsonDataFormat)
			{
				parser = new JsonDataParser((JsonDataFormat)format, _DataResolver);
			}
			return parser;
		}

		/// <summary>
		/// Gets the event list.
		/// </summary>
		/// <value>The event list.</value>
		public override List<Event> EventList
		{
			get
			{
				return _DataResolver?.Container?.EventList;
			}
		}

		/// <summary>
		/// Gets the status code.
		/// </summary>
		/// <value>The status code.</value>
		public int StatusCode
		{
			get
			{
				// The file status wins, then the parse status, then the process status. Example:
				// file 0 and parse 10 give 10; if all three are 0, the result is 0.
				return _FileStatus == DataSuccess ? (_ParseStatus == DataSuccess ? _ProcessStatus : _ParseStatus) : _FileStatus;
			}
		}

		/// <summary>
		/// Saves the old event list.
		/// </summary>
		/// <param name="oldEvents">Old events.</param>
		public void SaveOldEventList(List<Event> oldEvents)
		{
			// This list only survives into ProcessRecords when there are no master events, because
			// CopyMasterEvents otherwise replaces it.
			if (_DataResolver != null && _DataResolver.Container != null)
			{
				_DataResolver.Container.EventList = oldEvents;
			}
		}

		/// <summary>
		/// Sets the filter.
		/// </summary>
		/// <param name="newFilter">New filter.</param>
		public void SetFilter(BooleanValue newFilter)
		{
			// This only stores the rule; nothing is reprocessed until ProcessRecords is called
			// again.
			if (_staticRules != null)
			{
				_staticRules.Filter = newFilter;
			}
		}

		/// <summary>
		/// Sets the sort rules.
		/// </summary>
		/// <param name="newSort">New sort rules.</param>
		public void SetSort(IEnumerable<EventListSortRule> newSort)
		{
			if (_staticRules != null)
			{
				_staticRules.SortRules = newSort;
			}
		}

		/// <summary>
		/// Sets the distinct.
		/// </summary>
		/// <param name="newDistinct">New distinct.</param>
		public void SetDistinct(IEnumerable<string> newDistinct)
		{
			if (_staticRules != null)
			{
				_staticRules.DistinctFields = newDistinct;
			}
		}
	}
}
