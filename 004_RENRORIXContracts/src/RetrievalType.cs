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
        ZalvatroServices
    }
}
