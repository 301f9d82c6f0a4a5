/*
 * Keeps one process-wide list of fonts and resolves a requested family, weight, style and stretch
 * to an asset URL. AddNewFont drops invalid and duplicate entries. GetFontUrl first looks for an
 * entry equal to the request and, unless an exact match is demanded, falls back to the same-family
 * entry with the highest match score. Every access to the list, and creation of the singleton,
 * happens under the one static lock.
 */
namespace Common.DataManagement
{
    using System;
    using System.Collections.Generic;
    using RENRORIX.Contracts;
    using System.Linq;
    public class FontsContainer : IFontContainer
    {
        #region Singleton
        private static FontsContainer _Instance;
        /// <summary>
        /// Creates the single instance on first use, under the same lock that guards the font list.
        /// </summary>
        public static FontsContainer Instance
        {
            get
            {
                lock (_FontsLock)
                {
                    if (_Instance == null)
                    {
                        _Instance = new FontsContainer();
                    }
                    return _Instance;
                }
            }
        }
        #endregion
        private List<IFontInfo> Fonts = new List<IFontInfo>();
        private static object _FontsLock = new object();
        private FontsContainer() 
        {
        }

        public void AddNewFont(string family, IAssetUrl url, string weight = null, string style = null, string stretch = null)
        {
            AddNewFont(new FontInfo(family, url, weight, style, stretch));
        }

        /// <summary>
        /// Ignores null fonts, fonts with no family and fonts with no URL. A font equal to one
        /// already stored is dropped, so the first URL registered for a face is kept.
        /// </summary>
        public void AddNewFont(IFontInfo fontinfo)
        {
            if(fontinfo != null &&
                !string.IsNullOrEmpty(fontinfo.FamilyName) &&
                fontinfo.Url != null)
            {
                lock (_FontsLock)
                {
                    if (!Fonts.Any(a => a.Equals(fontinfo)))
                    {
                        Fonts.Add(fontinfo);
                    }
                }
            }
        }

        public IAssetUrl GetFontUrl(string family, string weight, string style, string stretch, bool findExactMatch = false)
        {
            IAssetUrl me = null;
            if (!string.IsNullOrEmpty(family))
            {
                // Built with the same normalization as stored fonts, so "Regular" in a query finds
                // a font registered with no weight; the script's FONT statement stores the family
                // upper-cased.
                FontInfo toLookup = new FontInfo(family.ToUpperInvariant(), null, weight, style, stretch);

                lock (_FontsLock)
                {
                    IFontInfo result = Fonts.FirstOrDefault(a => a.Equals(toLookup));
                    if (result != null)
                    {
                        me = result.Url;
                    }
                }

                // Fallback search among fonts of the same family. It takes the lock again after
                // the exact lookup has released it.
                if (me == null && !findExactMatch)
                {
                    lock (_FontsLock)
                    {
                        List<IFontInfo> result = Fonts.FindAll(a => a.FamilyName == toLookup.FamilyName);
                        if (result != null && result.Any())
                        {
                            int currentMatchValue = 0;
                            FontInfo currentBestMatch = null;
                            int possibleMatchValue = 0;
                            foreach (FontInfo a in result)
                            {
                                possibleMatchValue = toLookup.GetMatchValue(a);
                                // The comparison is strict, so among equally scored fonts the
                                // earliest added wins. A font scoring 0 (same family but no
                                // attribute in common) is never chosen, so the result stays null
                                // in that case.
                                if (possibleMatchValue > currentMatchValue)
                                {
                                    currentMatchValue = possibleMatchValue;
                                    currentBestMatch = a;
                                }
                            }

                            if (currentBestMatch != null)
                            {
                                me = currentBestMatch.Url;
                            }
                        }
                    }
                }
            }
            return me;
        }

        /// <summary>
        /// Empties the list; the singleton stays alive and can be filled again through AddNewFont.
        /// </summary>
        public void ClearAllFonts()
        {
            lock (_FontsLock)
            {
                Fonts.Clear();
            }
        }
    }
}
