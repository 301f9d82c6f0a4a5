/*
 * Fixed style values for menu widgets, given as get-only properties. Each read returns a constant
 * or builds a new Point, Vector4 or Color. A factory method draws the utility button texture from
 * these values.
 */
using Common.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Common.MenuCreation
{
    public static class StyleSettings
    {
        //====================================================================
        //  GENERAL SETTINGS
        //====================================================================
        public static int Border_Radius {get{return 3;}}
        public static int Border_Size {get{return 1;}}

        //UTILITY BUTTON
        public static Point UtilityButton_Size { get { return new Point(150, 40); } }
        /// <summary>
        /// The single-value Vector4 constructor sets all four padding components to 7.
        /// </summary>
        public static Vector4 UtilityButton_Padding { get { return new Vector4(7); } }
        public static int UtilityButton_Margin { get { return 10; } }
        public static int UtilityButton_IconGap {get { return 5; } }
        public static float UtilityButton_TextHeightScale {get { return 0.6f; } }

        public static Color UtilityButton_ContentColor {get {return Color.Black;} }
        /// <summary>
        /// The pressed color is worked out through CustomColors on every read rather than cached,
        /// so it follows whatever those helpers return.
        /// </summary>
        public static Color UtilityButton_DownColor {get {return  CustomColors.DarkenColor(CustomColors.LightColor(Color.White)); } }
        public static Color UtilityButton_AccentColor {get {return  CustomColors.Background_Light_Accent ; } }
        public static Color UtilityButton_FillColor {get { return  new Color(250, 250, 250, 255) ; } }


        //Input Fields
        public static int Label_InputGap { get { return 10; } }
        public static int InputField_Height { get { return 52; } }

        //Side Menu
        public static int Panel_TopPosition {get { return 350;} }
        
        public static int Font_HeaderSize { get { return 40;} }
        public static int Font_SubHeaderSize { get { return 25; } }

        public static int BigButton_Width { get { return 302; } }
        public static int BigButton_Height { get { return 392; } }

        public static int General_Spacing_Small { get { return 32; } }
        public static int General_Spacing_Large { get { return 64; } }

        //====================================================================
        //  TEXTURE CREATION
        //====================================================================

        public static Texture2D CreateUtilityButtonTexture(GraphicsDevice g)
        {
            // Draws the button with the values above: 150 by 40 pixels, corner radius 3, border
            // width 1, the accent color for the border and the near-white fill.
            return RoundedRectangle.CreateBorderedRectangle(g,
                UtilityButton_Size.X, UtilityButton_Size.Y,
                StyleSettings.Border_Radius, StyleSettings.Border_Size,
                UtilityButton_AccentColor, UtilityButton_FillColor);
        }
    }
}
