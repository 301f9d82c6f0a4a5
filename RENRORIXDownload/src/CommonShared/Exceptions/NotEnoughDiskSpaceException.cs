using System;

namespace CommonShared.Exceptions
{
    /// <summary>
    /// There is not enough disk space for the file.
    /// </summary>
    public class NotEnoughDiskSpaceException : Exception
    {
        public NotEnoughDiskSpaceException()
            : base("There is not enough disk space for the file.")
        {
        }
    }
}
