using System;

namespace RENRORIX.RENRORIXDownload
{
    /// <summary>
    /// Provides data for events that handle fileSize of a file.
    /// </summary>
    public class FileSizeReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the fileSize of a file. 
        /// </summary>
        public long FileSize { get; }

        /// <summary>
        /// Initializes a new instance of the FileSizeReceivedEventArgs class.
        /// </summary>
        /// <param name="fileSize">Filed size</param>
        public FileSizeReceivedEventArgs(long fileSize)
        {
            // The size is fixed at construction; handlers can only read it.
            this.FileSize = fileSize;
        }
    }
}
