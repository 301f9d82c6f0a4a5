/*
 * Script handler for "Player.LedControl" statements. ExecuteScript matches the method name
 * case-insensitively, checks the argument count and calls a helper. Helpers parse colors with
 * UiUtilityFunctions.TryParseColor and times as unsigned milliseconds, using 0 when a time is
 * unparsable, before calling the PhilipsComponent. Each operation has plain, group and group-range
 * forms. Group forms act only when the id parses to PhilipsGroupId, and range forms only when the
 * range contains it. The returned bool tells the script host whether the statement was handled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZalvaTro.Contracts.Players;
using RENRORIX.RENRORIXDownload.ZalvaTroScripting;
using Microsoft.Xna.Framework;
using ContentManager.DataModel;
using DisplayPhilips.Item;

namespace DisplayPhilips
{
    public class PhilipsExpandedScripting : IExpandedScriptHandler
    {        
        public const bool NotHandlingScript = false;
        public const bool HandledScript = true;

        /// <summary>
        /// The single group this display answers to; group and range commands naming other ids do
        /// nothing.
        /// </summary>
        public const int PhilipsGroupId = 0;
        public const string CommandName = "Player.LedControl";

        private readonly Item.PhilipsComponent _Component;

        public PhilipsExpandedScripting(Item.PhilipsComponent component)
        {
            _Component = component;
        }

        /// <summary>
        /// Unknown method names, and calls with too few arguments, fall through and return false.
        /// The count checks guard the fixed Args indexes each helper reads.
        /// </summary>
        public bool ExecuteScript(IPlaylistPlayer playlistPlayer, IScriptStatement statement)
        {
            bool handled = false;
            
            switch (statement.Method.ToUpper(CultureInfo.InvariantCulture))
            {
                case "SETCOLOR":            
                    if (statement.Args == null || statement.Args.Length < 1)
                        break;
                        
                    SetColor(statement.Args[0]); 
                    break;
                
                case "SETGROUPCOLOR":
                    if (statement.Args == null || statement.Args.Length < 2)
                        break;

                    handled = SetColorGroup(statement.Args[0], statement.Args[1]);
                    break;

                case "SETGROUPRANGECOLOR":
                    if (statement.Args == null || statement.Args.Length < 3)
                        break;
                    
                    handled = SetColorRange(statement.Args[0], statement.Args[1], statement.Args[2]);
                    break;
                
                case "FADETOCOLOR":
                    if (statement.Args == null || statement.Args.Length < 2)
                        break;
                    
                    FadeColor(statement.Args[0], statement.Args[1]);
                    break;

                case "FADEGROUPTOCOLOR":
                    if (statement.Args == null || statement.Args.Length < 3)
                        break;

                    handled = FadeColorGroup(statement.Args[0], statement.Args[1], statement.Args[2]);
                    break;

                case "FADEGROUPRANGETOCOLOR":
                    if (statement.Args == null || statement.Args.Length < 4)
                        break;

                    handled = FadeColorRange(statement.Args[0], statement.Args[1], statement.Args[2], statement.Args[3]);
                    break;

                case "CYCLEBETWEENCOLORS":
                    if (statement.Args == null || statement.Args.Length < 4)
                        break;

                    // Args are the transition ms, the hold ms, then colors from index 2, for
                    // example "500", "2000", "Red", "Blue".
                    CycleColors(statement.Args[0], statement.Args[1], 2, statement.Args);
                    break;

                case "CYCLEGROUPBETWEENCOLORS":
                    if (statement.Args == null || statement.Args.Length < 5)
                        break;

                    // Layout: group id, transition ms, hold ms, then colors from index 3.
                    handled = CycleColorGroup(statement.Args);
                    break;

                case "CYCLEGROUPRANGEBETWEENCOLORS":
                    if (statement.Args == null || statement.Args.Length < 6)
                        break;

                    // Layout: start id, end id, transition ms, hold ms, then colors from index 4.
                    handled = CycleColorRange(statement.Args);
                    break;
                
                case "TURNOFF":
                    if (statement.Args == null || statement.Args.Length < 0)
                        break;

                    TurnOff();
                    break;

                case "TURNOFFGROUP":
                    if (statement.Args == null || statement.Args.Length < 1)
                        break;

                    handled = TurnOffGroup(statement.Args[0]);
                    break;

                case "TURNOFFGROUPRANGE":
                    if (statement.Args == null || statement.Args.Length < 2)
                        break;

                    handled = TurnOffRange(statement.Args[0], statement.Args[1]);
                    break;
            }

            return handled;
        }

        /// <summary>
        /// An unparsable color leaves the component unchanged and returns false.
        /// </summary>
        private bool SetColor(string newColor)
        {
            bool handled = false;
            Color frameColor = Color.Black;

            if (UiUtilityFunctions.TryParseColor(newColor, ref frameColor))
            {
                handled = true;
                _Component?.SetColor(frameColor);
            }

            return handled;
        }

        private bool SetColorGroup(string groupId, string newColor)
        {
            bool handled = false;

            if (ValidId(groupId))
            {
                handled = SetColor(newColor);
            }

            return handled;
        }

        /// <summary>
        /// ValidRange returns whether the range covers group 0, and sets result to whether it names
        /// only that group. Tracing: "0","0" applies the color and returns its parse result;
        /// "0","3" applies the color but returns false; "1","3" does nothing and returns false.
        /// </summary>
        private bool SetColorRange(string groupIdStart, string groupIdEnd, string newColor)
        {
            bool result;
            
            if (ValidRange(groupIdStart, groupIdEnd, out result))
            {
                bool handled = SetColor(newColor);

                if (result)
                {
                    result = handled;
                }
            }

            return result;
        }

        /// <summary>
        /// A color that fails to parse aborts the fade, while a time that fails to parse becomes 0
        /// ms.
        /// </summary>
        private bool FadeColor(string transitionTime, string newColor)
        {
            bool handled = false;
            Color frameColor = Color.Black;

            if (UiUtilityFunctions.TryParseColor(newColor, ref frameColor))
            {
                uint transitionTimeInMs;
           
                if (!UInt32.TryParse(transitionTime, out transitionTimeInMs))
                {
                    transitionTimeInMs = 0;
                }

                _Component?.FadeColor(transitionTimeInMs, frameColor);

                handled = true;
            }

            return handled;
        }

        private bool FadeColorGroup(string groupId, string transitionTime, string newColor)
        {
            bool handled = false;

            if (ValidId(groupId))
            {
                handled = FadeColor(transitionTime, newColor);
            }

            return handled;
        }

        private bool FadeColorRange(string groupIdStart, string groupIdEnd, string transitionTime, string newColor)
        {
            bool result;

            if (ValidRange(groupIdStart, groupIdEnd, out result))
            {
                bool handled = FadeColor(transitionTime, newColor);

                if(result)
                { 
                    result = handled;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Parses from startColorIndex to the end of statementArgs, silently dropping entries that
        /// are not colors; at least two valid colors are needed. With start 2 and args "500",
        /// "2000", "Red", "bogus", "Blue", Red and Blue remain, so the cycle runs.
        /// </summary>
        private bool CycleColors(string transitionTime, string holdColorTime, int startColorIndex, string[] statementArgs)
        {
            bool handled = false;
            List<Color> backgroundColors = new List<Color>();
            Color frameColor;

            uint transitionTimeInMs;

            // Unparsable times become 0. If both times end up below the component's minimum, the
            // component shows the last color instead of cycling.
            if (!UInt32.TryParse(transitionTime, out transitionTimeInMs))
            {
                transitionTimeInMs = 0;
            }

            uint holdColorTimeInMs;

            if (!UInt32.TryParse(holdColorTime, out holdColorTimeInMs))
            {
                holdColorTimeInMs = 0;
            }

            for (int colorIndex = startColorIndex; colorIndex < statementArgs.Length; ++colorIndex)
            {
                frameColor = Color.Black;

                if (UiUtilityFunctions.TryParseColor(statementArgs[colorIndex], ref frameColor))
                {
                    backgroundColors.Add(frameColor);
                }
            }

            if (backgroundColors.Count >= 2)
            {
                _Component?.CycleColors(transitionTimeInMs, holdColorTimeInMs, backgroundColors);

                handled = true;
            }

            return handled;
        }

        private bool CycleColorGroup(string[] statementArgs)
        {
            bool handled = false;

            // ExecuteScript has already ensured at least five arguments, so indexes 0 to 3 exist.
            if (ValidId(statementArgs[0]))
            {
                handled = CycleColors(statementArgs[1], statementArgs[2], 3, statementArgs);

            }

            return handled;
        }

        private bool CycleColorRange(string[] statementArgs)
        {
            bool result;

            if (ValidRange(statementArgs[0], statementArgs[1], out result))
            {
                bool handled = CycleColors(statementArgs[2], statementArgs[3], 4, statementArgs);

                if (result)
                {
                    result = handled;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Always reports handled, since turning off takes no argument that could fail to parse.
        /// </summary>
        private bool TurnOff()
        {
            _Component?.TurnOff();
            return true;
        }
        
        private bool TurnOffGroup(string groupId)
        {
            bool handled = false;
            
            if (ValidId(groupId))
            {
                handled = TurnOff();
            }

            return handled;
        }
        
        /// <summary>
        /// The return value comes only from ValidRange, so it matches the other range commands:
        /// true only for a range of exactly group 0.
        /// </summary>
        private bool TurnOffRange(string groupIdStart, string groupIdEnd)
        {
            bool result;
            
            if (ValidRange(groupIdStart, groupIdEnd, out result))
            {
                TurnOff();
            }

            return result;
        }

        /// <summary>
        /// Accepts any text that int.TryParse reads as 0, such as "00" or " 0".
        /// </summary>
        private bool ValidId(string groupId)
        {
            int groupIdInt;
            
            bool res = int.TryParse(groupId, out groupIdInt);
            
            return (res && groupIdInt == PhilipsGroupId);       
        }
        
        /// <summary>
        /// Returns true when start ≤ 0 ≤ end; handled is true only when start equals end, which
        /// then means both are 0. For example, "-1","2" gives true with handled false, and "1","2"
        /// gives false.
        /// </summary>
        private bool ValidRange(string groupIdStart, string groupIdEnd, out bool handled)
        {
            bool res = false;
            
            int groupIdStartInt, groupIdEndInt;
            
            if (int.TryParse(groupIdStart, out groupIdStartInt)
                && (groupIdStartInt <= PhilipsGroupId)
                && (int.TryParse(groupIdEnd, out groupIdEndInt))
                && (groupIdEndInt >= PhilipsGroupId)
                && (groupIdStartInt <= groupIdEndInt))
            {
                res = true;
                handled = (groupIdStartInt == groupIdEndInt);
            }
            else
            {
                handled = false;
            }

            return res;
        }
    }
}
