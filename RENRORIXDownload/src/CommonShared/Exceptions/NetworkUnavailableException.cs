using System;

namespace CommonShared.Exceptions
{
    /// <summary>
    /// The network is not available.
    /// </summary>
    public class NetworkUnavailableException : Exception
    {
        public NetworkUnavailableException()
            : base("The network is not available.")
        {
        }
    }
}
