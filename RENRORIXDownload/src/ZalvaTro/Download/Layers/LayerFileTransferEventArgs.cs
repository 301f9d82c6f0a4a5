/*
 * Event data carrying a transfer stream and its total size, which is -1 when the stream-only
 * constructor is used.
 */
using System;
using System.IO;

namespace ZalvaTro.Download.Layers
{
	public class LayerFileTransferEventArgs : EventArgs
	{
		public readonly Stream Stream;
		public readonly long TotalSize;

		public LayerFileTransferEventArgs(Stream stream) : this(stream, -1) { }

		public LayerFileTransferEventArgs(Stream stream, long totalSize)
		{
			Stream = stream;
			TotalSize = totalSize;
		}
	}
}
