namespace RENRORIX.Contracts
{
    /// <summary>
    /// How a piece of content is fetched.
    /// </summary>
    public enum RetrievalType
    {
        Download,
        Native,
        Indeterminate,
        ZalvatroServices,

        // Downloaded and cached before use.
        Standard = Download,
        Url = Download,
        Unknown = Download,
        Managed = Download,
        Unmanaged = Download,
        ManagedFileStreamOnly = Download,
        DownloadFirstTime = Download,
        Asynchronous = Download,

        // Used from its address as it is, without downloading.
        FORCE_NATIVE = Native,
        Streamed = Native,
        Html = Native,
        Network = Native,

        // Native or not is worked out from the address when it is played.
        Deployed = Indeterminate,
        NATIVE_WHERE_POSSIBLE = Indeterminate,

        // Fetched through the ZalvaTro file transfer service.
        WebService = ZalvatroServices,
        ProxyNeeded = ZalvatroServices,
        // The deployment state machine names the services retrieval Ftp when it picks the
        // services deployment file format.
        Ftp = ZalvatroServices,

        Inline
    }
}
