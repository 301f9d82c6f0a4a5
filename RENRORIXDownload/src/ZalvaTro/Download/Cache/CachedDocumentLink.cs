using System;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.Download.Cache
{
	/// <summary>
	/// Small on-disk pointer file that records a target and its mime-type, serialized as XML
	/// through CachedDocumentLinkData.
	/// </summary>
	internal class CachedDocumentLink
	{
		/// <summary>
		/// ContentCache.DiskFiles skips files with this extension, so link files never count as
		/// cached content.
		/// </summary>
		public static readonly String DefaultExtension = ".idslnk";

		CachedDocumentLinkData _data = new CachedDocumentLinkData();
		String _path;

		public CachedDocumentLink()
		{
		}

		public CachedDocumentLink(String path)
		{
			// Loading replaces the default data, so a link built from a path carries only what the
			// file held.
			Load(path);
		}

		/// <summary>Gets the path of this CachedDocumentLinkdocument, on disk.</summary>
		/// <value>The path of the local copy.</value>
		public String Path
		{
			get { return _path; }
		}

		/// <summary>
		///   Gets the mime-type of this CachedDocumentLinkdocument.
		///   <para>Should be a valid MIMETYPE value from <see cref="ContentManager.DataModel.Content#MimeType" />.</para>
		/// </summary>
		/// <value>The mime-type.</value>
		public String MimeType
		{
			get { return _data.MimeType; }
			set { _data.MimeType = value; }
		}

		/// <summary>Gets the target to what this ink is pointing.</summary>
		/// <value>The target.</value>
		public String Target
		{
			get
			{
				// A missing target reads as an empty string, so callers can trim or compare it
				// without a null check.
				var result = _data.Target ?? String.Empty;
				return result.Trim();
			}
			set { _data.Target = value; }
		}

		void Load(String path)
		{
			var data = new XmlSerializer<CachedDocumentLinkData>().FromFile(path, null);
			// The path is set only after deserialization returns, so a failed load never leaves a
			// path pointing at unread data.
			_data = data;
			_path = path;
		}

		public void Save(String path)
		{
			new XmlSerializer<CachedDocumentLinkData>().ToFile(_data, path, null);
			// The path is recorded only after the write returns, so Path names the last file that
			// was actually written.
			_path = path;
		}
	}

	[Serializable]
	public class CachedDocumentLinkData
	{
		/// <summary>Gets or sets the target.</summary>
		/// <value>The target.</value>
		public String Target { get; set; }

		/// <summary>
		///   Gets or sets the mime-type of the document that is pointed at.
		///   <para>Should be a valid MIMETYPE value from <see cref="ContentManager.DataModel.Content#MimeType" />.</para> .
		/// </summary>
		/// <value>The mime-type.</value>
		public String MimeType { get; set; }
	}
}
