/*
 * Carries a name, full name, last-modified time and directory flag in one read-only shape, filled
 * from explicit values, a local FileInfo or DirectoryInfo (UTC write time, with the flag set by
 * which type is passed), or a WebFileInfo.
 */
using ZalvaTro.WebServicesClient.filetransfer;
using System;
using System.IO;

namespace ZalvaTro.Download.Layers
{
	public class LayerFileInfo
	{
		private string _name;
		private string _longName;
		private DateTime _lastModifiedTime;
		private bool _isDirectory;

		public string Name { get { return _name; } }
		public string LongName { get { return _longName; } }
		public DateTime LastModifiedTime { get { return _lastModifiedTime; } }
		public bool IsDirectory { get { return _isDirectory; } }

		/// <summary>
		/// Leaves both names null, the time at DateTime's default and the flag false.
		/// </summary>
		public LayerFileInfo() { }

		public LayerFileInfo(string name, string longName, DateTime lastModifiedTime, bool isDirectory)
		{
			_name = name;
			_longName = longName;
			_lastModifiedTime = lastModifiedTime;
			_isDirectory = isDirectory;
		}

		public LayerFileInfo(FileInfo fi) : this(fi.Name, fi.FullName, fi.LastWriteTimeUtc, false) {}

		public LayerFileInfo(DirectoryInfo di) : this(di.Name, di.FullName, di.LastWriteTimeUtc, true) { }

		public LayerFileInfo(WebFileInfo wfi) : this(wfi.Name, wfi.LongName, wfi.LastModifiedTime, wfi.IsDirectory) { }
	}
}
