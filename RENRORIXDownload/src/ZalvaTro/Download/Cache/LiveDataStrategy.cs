/*
 * Caches live data either as raw bytes read from a stream or as a DataTable loaded from a data
 * reader, and turns whichever form it holds into an Event list through a DataParser. EventList
 * with a version reads Version and Content under the same lock, so the two belong together. Parse
 * failures and unexpected content types are logged and yield null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Parsers;

namespace ZalvaTro.Download.Cache
{
	public class LiveDataStrategy : BaseStrategy
	{
		public LiveDataStrategy()
		{
		}

		public override Object LoadFromStream(Stream stream)
		{
			// A MemoryStream is reused directly, and ToArray copies its full contents regardless
			// of Position; any other stream is copied from its current position first.
			var memoryStream = stream as MemoryStream;
			bool disposeMemoryStream = false;

			try
			{
				if (memoryStream == null)
				{
					memoryStream = new MemoryStream();
					disposeMemoryStream = true;
					stream.CopyTo(memoryStream);
				}
				return memoryStream.ToArray();
			}
			finally
			{
				if (disposeMemoryStream && memoryStream != null)
					memoryStream.Dispose();
			}
		}

		public override Object LoadFromReader(IDataReader reader)
		{
			var dataTable = new DataTable();
			dataTable.Load(reader);

			if (Logging.IsDebugEnabled)
			{
				using (var tw = new StringWriter())
				{
					// DataTable.WriteXml needs a table name, so a random one is set before the
					// debug dump.
					dataTable.TableName = "tbl" + ThreadSafeRandom.Next();
					dataTable.WriteXml(tw, XmlWriteMode.WriteSchema);
					
					Logging.Logger.Debug("SQL query returned:" + Environment.NewLine + tw);
				}
			}

			return dataTable;
		}

		#region Event List

		public List<Event> EventList(DataParser parser)
		{
			Int32 version;
			return EventList(parser, out version);
		}

		public List<Event> EventList(DataParser parser, out Int32 version)
		{
			lock (_lock)
			{
				version = Version;
				return EventList(parser, Content);
			}
		}

		public List<Event> EventList(DataParser parser, Object content)
		{
			if (content == null)
			{
				Logging.Logger.Error("LiveDataStrategy.EventList requested by Content wasn't set.");
				return null;
			}

			// Content is a DataTable when it came from LoadFromReader and a byte array when it
			// came from LoadFromStream.
			var dataTable = content as DataTable;

			if (dataTable != null)
			{
				using (var reader = dataTable.CreateDataReader())
				{
					try
					{
						return parser.ParsedDataFromReader(reader);
					}
					catch (Exception ex)
					{
						Logging.Logger.Error("Error while parsing live data. Data likely corrupted.", ex);
						return null;
					}
				}
			}

			var dataArray = content as Byte[];
			if (dataArray != null)
			{
				using (var stream = new MemoryStream(dataArray))
				{
					try
					{
						return parser.ParsedDataFromStream(stream);
					}
					catch (Exception ex)
					{
						Logging.Logger.Error("Error while parsing live data. Data likely corrupted.", ex);
						return null;
					}
				}
			}
			Logging.Logger.Error("Unexpected type sent to CachedEventList.EventList: " + content.GetType());
			return null;
		}

		#endregion
		
		protected override void DisposeContent(Object content)
		{
			var dataTable = content as DataTable;
			// Byte-array content needs no disposal; only a DataTable is disposed.
			if (dataTable != null) dataTable.Dispose();
		}
	}
}
