/*
 * Supplies a fixed palette of named colors through static properties that read a list indexed by
 * the PresetColors enum and filled on first use. The first GetPresetColor call on an empty list
 * runs SetUpColors, which fills one entry per preset; later calls read the list directly.
 * Role-named properties such as Header_Color either alias a preset or return a framework color,
 * and DarkenColor and LightColor shift RGB by a fixed step.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Common.MenuCreation
{
    public class CustomColors
    {
        public enum PresetColors
        {
            ZALVATRO_BrightBlue,
            ZALVATRO_DarkBlueGray,
            ZALVATRO_DarkerBlueGray,
            Background_Light,
            Background_Light_Accent,
            Stroke_Light,
            Stroke_Dark,
            Text_Sub_Light,
            Text_Main_Dark,
            Warning,
            Error,
            Info,
            Success,
            Accent_Blue,
            Accent_Green,
            Accent_Orange,
            Accent_Gray,
            Light_Blue_Highlight,
            /// <summary>
            /// TOTAL_COLORS is a count marker, not a color: its value, 18, is the number of presets
            /// above it.
            /// </summary>
            TOTAL_COLORS
        }

        /// <summary>
        /// The list is shared by all callers and filled on demand; being protected, subclasses can
        /// read or refill it.
        /// </summary>
        protected static List<Color> _Colors = new List<Color>();

        /// <summary>
        /// The per-channel step used by DarkenColor and LightColor before it is scaled by factor.
        /// </summary>
        protected static int defaultOffsetValue = 25;

        public static Color ZALVATRO_BrightBlue => GetPresetColor(PresetColors.ZALVATRO_BrightBlue);

        public static Color ZALVATRO_DarkBlueGray => GetPresetColor(PresetColors.ZALVATRO_DarkBlueGray);

        public static Color ZALVATRO_DarkerBlueGray => GetPresetColor(PresetColors.ZALVATRO_DarkerBlueGray);

        public static Color Background_Light => GetPresetColor(PresetColors.Background_Light);

        public static Color Background_Light_Accent => GetPresetColor(PresetColors.Background_Light_Accent);

        public static Color Stroke_Light => GetPresetColor(PresetColors.Stroke_Light);

        public static Color Stroke_Dark => GetPresetColor(PresetColors.Stroke_Dark);

        public static Color Text_Sub_Light => GetPresetColor(PresetColors.Text_Sub_Light);

        public static Color Text_Main_Dark => GetPresetColor(PresetColors.Text_Main_Dark);

        public static Color Warning => GetPresetColor(PresetColors.Warning);

        public static Color Error => GetPresetColor(PresetColors.Error);

        public static Color Info => GetPresetColor(PresetColors.Info);

        public static Color Success => GetPresetColor(PresetColors.Success);

        public static Color Accent_Blue => GetPresetColor(PresetColors.Accent_Blue);

        public static Color Accent_Green => GetPresetColor(PresetColors.Accent_Green);

        public static Color Accent_Orange => GetPresetColor(PresetColors.Accent_Orange);

        public static Color Accent_Gray => GetPresetColor(PresetColors.Accent_Gray);

        public static Color Light_Blue_Highlight => GetPresetColor(PresetColors.Light_Blue_Highlight);

        /// <summary>
        /// The role colors that follow either alias a preset, and so follow SetUpColors, or return
        /// a fixed framework color.
        /// </summary>
        public static Color Header_Color => Color.Black;

        public static Color Sub_Header_Color => Stroke_Dark;

        public static Color Panel_Background => Color.White;

        public static Color Panel_Background2 => Background_Light;

        public static Color InputField_Border => Stroke_Dark;

        public static Color InputField_Background => Color.White;

        public static Color InputField_Font => Color.Black;

        public static Color Label_Color => Color.Black;

        public static Color GetPresetColor(PresetColors color)
        {
            // A null or empty list is filled on first use, so no separate setup call is needed.
            if (_Colors == null || _Colors.Count == 0)
            {
                SetUpColors();
            }
            // TOTAL_COLORS, or any index past the end of the list, falls back to black instead of
            // throwing.
            if (_Colors != null && color != PresetColors.TOTAL_COLORS && (int)color < _Colors.Count)
            {
                return _Colors[(int)color];
            }
            return Color.Black;
        }

        public static Color DarkenColor(Color color, float factor = 1f)
        {
            float num = (float)defaultOffsetValue * factor;
            // Subtracts offset times factor from each RGB channel and keeps alpha. The XNA Color
            // int constructor clamps to 0..255, so R 10 with factor 1 gives 0 rather than a
            // wrapped value. Factor 2 doubles the step to 50, and a negative factor lightens.
            return new Color((int)(color.R - num), (int)(color.G - num), (int)(color.B - num), color.A);
        }

        public static Color LightColor(Color color, float factor = 1f)
        {
            float num = (float)defaultOffsetValue * factor;
            // Works like DarkenColor in the other direction: R 240 with factor 1 would be 265,
            // which clamps to 255.
            return new Color((int)(color.R + num), (int)(color.G + num), (int)(color.B + num), color.A);
        }

        protected static void SetUpColors()
        {
            if (_Colors == null)
            {
                _Colors = new List<Color>();
            }
            // Clearing first stops a second call from appending another full set.
            _Colors.Clear();
            // 18 equals TOTAL_COLORS. The list is pre-filled with black so that the indexed
            // assignments below stay in range, and a preset added to the enum needs this count
            // raised before its slot exists.
            for (int i = 0; i < 18; i++)
            {
                _Colors.Add(Color.Black);
            }
            _Colors[(int)PresetColors.ZALVATRO_BrightBlue] = new Color(0, 167, 207, 255);
            _Colors[(int)PresetColors.ZALVATRO_DarkBlueGray] = new Color(51, 61, 71, 255);
            _Colors[(int)PresetColors.ZALVATRO_DarkerBlueGray] = new Color(31, 37, 44, 255);
            _Colors[(int)PresetColors.Background_Light] = new Color(238, 241, 241, 255);
            _Colors[(int)PresetColors.Background_Light_Accent] = new Color(208, 213, 215);
            _Colors[(int)PresetColors.Stroke_Light] = new Color(177, 186, 189, 255);
            _Colors[(int)PresetColors.Stroke_Dark] = new Color(114, 131, 135, 255);
            // Text_Sub_Light holds the same value as Stroke_Dark.
            _Colors[(int)PresetColors.Text_Sub_Light] = new Color(114, 131, 135, 255);
            _Colors[(int)PresetColors.Text_Main_Dark] = new Color(39, 44, 46, 255);
            _Colors[(int)PresetColors.Warning] = new Color(243, 168, 0, 255);
            _Colors[(int)PresetColors.Error] = new Color(231, 76, 60, 255);
            _Colors[(int)PresetColors.Info] = new Color(52, 152, 219, 255);
            _Colors[(int)PresetColors.Success] = new Color(46, 204, 113, 255);
            _Colors[(int)PresetColors.Accent_Blue] = new Color(29, 165, 223, 255);
            _Colors[(int)PresetColors.Accent_Green] = new Color(119, 192, 67, 255);
            _Colors[(int)PresetColors.Accent_Orange] = new Color(248, 151, 29, 255);
            _Colors[(int)PresetColors.Accent_Gray] = new Color(136, 136, 136, 255);
            _Colors[(int)PresetColors.Light_Blue_Highlight] = new Color(239, 250, 254, 255);
        }
    }
}
