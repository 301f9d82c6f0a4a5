using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ContentManager.DataModel;
using LumenWorks.Framework.IO.Csv;

namespace ZalvaTro.Download.Parsers
{
	public class CsvDataParser : DataParser
	{
		protected CsvDataFormat _format;

		public CsvDataParser(CsvDataFormat format)
		{
			_format = format;
		}

		public static IEnumerable<string> ParseCsvLine(string s)
		{
			// Blank input gives an empty sequence rather than one empty field.
			if (string.IsNullOrWhiteSpace(s))
			{
				return Enumerable.Empty<string>();
			}
			using (var sr = new StringReader(s))
			using (var csv = new CachedCsvReader(sr, false, ',', '"', '"', '\0', true) { MissingFieldAction = MissingFieldAction.ReplaceByEmpty })
			{
				if (csv.ReadNextRecord())
				{
					var values = new string[csv.FieldCount];
					csv.CopyCurrentRecordTo(values);
					return values;
				}
				else
				{
					return Enumerable.Empty<string>();
				}
			}
		}

		public override List<ContentManager.DataModel.Event> ParsedDataFromStream(System.IO.Stream urlStream)
		{
			List<ContentManager.DataModel.Event> parsedData = new List<ContentManager.DataModel.Event>();
			StreamReader reader = null;
			try
			{
				reader = ZalvaTro.Download.Cache.TextStrategy.GetReader(urlStream);

				// Create CSV iterator
				using (CachedCsvReader csvReader = new CachedCsvReader(reader, _format.HasHeaderRow, _format.Separator,
					_format.UseQualifier ? _format.Qualifier : '\0', _format.UseEscape ? _format.Escape : '\0', '\0', true)
					{ MissingFieldAction = MissingFieldAction.ReplaceByEmpty })
				{
					while (csvReader.ReadNextRecord())
					{
						try
						{
							ContentManager.DataModel.Event parsedEvent = ParsedRecord(csvReader);
							if (parsedEvent != null)
							{
								parsedData.Add(parsedEvent);
							}
						}
						catch (ArgumentException e)
						{
							Logging.Logger.Warn("Problem while reading record from CSV stream. Record skipped.", e);
						}
					}
				}
			}
			finally
			{
				if (reader != null)
				{
					// Closed in finally so the stream is released even when reading throws.
					reader.Close();
					reader.Dispose();
				}
			}

			return parsedData;
		}

		protected static ContentManager.DataModel.Event ParsedRecord(CachedCsvReader csvReader)
		{
			// look for all empty values like "," in the raw data. 
			// we need to skip
			bool allFieldsAreEmpty = true;
			// Rows like ",,," become no record at all instead of an empty event.
			for (int i = 0; i < csvReader.FieldCount; i++)
			{
				if (!String.IsNullOrEmpty(csvReader[i]))
				{
					allFieldsAreEmpty = false;
					break;
				}
			}

			if (allFieldsAreEmpty)
			{
				return null;
			}

			ContentManager.DataModel.Event parsedEvent = new ContentManager.DataModel.Event();
			if (csvReader.HasHeaders)
			{
				string[] headers = csvReader.GetFieldHeaders();

				foreach (string header in headers)
				{
					parsedEvent.SetValue(header, csvReader[header]);
				}
			}
			else
			{
				for (int i = 0; i < csvReader.FieldCount; i++)
				{
					// Without headers, fields are named by 1-based position: "1", "2", "3".
					string fieldName = (i + 1).ToString();
					parsedEvent.SetValue(fieldName, csvReader[i]);
				}

			}
			return parsedEvent;
		}
	}
}
