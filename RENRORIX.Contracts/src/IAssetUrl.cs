namespace RENRORIX.Contracts
{
    /// <summary>
    /// Address of an asset together with how it is retrieved and how often it is refreshed.
    /// </summary>
    public interface IAssetUrl
    {
        string Name { get; }
        string PathServer { get; set; }
        string PathTotal { get; set; }
        string DynamicUrlString { get; }
        /// <summary>
        /// The deployment behaviour as its number.
        /// </summary>
        int BehaviorInt { get; set; }
        string UpdateIntervalString { get; set; }
        int UpdateInterval { get; }
        RetrievalType Retrieval { get; set; }
        bool CacheData { get; }
        bool ContainsCensoredInformation { get; }
        bool IsResource { get; }
        bool IsNativeUrl { get; }

        IAssetUrl Clone();
        /// <summary>
        /// The address in a form fit for logs and screens (no passwords).
        /// </summary>
        string GetPathDisplayString();
    }
}
