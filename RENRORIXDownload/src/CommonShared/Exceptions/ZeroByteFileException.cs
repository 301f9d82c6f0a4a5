using System;

namespace CommonShared.Exceptions
{
    /// <summary>
    /// The remote file is empty.
    /// </summary>
    public class ZeroByteFileException : Exception
    {
        public ZeroByteFileException()
            : base("The remote file is empty.")
        {
        }
    }
}
