/*
 * Persists a list of translated-file records as XML and finds records by save path. Load
 * deserializes the whole file with an XmlSerializer. ReadOrCreateConfig instead walks the elements
 * by hand through ReadMainElements, ReadTransFiles, ReadSingleFile, ReadSources and
 * ReadSingleSource, each handling one nesting level and skipping unknown elements. Load falls back
 * to an empty cache on any problem, while ReadOrCreateConfig keeps whatever it read before a
 * failure. Dirty reports whether any record changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using CommonShared;
using RENRORIX.Contracts.BaseClasses;

namespace RENRORIX.RENRORIXDownload
{
	public class TranslationCache : XmlReadHelper
	{
		/// <summary>
		/// Element name used both as XmlName and when Load asks SerializerBuilder for a serializer.
		/// </summary>
		protected static string XmlMainName = "TranslationCache";

		private readonly List<TranslatedCacheFile> _Deployments = new List<TranslatedCacheFile>();

		protected override string XmlName => XmlMainName;

		[XmlArrayItem("TranslatedFile")]
		public TranslatedCacheFile[] TranslatedFiles
		{
			get
			{
				return _Deployments.ToArray();
			}
			set
			{
				_Deployments.Clear();
				if (value != null)
				{
					_Deployments.AddRange(value);
				}
			}
		}

		/// <summary>
		/// Reading returns true if any record is dirty. Writing sets every record to the same
		/// value.
		/// </summary>
		public bool Dirty
		{
			get
			{
				return _Deployments.Any((TranslatedCacheFile a) => a.Dirty);
			}
			set
			{
				foreach (TranslatedCacheFile item in _Deployments)
				{
					item.Dirty = value;
				}
			}
		}

		public static TranslationCache Load(string filename)
		{
			TranslationCache translationCache = null;
			try
			{
				if (File.Exists(filename))
				{
					using FileStream FileStreamFwinstruct = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
					// The memory stream is sized to the file length, and the file is copied in
					// whole and closed before parsing. Position is then reset to 0 so the reader
					// starts at the beginning.
					MemoryStream MemoryStreamFwistream = new MemoryStream(new byte[FileStreamFwinstruct.Length]);
					FileStreamFwinstruct.CopyTo(MemoryStreamFwistream);
					FileStreamFwinstruct.Close();
					MemoryStreamFwistream.Position = 0L;
					// With XmlResolver null, the reader resolves no external resource the document
					// refers to.
					XmlReader xmlReader = new XmlTextReader(MemoryStreamFwistream)
					{
						XmlResolver = null
					};
					System.Xml.Serialization.XmlSerializer serializer = SerializerBuilder.GetSerializer(typeof(TranslationCache), TranslationCache.XmlMainName);
					// A root element that does not match leaves the result null, which falls back
					// to an empty cache below.
					if (serializer.CanDeserialize(xmlReader))
					{
						translationCache = (serializer.Deserialize(xmlReader) as TranslationCache);
					}
				}
			}
			catch (Exception ex)
			{
				if (Logging.Logger != null)
				{
					Logging.Logger.Error($"exception thrown in Load for TranslationCache:\n{filename} ", ex);
				}
			}
			return translationCache ?? new TranslationCache();
		}

		public bool Save(string filename)
		{
			try
			{
				// Serializes into memory first, so the target file is opened and truncated with
				// FileMode.Create only after serialization has succeeded. A failure during
				// serialization leaves the old file intact.
				MemoryStream MemoryStreamFwistream = new MemoryStream(4000000);
				Save(MemoryStreamFwistream);
				using (FileStream FileStreamFwinstruct = new FileStream(filename, FileMode.Create))
				{
					MemoryStreamFwistream.Position = 0L;
					MemoryStreamFwistream.CopyTo(FileStreamFwinstruct);
					// flushToDisk true also pushes the operating system's file buffers to the
					// device, not just the stream's own buffer.
					FileStreamFwinstruct.Flush(flushToDisk: true);
					FileStreamFwinstruct.Close();
				}
				return true;
			}
			catch (Exception ex)
			{
				if (Logging.Logger != null)
				{
					Logging.Logger.Error($"exception thrown in Save for TranslationCache:\n list:{filename}\n", ex);
				}
				return false;
			}
		}

		/// <summary>
		/// Writes UTF-8 indented by four spaces. The writer is flushed but not closed, so the
		/// caller keeps ownership of the stream.
		/// </summary>
		public void Save(Stream fs)
		{
			System.Xml.Serialization.XmlSerializer serializer = SerializerBuilder.GetSerializer(typeof(TranslationCache), XmlName);
			XmlTextWriter TextWriterFwistream = new XmlTextWriter(fs, System.Text.Encoding.UTF8);
			TextWriterFwistream.Formatting = Formatting.Indented;
			TextWriterFwistream.Indentation = 4;
			serializer.Serialize(TextWriterFwistream, this);
			TextWriterFwistream.Flush();
		}

		public static TranslationCache ReadOrCreateConfig(string filename)
		{
			TranslationCache translationCache = new TranslationCache();
			try
			{
				if (File.Exists(filename))
				{
					using FileStream FileStreamFwinstruct = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
					XmlTextReader TextReaderFwinstruct = new XmlTextReader(FileStreamFwinstruct);
					TextReaderFwinstruct.XmlResolver = null;
					translationCache.InternalReadConfig(TextReaderFwinstruct);
					// A cache just read from disk starts with no record marked as changed.
					translationCache.Dirty = false;
					TextReaderFwinstruct.Close();
					FileStreamFwinstruct.Close();
				}
			}
			catch (Exception ex)
			{
				// On a read failure the records read so far are kept and returned.
				Console.WriteLine(ex);
			}
			return translationCache;
		}

		protected override void ReadMainElements(int depth, object ob)
		{
			// Only a TranslatedFiles element is read, with its children at depth 2. Any other
			// element is skipped whole.
			if (!(_XmlReader.Name == "TranslatedFiles"))
			{
				_XmlReader.Skip();
			}
			else
			{
				ReadChildElements(2, ReadTransFiles, null);
			}
		}

		private void ReadTransFiles(int depth, object optionalobject)
		{
			switch (_XmlReader.Name)
			{
			case "TranslatedFile":
			{
				TranslatedCacheFile translatedCacheFile = new TranslatedCacheFile();
				// Each TranslatedFile element becomes one new record, filled from its child
				// elements and then added.
				ReadChildElements(depth + 1, ReadSingleFile, translatedCacheFile);
				_Deployments.Add(translatedCacheFile);
				break;
			}
			default:
				_XmlReader.Skip();
				break;
			}
		}

		private void ReadSingleFile(int depth, object optionalobject)
		{
			if (!(optionalobject is TranslatedCacheFile translatedCacheFile))
			{
				return;
			}
			switch (_XmlReader.Name)
			{
			case "SavePath":
				translatedCacheFile.SavePath = ReadChildString();
				break;
			case "TranslatedHash":
				translatedCacheFile.TranslatedHash = ReadChildString();
				break;
			case "Sources":
			{
				List<TranslatedCacheSource> list = new List<TranslatedCacheSource>();
				ReadChildElements(depth + 1, ReadSources, list);
				// The Sources setter replaces any sources the record already held with the list
				// just read.
				translatedCacheFile.Sources = list.ToArray();
				break;
			}
			default:
				_XmlReader.Skip();
				break;
			}
		}

		private void ReadSources(int depth, object optionalobject)
		{
			if (!(optionalobject is List<TranslatedCacheSource> list))
			{
				return;
			}
			if (!(_XmlReader.Name == "Source"))
			{
				_XmlReader.Skip();
				return;
			}
			TranslatedCacheSource translatedCacheSource = new TranslatedCacheSource();
			ReadChildElements(depth + 1, ReadSingleSource, translatedCacheSource);
			list.Add(translatedCacheSource);
		}

		private void ReadSingleSource(int depth, object optionalobject)
		{
			if (!(optionalobject is TranslatedCacheSource translatedCacheSource))
			{
				return;
			}
			switch (_XmlReader.Name)
			{
			case "Url":
				translatedCacheSource.Url = ReadChildString();
				break;
			case "ZalvatroServiceRetrieval":
				translatedCacheSource.ZalvatroServiceRetrieval = ReadChildBool();
				break;
			case "UpdateInterval":
				translatedCacheSource.UpdateInterval = ReadChildInt(0);
				break;
			case "Hash":
				translatedCacheSource.Hash = ReadChildString();
				break;
			case "CacheFilePath":
				translatedCacheSource.CacheFilePath = ReadChildString();
				break;
			case "LastDownloadSuccessful":
				translatedCacheSource.LastDownloadSuccessful = ReadChildBool();
				break;
			default:
				_XmlReader.Skip();
				break;
			}
		}

		/// <summary>
		/// Matches SavePath ignoring case under the current culture and returns the first match. It
		/// returns null for an empty path or no match.
		/// </summary>
		public TranslatedCacheFile GetCacheFileBySavePath(string path)
		{
			TranslatedCacheFile translatedCacheFile = null;
			if (!string.IsNullOrEmpty(path))
			{
				IEnumerable<TranslatedCacheFile> enumerable = from a in TranslatedFiles
					where string.Equals(a.SavePath, path, StringComparison.CurrentCultureIgnoreCase)
					select a;
				TranslatedCacheFile[] array = enumerable as TranslatedCacheFile[] ?? enumerable.ToArray();
				if (array.Any())
				{
					translatedCacheFile = array[0];
				}
			}
			return translatedCacheFile;
		}
	}
}
