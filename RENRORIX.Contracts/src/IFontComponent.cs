using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Text-drawing screen component whose font is picked by family, weight, style and stretch.
    /// </summary>
    public interface IFontComponent : IScreenComponent
    {
        bool AutoShrink { get; set; }
        string FontName { get; set; }
        string Weight { get; set; }
        string Style { get; set; }
        string Stretch { get; set; }
        /// <summary>
        /// Two size properties exist; FontPointSize and FontSize are kept separately.
        /// </summary>
        float FontPointSize { get; set; }
        float FontSize { get; set; }
        CenterMode TextCenterMode { get; set; }
        byte Opacity { get; set; }

        void SetFontColor(Color color);
        void SetForcedEnhancementMultiple(float multiplier);
        /// <summary>
        /// Loads a font from a file name or from an asset ticket and returns a status code.
        /// </summary>
        int ReadFont(string filename);
        int ReadFont(IAssetTicket fontTicket);
        void SetEffectData(string name, IDictionary<string, string> effectDictionary );
    }
}
