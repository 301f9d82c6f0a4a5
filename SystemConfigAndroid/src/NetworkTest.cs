/*
 * Shows the device's physical network interfaces as a scrolling list of text lines on a settings
 * menu. The constructor builds a centred panel holding a ScrollingDropDown, lays it out, then
 * fills it through RetrieveNicInfoAndroid. That method enumerates the interfaces, writes a
 * multi-line report and turns each line into an IconButton row via CreateListEntry. Update re-runs
 * the scan whenever the refresh delay has passed since the last scan time.
 * CalculateRotatedPositions resizes the panel and list for portrait or landscape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.XPath;

using Android.Content;
using Android.OS;
using Java.Net;

using RENRORIX;
using RENRORIX.Component;

using Microsoft.Xna.Framework.Input;
using Common.MenuCreation;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SystemConfig;

namespace SystemConfig
{
    public class NetworkTest : MenuBase
    {
        #region Constructor

        public NetworkTest(IPluginServices serviceContainer, IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(serviceContainer, parentScreen, contentManager, panel, "Network Settings", 1920, 1080, true)
        {
            //Color Assignment            
            MenuBackgroundColor = CustomColors.Background_Light;

            //Panel Creation - The panel contains all of the menu contents
            _CenterPanel = new PanelScaler(this, _ContentManager, Panel, "Network Settings - Center Panel", 800, 680);
            _CenterPanel.Depth = 0.0f;  

            // The list must exist, and its item size must be copied, before
            // CalculateRotatedPositions and RetrieveNicInfoAndroid run below, since both use
            // _ScrollingList and CreateListEntry sizes every row from _ScrollingItemSize.
            _ScrollingList = new ScrollingDropDown(this, contentManager, _CenterPanel, Vector2.Zero, 800, 632, "Scrolling List Drop Down", Depth);
            _ScrollingList.SetUpScrollingList(35, CustomColors.Background_Light_Accent, CustomColors.Background_Light_Accent, CustomColors.DarkenColor( CustomColors.Background_Light_Accent, 1.0f), 2, 0, true, false, true);
            _ScrollingItemSize = new Vector2(_ScrollingList.ItemSize.X, _ScrollingList.ItemSize.Y);
            
            // Block this component
            BlocksDraw = true;
            BlocksInput = true;
            BlocksUpdate = true;
            _DrawBackgroundInMenuBase = false;

            // Forced layout; it moves and resizes the panel and list only once the menu is
            // initialized, but the base class is called either way.
            CalculateRotatedPositions(_InPortraitMode, true);

            //Retrieve Network Info
            RetrieveNicInfoAndroid(_Engine.CurrentGameTime);
            // Registers and shows the list after it has been filled, starting the view at the
            // first row.
            _ScrollingList.AddComponent();
            _ScrollingList.Visible = true;
            _ScrollingList.SetTopItem(0);
        }

        #endregion

        #region Properties
        #endregion

        #region Rotation Methods
        /// <summary>
        /// Tells this menu to adjust the component positions of the objects on it
        /// </summary>
        /// <param name="_PortraitMode"></param>
        /// <param name="force"></param>
        public override void CalculateRotatedPositions(bool _PortraitMode, bool force)
        {
            _InPortraitMode = _PortraitMode;

            // Without force, only the portrait flag is stored before the base class is called.
            if (force)
            {
                int width = Size_LandScape.X;

                if (_InPortraitMode)
                {
                    width = Size_Portrait.X;
                }

                // Until the menu is initialized the panel and list are left alone. Inside, the
                // panel is centred in the current orientation's width: with a width of 1920 and a
                // panel 800 wide, x = 960 - 400 = 560.
                if (_Initialized)
                {
                    //Calculates the center panel position
                    _CenterPanel.Position = new Vector2(width / 2 - _CenterPanel.Width / 2, (float)StyleSettings.Panel_TopPosition);
                    
                    // Landscape keeps the panel 680 tall with the list 48 pixels shorter at 632;
                    // portrait stretches them to 1400 and 1332, keeping the same 48-pixel gap.
                    if (InPortraitMode == false)
                    {
                        _CenterPanel.ResetOriginalSize(_CenterPanel.Width, 680);
                        _ScrollingList.Height = 632;
                    }
                    else
                    {
                        _CenterPanel.ResetOriginalSize(_CenterPanel.Width, 1400);
                        _ScrollingList.Height = 1332;
                    }
                }
            }
            base.CalculateRotatedPositions(_InPortraitMode, force);
        }

        #endregion

        #region Update Method

        public override void Update(GameTime gameTime)
        {
            // Rescans once more than _CheckedTimeDelay milliseconds have passed since the last
            // scan; after the first scan the delay is 300000, so a scan at 10000 ms is followed by
            // the next only after 310000 ms of game time.
            if (_CheckedTimeDelay < gameTime.TotalGameTime.TotalMilliseconds - _CheckedNicTime)
            {
                RetrieveNicInfoAndroid(gameTime);
            }
            
            base.Update(gameTime);
        }

        /// <summary>
        /// Walks every interface from Java's NetworkInterface enumeration, skips virtual, loopback
        /// and point-to-point ones, and builds one report in a StringBuilder with a newline after
        /// each item. The report replaces the list contents, the scan time is recorded for Update,
        /// and the method returns true on every path.
        /// </summary>
        public bool RetrieveNicInfoAndroid(GameTime gameTime)
        {
            StringBuilder sb = new StringBuilder(1024);

            var interfaces = NetworkInterface.NetworkInterfaces;
            while (interfaces.HasMoreElements)
            {
                NetworkInterface t = (NetworkInterface)interfaces.NextElement();
                if (!t.IsVirtual && !t.IsLoopback && !t.IsPointToPoint && !t.IsVirtual)
                {
                    // Writes the display name and then a row of '=' of equal length underneath, so
                    // "wlan0" gets "=====".
                    sb.Append(String.Format("{0}\n", t.DisplayName));
                    sb.Append(String.Format("{0}\n", "".PadLeft(t.DisplayName.Length, '=')));
                    
                    if (t.IsUp)
                        sb.Append(String.Format("  Media Status        ............... : UP\n"));
                    else
                    {
                        // A down interface ends after its status line; continue skips its MTU,
                        // multicast, hardware and address lines.
                        sb.Append(String.Format("  Media Status        ............... : DOWN\n"));
                        continue;
                    }

                    sb.Append(String.Format("  MTU ............................... : {0}\n", t.MTU));
                    sb.Append(String.Format("  Supports Multicast ......................... : {0}\n", t.SupportsMulticast()));
                    
                    var tempHW = t.GetHardwareAddress();
                    // The hardware address may be null, in which case the HW address line is left
                    // out.
                    if (tempHW != null)
                    {
                        string hexAddr = getHexString(tempHW);
                        sb.Append(String.Format("  HW address ........................ : {0}\n", hexAddr));
                    }

                    var uniPropInfo = t.InterfaceAddresses;

                    for (int i = 0; i < uniPropInfo.Count; ++i)
                    {
                        InterfaceAddress uniAddr = uniPropInfo[i];
                        // Null entries in the address list are skipped; each remaining address
                        // adds three lines: the host address text, the any-local flag and the
                        // site-local flag.
                        if (uniAddr == null)
                            continue;
                        sb.Append(String.Format("  IP Address......................... : {0}\n", uniAddr.Address.HostAddress));
                        sb.Append(String.Format("  (Any) Local Address................ : {0}\n", uniAddr.Address.IsAnyLocalAddress));
                        sb.Append(String.Format("  Site Local Address................. : {0}\n", uniAddr.Address.IsSiteLocalAddress));
                    }
                }
            }
            
            _CheckedNicTime = gameTime.TotalGameTime.TotalMilliseconds;
            _Engine.DebugLogger.Debug("RetrieveNicInfo called from NetworkTest.cs");

            // Clears the old rows, then splits the report at newlines, dropping empty pieces, and
            // adds one list row for each remaining line.
            _ScrollingList.ClearData();
            foreach (string s in (new List<string>(sb.ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))))
            {
                CreateListEntry(s);
            }
            // Re-applies the current top row index so the scroll position carries over after the
            // list is rebuilt.
            _ScrollingList.SetTopItem(_ScrollingList.TopMostItemIndex);

            // From here on the refresh interval is five minutes instead of the initial 3000 ms.
            _CheckedTimeDelay = 300000; //5 minutes
            return true;
        }

        /// <summary>
        /// Wraps one report line in an IconButton sized to the list's item size, with no icon and
        /// the text centred, and appends it to the list.
        /// </summary>
        private void CreateListEntry(string s)
        {
            IconButton tempButton = new IconButton(s, _ScrollingList, _ContentManager, _ScrollingList, Vector2.Zero, (int)_ScrollingItemSize.X, (int)_ScrollingItemSize.Y);

            tempButton.SetUpButton(
                null,
                s.ToString(),
                CustomColors.Text_Main_Dark,
                CustomColors.Text_Main_Dark,
                0.75f,
                10,
                new Vector4(13),
                IconButton.ContentAlignment.MIDDLE,
                Color.White,
                CustomColors.Light_Blue_Highlight,
                true,
                true);

            _ScrollingList.AddItem(tempButton);
        }

        public bool RetrieveNicInfo(GameTime gameTime)
        {
            StringBuilder sb = new StringBuilder(1024);
            _CheckedNicTime = gameTime.TotalGameTime.TotalMilliseconds;
            _Engine.DebugLogger.Debug("RetrieveNicInfo called from NetworkTest.cs");

            _ScrollingList.ClearData();
            foreach (string s in (new List<string>(sb.ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))))
            {
                CreateListEntry(s);
            }
            _ScrollingList.SetTopItem(_ScrollingList.TopMostItemIndex);
            return true;
        }
        
        /// <summary>
        /// Formats each byte as lowercase hex without zero padding, separated by single spaces,
        /// then drops the trailing space: bytes 0x0A, 0xFF give "a ff". It needs at least one byte,
        /// since with none the Remove call gets index -1 and throws.
        /// </summary>
        private string getHexString(byte[] buf)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buf)
            {
                sb.Append(b.ToString("x"));
                sb.Append(" ");
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        #region Draw Methods

        public override void Draw(out SortedList<float, IDrawingObject> doNotBlendList, ComponentType renderType = ComponentType.BLENDED_OR_DONOTBLEND)
        {
            // The out parameter must be assigned before the early return; it is null there and is
            // otherwise set by the base Draw.
            doNotBlendList = null;

            if (Visible == false || Initialized == false)
                return;

            BeginDraw(true);
            // Draws the menu background itself at Depth plus 0.0001, before the base class draws
            // the rest.
            _Engine.DrawSpriteObject(Panel, MenuBackground, Vector2.Zero, null, MenuBackgroundColor, 0.0f, Vector2.Zero, BackgroundImageScale, SpriteEffects.None, Depth + 0.0001f, null, false, false, true);
            EndDraw();

            base.Draw(out doNotBlendList, renderType);
        }

        #endregion
        #endregion
        
        #region Variables

        //Timing
        private double _CheckedTimeDelay = 3000;
        /// <summary>
        /// Last scan time in milliseconds of total game time. Together with _CheckedTimeDelay,
        /// which starts at 3000 and is raised to 300000 by the first scan, it decides when Update
        /// rescans.
        /// </summary>
        private double _CheckedNicTime = 0;
        
        //Panels
        private PanelScaler _CenterPanel;

        //Scroll lists
        ScrollingDropDown _ScrollingList;
        /// <summary>
        /// Copy of the list's item size, taken in the constructor and used to size every row
        /// button.
        /// </summary>
        Vector2 _ScrollingItemSize = Vector2.Zero;

        #endregion
    }
}
