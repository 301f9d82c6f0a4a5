namespace RENRORIX.Contracts
{
    /// <summary>
    /// Creates content items by their script TYPE name.
    /// </summary>
    public interface IContentItemDepot
    {
        /// <summary>
        /// Returns null when no item is registered under the type name.
        /// </summary>
        IContentItem CreateContentItem(string itemType, IRalvaLorcreen screen, IContentItemNotify notify, IContentItem parent, IMCPContentMgr contentMgr);
    }
}
