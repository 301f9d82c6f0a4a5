namespace RENRORIX.Contracts
{
    /// <summary>
    /// One registered font face; GetMatchValue scores how closely another face matches this one.
    /// </summary>
    public interface IFontInfo
    {
        string FamilyName { get; }
        string Weight { get; }
        string Style { get; }
        string Stretch { get; }
        IAssetUrl Url { get; }

        int GetMatchValue(IFontInfo otherFont);
    }
}
