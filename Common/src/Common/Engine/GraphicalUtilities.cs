using Common.DataManagement;
using CommonShared;
using RENRORIX;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Globalization;

namespace Common.Engine
{
    public class GraphicalUtilities
    {
        /// <summary>
        /// Method to acquire the device Android id
        /// </summary>
        /// <returns>string</returns>
        public static String GetAndroidId()
        {
            // This needs Game.Activity to be set, so it is only usable after the game activity
            // exists.
            return Android.Provider.Settings.Secure.GetString(
                Microsoft.Xna.Framework.Game.Activity.ContentResolver,
                Android.Provider.Settings.Secure.AndroidId);
        }

        /// <summary>
        /// A device id of the app's own, for devices without an Android id: 16 random hex digits made
        /// on first use and kept in the preferences.
        /// </summary>
        public static String GetCustomAndroidId()
        {
            var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            string id = prefs.GetString("CustomDeviceID", null);
            if (string.IsNullOrEmpty(id))
            {
                byte[] bytes = new byte[8];
                System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
                id = BitConverter.ToString(bytes).Replace("-", string.Empty);
                var editor = prefs.Edit();
                editor.PutString("CustomDeviceID", id);
                editor.Commit();
            }
            return id;
        }

        /// <summary>
        /// Deploy conversion for a RGB string formatted 0xRRGGBB or #RRGGBB TO a useable color in this project
        /// </summary>
        /// <param name="strColor"></param>
        /// <param name="parsedColor"></param>
        /// <returns></returns>
        public static bool ConvertColorRGBtoBGR(string strColor, ref Color parsedColor)
        {
            if (string.IsNullOrEmpty(strColor))
            {
                return false;
            }

            //Clean Parameters, clean up any leftover weirdness with the string passed in.
            string colorString = strColor.Replace("0x", "").TrimStart('#');

            //This is a signal to our converter that no transparency value was set. 
            //We are going to add the transparency information in order for the color converter to be able to process this string
            if (colorString.Length == 6)
                colorString = "FF" + colorString;

            uint colorCode;
            //Use a number parser to parse the color int a uint.
            if (UInt32.TryParse(colorString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out colorCode))
            {
                //Convert the color code to a RGB XNA valid code
                parsedColor = new Color
                {
                    PackedValue = (colorCode & 0xff00ff00) | (colorCode & 0x000000ff) << 16 | (colorCode & 0x00ff0000) >> 16
                };
                return true;
            }

            //Backup method, this method will use the .net color converter and parse the color string.
            // as-is this method is the secondary option.
            try
            {
                // The fallback uses the original, uncleaned string, so colour names are accepted
                // here.
                System.Drawing.ColorConverter cc = new System.Drawing.ColorConverter();
                var convertColor = cc.ConvertFrom(strColor);
                if (convertColor != null)
                {
                    Color colorObject = new Color(((System.Drawing.Color)convertColor).R, ((System.Drawing.Color)convertColor).G, ((System.Drawing.Color)convertColor).B, ((System.Drawing.Color)convertColor).A);
                    parsedColor = colorObject;
                    return true;
                }
            }
            catch (Exception) {

            }

            return false;
        }
    }
}
