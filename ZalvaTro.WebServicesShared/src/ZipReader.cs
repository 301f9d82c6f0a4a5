/*
 * Extracts every entry of a zip file into a destination directory, refusing any entry whose
 * combined path resolves outside it, and records each destination path. Execute does the work, and
 * DestPaths then lists the paths in entry order. A path is recorded before its entry is extracted,
 * so if extraction throws, the failing path is already listed.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.IO;
using ContentManager.Util;
using System.IO.Compression;

namespace ZalvaTro.WebServicesShared
{
	public class ZipReader
	{
		private readonly Object _lock = new Object();
		private readonly List<string> _destPaths = new List<string>();
		public readonly string ZipPath;
		public readonly string DestDirectory;

		public ZipReader(string zipPath, string destDirectory)
		{
			ZipPath = zipPath;
			DestDirectory = destDirectory;
		}

		public IEnumerable<String> DestPaths 
		{
			get 
			{
				lock (_lock)
				{ 
					// Returns a read-only wrapper over the live list, not a copy.
					return _destPaths.AsReadOnly(); 
				}
			}
		}

		public void Execute()
		{
			using (var archive = ZipFile.OpenRead(ZipPath))
			{
				foreach (var entry in archive.Entries)
				{
					var destPath = Path.Combine(DestDirectory, entry.FullName);
					// A name such as "../x" resolves above DestDirectory and stops extraction with
					// an IOException; entries already extracted stay on disk.
					if (!IsInsideDirectory(DestDirectory, destPath))
					{
						throw new IOException("Zip entry '" + entry.FullName + "' would be extracted outside of the destination directory.");
					}
					_destPaths.Add(destPath);
					// Without the overwrite flag, ExtractToFile throws if the file already exists.
					entry.ExtractToFile(destPath);
				}
			}
		}

		private static bool IsInsideDirectory(string baseDirectory, string path)
		{
			// A null or empty base means the current directory.
			var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
			// The trailing separator stops a sibling such as "dest2" from passing as inside
			// "dest".
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				fullBase += Path.DirectorySeparatorChar;
			}
			var fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
		}
	}
}
