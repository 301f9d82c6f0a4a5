/*
 * Extends the resource translator to collect custom fonts into the same attribute list. Each
 * non-null font with a URL that needs downloading is named from its family, weight, style and
 * stretch (upper-cased). It is then looked up or created through the base class's shared
 * GetNewOrUpdatePostResource and, when new, tagged with its font attributes before being appended.
 * Fonts always use a fixed 24-hour update interval and are flagged as additional resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENRORIX.RENRORIXDownload
{
    using ContentManager.DataModel;
    using CommonShared;

    internal class TranslateDeploymentFonts : TranslateDeploymentResources
    {
        /// <summary>
        /// Being non-zero, this makes font lookups match only existing entries whose stored
        /// interval is also non-zero.
        /// </summary>
        readonly TimeSpan _FontUpdateInterval = new TimeSpan(24, 0, 0);

        /// <summary>
        /// Returns the base list itself, so font and non-font entries share one collection.
        /// </summary>
        public List<SortedDictionary<string, string>> FontsAttributeCollection
        {
            get
            {
                return _ResourceList;
            }
        }

        public void TranslateFontDataSource(IEnumerable<CustomFont> fonts, BasicContext context)
        {
            if (fonts == null)
                return;

            // Materializes the sequence once so Any and the loop don't enumerate a lazy source
            // twice.
            var customFonts = fonts as CustomFont[] ?? fonts.ToArray();

            if (!customFonts.Any())
                return;

            foreach (var font in customFonts)
            {
                TranslateFontData(font, context);
            }
        }

        private string AddFont(string name, CustomFont font, BasicContext context)
        {
            if (font == null || font.FontUrl == null)
                return string.Empty;

            return AddPostFont(name, font, context);
        }

        private string AddPostFont(string name, CustomFont font, BasicContext context)
        {
            // name may be replaced by an existing entry's NAME; in that case null comes back,
            // nothing is appended, and only the asset reference is built.
            var attriDictionary = GetNewOrUpdatePostResource(ref name, font.FontUrl, context, _FontUpdateInterval, Contracts.RetrievalType.Unknown, true);
            if (attriDictionary != null)
            {
                AddBasicFontInfoAsAttributes(ref attriDictionary, font);
                AddResourceToList(attriDictionary);
            }
            return string.Format("{0}{1}{0}", Common.DataManagement.VariableContainer.AssetIndicator, name);
        }

        /// <summary>
        /// Create typical font attributes to include for a font.
        /// </summary>
        /// <param name="fontStrings"></param>
        /// <param name="fontInfo"></param>
        private void AddBasicFontInfoAsAttributes(ref SortedDictionary<string, string> fontStrings, CustomFont fontInfo)
        {
            if (fontStrings != null)
            {
                fontStrings["FONT"] = fontInfo.Family;
                fontStrings["FONTWEIGHT"] = fontInfo.Weight;
                fontStrings["FONTSTYLE"] = fontInfo.Style;
                fontStrings["FONTSTRETCH"] = fontInfo.Stretch;
            }
        }

        private void TranslateFontData(CustomFont font, BasicContext context)
        {
            if (font == null || font.FontUrl == null)
                return;

            if (UrlNeedsDownloading(font.FontUrl, context))
            {
                // If the identifier helper returns null, resName stays null and is passed on as
                // the name.
                var resName = MiscUtilityFunctions.GetUniqueIdentifierForFont(font.Family, font.Weight, font.Style, font.Stretch)?.ToUpper();
                AddFont(resName, font, context);
            }
        }
    }
}
