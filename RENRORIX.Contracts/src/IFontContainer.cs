namespace RENRORIX.Contracts
{
    /// <summary>
    /// Registry of font files, looked up by family and style attributes.
    /// </summary>
    public interface IFontContainer
    {
        void AddNewFont(string family, IAssetUrl url, string weight = null, string style = null, string stretch = null);
        void AddNewFont(IFontInfo fontinfo);
        /// <summary>
        /// When findExactMatch is false, the closest registered font may be returned instead of an
        /// exact match.
        /// </summary>
        IAssetUrl GetFontUrl(string family, string weight, string style, string stretch, bool findExactMatch = true);
        void ClearAllFonts();

    }
}
