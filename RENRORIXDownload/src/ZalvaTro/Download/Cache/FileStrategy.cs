/*
 * Stores downloaded content on disk and treats a document as having content once its LocalPath is
 * non-empty.
 */
using System;

namespace ZalvaTro.Download.Cache
{
	public class FileStrategy : BaseStrategy
	{
		public FileStrategy()
		{
			
		}

		public override Boolean? WantStoreOnDisk
		{
			get { return true; }
		}

		public override Boolean HasContent(CachedDocument doc)
		{
			return !String.IsNullOrEmpty(doc.LocalPath);
		}

		public override String ToString()
		{
			return "Cached file";
		}
	}
}
