using M = RENRORIX.Contracts;


namespace RENRORIX.RENRORIXDownload.Assets
{
    /// <summary>
    /// Provides the interface for an interface that contains an HTTP endpoint.
    /// </summary>
    public interface IHttpAssetRetriever : IAssetRetriever
    {
        /// <summary>
        ///   Gets or sets the time the HTTP download should timeout, if nothing is received for a given duration.  Defaults to 5 minutes.
        /// </summary>
        double HttpFailureTimeout { get; set; }

        /// <summary>
        ///   The maximum bandwidth allowed for an HTTP download.
        /// </summary>
        long MaxHttpBandwidth { get; set; }
    }

}
