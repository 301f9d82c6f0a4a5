using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ZalvaTro.Download.Cache;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.Download.Parsers
{
	/// <summary>
	/// Parses data given a request and data format.
	/// </summary>
	public abstract class DataParser
	{
		/// <summary>
		/// Return data from a list of entities from a definition and a data stream.
		/// </summary>
		public abstract List<ContentManager.DataModel.Event> ParsedDataFromStream(Stream stream);

		/// <summary>
		/// A supplied reader takes precedence and the stream is then ignored; the base reader parse
		/// returns null.
		/// </summary>
		public List<ContentManager.DataModel.Event> ParsedDataFromArgs(Stream stream, IDataReader reader)
		{
			if (reader != null)
			{
				return ParsedDataFromReader(reader);
			}
			else
			{
				return ParsedDataFromStream(stream);
			}
		}

		public virtual List<ContentManager.DataModel.Event> ParsedDataFromReader(IDataReader reader)
		{
			// override if you can parse from a data reader.
			return null;
		}

		public static string ConvertErrorMessage(Exception ex)
		{
			// sometimes a field that is plain text is misinterpreted as an integer
			// when this happens, an exception is thrown that is hard to decipher by the user
			// this method will check the exceptions inner content and present a more user-friendly message

			if ((ex is System.ArgumentException) && (ex.Message == "An item with the same key has already been added."))
			{
				return "A duplicate column name was found. Check your data source for duplicates, including multiple empty values.";
			}

			return ex.Message;
		}
	}

	public static class DataParserFactory
	{
		/// <summary>
		/// Order matters if formats subclass one another: the first matching type wins. An unknown
		/// format throws.
		/// </summary>
		public static DataParser New(DataFormat format, IPlayerContext context)
		{
			DataParser parser;
			if (format is RssDataFormat)
			{
				parser = new RssDataParser((RssDataFormat)format, context);
			}
			else if (format is XmlDataFormat)
			{
				parser = new XmlDataParser((XmlDataFormat)format, context);
			}
			else if (format is CsvDataFormat)
			{
				parser = new CsvDataParser((CsvDataFormat)format);
			}
			else if (format is ContentManager.DataModel.Wayfinding.MapDataFormat)
			{
				// Map data is read from already loaded content through the data helper, not from
				// the stream.
				parser = new MapDataParser((ContentManager.DataModel.Wayfinding.MapDataFormat)format, context.DataHelper);
			}
			else if (format is JsonDataFormat)
			{
				parser = new JsonDataParser((JsonDataFormat)format, context);
			}
			else
			{
				throw new ArgumentException("Unknown data format type: " + format.GetType());
			}
			return parser;
		}
	}
}
