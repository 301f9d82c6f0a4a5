/*
 * Shows a drop-down's items through a fixed window of stacked slots, scrolled by optional button
 * pairs (up/down, page up/page down, top/bottom) and an optional vertical scroll bar.
 * SetUpScrollingList chooses which of these are used and styles them. RecalculateLayout then
 * places the buttons along the top and bottom edges, computes the slot positions between them and
 * sizes the items. SetTopItem alone moves the window: it clamps the first visible index, enables
 * or disables the buttons at each end, places the visible items in the slots, hides the rest and
 * updates the scroll bar.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.MenuItems;

namespace Common.MenuCreation
{
    public class ScrollingDropDown : DropDown
    {
        /// <summary>
        /// Colours handed to the buttons in SetUpScrollingList; both keep their default value until
        /// that call.
        /// </summary>
        public Color ScrollBtn_UpColor => _ArrowUpColor;
        public Color ScrollBtn_DnColor => _ArrowDownColor;        
        
        /// <summary>
        /// Index, among the viewable items, of the item shown in the first slot; SetTopItem keeps
        /// it between 0 and the item count minus the slot count.
        /// </summary>
        public int TopMostItemIndex => _TopMostItemIndex;
        /// <summary>
        /// Number of slots the window can show, equal to how many positions CalculateItemPlacements
        /// fitted; 0 before the first layout pass and after ClearData.
        /// </summary>
        public int TotalItemPositions => _ListItemPositions == null ? 0 : _ListItemPositions.Count;

        /// <summary>
        /// One position per visible row, rebuilt on each layout pass; SetTopItem moves items onto
        /// these in order.
        /// </summary>
        private List<Vector2> _ListItemPositions = new List<Vector2>();
        /// <summary>
        /// Rows moved per up or down press.
        /// </summary>
        private int _ScrollAmount = 1;
        /// <summary>
        /// Height of every scroll button; layout reserves this plus BorderSize for each used button
        /// group at both the top and the bottom edges.
        /// </summary>
        private int _ScrollButtonHeight = 50;
        /// <summary>
        /// Width removed from ItemSize when the scroll bar is used, so items stop short of the bar.
        /// </summary>
        private int _ScrollBarWidth = 24;
        
        
        private IconButton _UpArrow;
        private IconButton _DownArrow;
        private IconButton _TopArrow;
        private IconButton _BottomArrow;
        private IconButton _PageUp;
        private IconButton _PageDown;
        private RENRORIXVerticalScrollBar _ScrollBar;

        private Color _ArrowUpColor;
        private Color _ArrowDownColor;
        
        /// <summary>
        /// When true, SetTopItem still clamps the index but leaves the end buttons enabled.
        /// </summary>
        private bool _CanScrollWithoutContent = false;
        private int _TopMostItemIndex = 0;

        /// <summary>
        /// Which button groups and scroll bar are used; set by SetUpScrollingList and read by the
        /// layout pass to count reserved button rows.
        /// </summary>
        private bool _UsesTopBottomButtons = false;
        private bool _UsesPageUpPageDownButtons = false;
        private bool _UsesScrollBar = false;
        private bool _UsesUpDownButtons = true;

        
        public override float Depth
        {
            get =>  base.Depth;
            // Child buttons are set 0.001 and the scroll bar 0.01 below the control's own depth;
            // RecalculateLayout assigns Depth to itself to push this to every child.
            set
            {
                base.Depth = value;
                if(_UpArrow != null)
                {
                    _UpArrow.Depth = base.Depth - 0.001f;
                }
                if (_DownArrow != null)
                {
                    _DownArrow.Depth = base.Depth - 0.001f;
                }
                if (_TopArrow != null)
                {
                    _TopArrow.Depth = base.Depth - 0.001f;
                }
                if (_BottomArrow != null)
                {
                    _BottomArrow.Depth = base.Depth - 0.001f;
                }
                if (_PageUp != null)
                {
                    _PageUp.Depth = base.Depth - 0.001f;
                }
                if (_PageDown != null)
                {
                    _PageDown.Depth = base.Depth - 0.001f;
                }
                if (_ScrollBar != null)
                {
                    _ScrollBar.Depth = base.Depth - 0.01f;
                }
                
            }
        }

        public override Microsoft.Xna.Framework.Vector2 ItemSize
        {
            get
            {
                // With a scroll bar, items are narrowed by its width; for example, a base width of
                // 300 and a bar of 24 give items 276 wide.
                if (_UsesScrollBar)
                    return new Microsoft.Xna.Framework.Vector2(base.ItemSize.X - _ScrollBarWidth, base.ItemSize.Y);

                return base.ItemSize;
            }
            set => base.ItemSize = value;
        }
        /// <summary>
        /// Full width before the scroll bar cut; the scroll buttons use it so they span the whole
        /// inner width.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 ItemSizeWithOutScrollBar => base.ItemSize;

        public ScrollingDropDown(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, Microsoft.Xna.Framework.Vector2 position, int width, int height, string name, float depth)
            : base (parentScreen, contentManager, panel, name, depth)
        {
            // Requested sizes are floored rather than rejected: width to 1 and height to 128.
            if (width < 1)
                width = 1;
            if (height < 128)
                height = 128;

            this.Position = position;
            this.Width = width;
            this.Height = height;

            #region Create Buttons 

            // All six buttons start hidden with their default handlers; SetUpScrollingList later
            // shows, sizes and styles only the groups it enables.
            _ScrollBar = new RENRORIXVerticalScrollBar(this, contentManager, this); 

            _UpArrow = new IconButton(string.Empty, this, contentManager, this, this.Position, this.Width - this.BorderSize * 2, _ScrollButtonHeight);
            _UpArrow.OnButtonReleased = this.OnUpClicked;
            _UpArrow.Visible = false;

            _DownArrow = new IconButton(string.Empty, this, contentManager, this, this.Position, this.Width - this.BorderSize * 2, _ScrollButtonHeight);
            _DownArrow.OnButtonReleased = this.OnDownClicked;
            _DownArrow.Visible = false;

            _TopArrow = new IconButton(string.Empty, this, contentManager, this, this.Position, this.Width - this.BorderSize * 2, _ScrollButtonHeight);
            _TopArrow.OnButtonReleased = this.OnTopClicked;
            _TopArrow.Visible = false;

            _BottomArrow = new IconButton(string.Empty, this, contentManager, this, this.Position, this.Width - this.BorderSize * 2, _ScrollButtonHeight);
            _BottomArrow.OnButtonReleased = this.OnBottomClicked;
            _BottomArrow.Visible = false;

            _PageUp = new IconButton(string.Empty, this, contentManager, this, this.Position, this.Width - this.BorderSize * 2, _ScrollButtonHeight);
            _PageUp.OnButtonReleased = this.OnPageUpClicked;
            _PageUp.Visible = false;

            _PageDown = new IconButton(string.Empty, this, contentManager, this, this.Position, this.Width - this.BorderSize * 2, _ScrollButtonHeight);
            _PageDown.OnButtonReleased = this.OnPageDownClicked;
            _PageDown.Visible = false;

            #endregion
        }

        /// <summary>
        /// Replaces the up and down release handlers; passing null for either restores the built-in
        /// handler, which scrolls by _ScrollAmount.
        /// </summary>
        public void OverrideUpDownButtons(ButtonBase.ButtonEventDelegate UpClickedOverride, ButtonBase.ButtonEventDelegate DownClickedOverride)
        {
            if (_UpArrow != null)
            {
                if (UpClickedOverride != null)
                    _UpArrow.OnButtonReleased = UpClickedOverride;
                else
                    _UpArrow.OnButtonReleased = this.OnUpClicked;
            }
            if (_DownArrow != null)
            {
                if (DownClickedOverride != null)
                    _DownArrow.OnButtonReleased = DownClickedOverride;
                else
                    _DownArrow.OnButtonReleased = this.OnDownClicked;
            }
        }

        /// <summary>
        /// Same as the up/down override, for the top and bottom buttons; null restores the jump to
        /// the first or last page.
        /// </summary>
        public void OverrideTopDownButtons(ButtonBase.ButtonEventDelegate TopClickedOverride, ButtonBase.ButtonEventDelegate BottomClickedOverride)
        {
            if (_TopArrow != null)
            {
                if (TopClickedOverride != null)
                    _TopArrow.OnButtonReleased = TopClickedOverride;
                else
                    _TopArrow.OnButtonReleased = this.OnTopClicked;
            }
            if (_BottomArrow != null)
            {
                if (BottomClickedOverride != null)
                    _BottomArrow.OnButtonReleased = BottomClickedOverride;
                else
                    _BottomArrow.OnButtonReleased = this.OnBottomClicked;
            }
        }

        /// <summary>
        /// Same pattern for the page buttons; null restores paging by the slot count.
        /// </summary>
        public void OverridePageUpPageDownButtons(ButtonBase.ButtonEventDelegate PageUpOverride, ButtonBase.ButtonEventDelegate PageDownOverride)
        {
            if (_PageUp != null)
            {
                if (PageUpOverride != null)
                    _PageUp.OnButtonReleased = PageUpOverride;
                else
                    _PageUp.OnButtonReleased = this.OnPageUpClicked;
            }
            if (_PageDown != null)
            {
                if (PageDownOverride != null)
                    _PageDown.OnButtonReleased = PageDownOverride;
                else
                    _PageDown.OnButtonReleased = this.OnPageDownClicked;
            }
        }


        /// <summary>
        /// Each handler ignores the key and only asks SetTopItem for a new first index, relying on
        /// its clamp to stop at either end.
        /// </summary>
        public void OnUpClicked(Keys a)
        {
            SetTopItem(_TopMostItemIndex - _ScrollAmount);
        }

        public void OnDownClicked(Keys a)
        {
            SetTopItem(_TopMostItemIndex + _ScrollAmount);
        }

        /// <summary>
        /// Pages by the slot count; for example, top 2 with 5 slots asks for 7, which SetTopItem
        /// may clamp down to the last full page.
        /// </summary>
        public void OnPageDownClicked(Keys a)
        {
            SetTopItem(_TopMostItemIndex + this.TotalItemPositions);
        }

        public void OnPageUpClicked(Keys a)
        {
            SetTopItem(_TopMostItemIndex - this.TotalItemPositions);
        }

        public void OnTopClicked(Keys a)
        {
            SetTopItem(0);
        }

        public void OnBottomClicked(Keys a)
        {
            // An index far past any list, which SetTopItem clamps to the item count minus the slot
            // count, the last full page.
            SetTopItem(1000000);
        }

        /// <summary>
        /// The flags are stored first because the ItemSize getter and the layout pass read them.
        /// The item size given to SetUpDropDown spans the width inside both borders; ItemSize later
        /// subtracts the scroll bar width when needed. Unused groups are hidden but still exist, so
        /// SetTopItem keeps toggling their disabled state.
        /// </summary>
        public void SetUpScrollingList(int itemHeight, Color accentColor, Color arrowColorUp , Color arrowColorDn, int borderSize = 2, int spaceBetweenItems = 2, bool _UsesPageUpPageDownArrows = false, bool _UsesTopDownArrows = false, bool _UseUpDownArrows = true, bool _usesScrollBar = false)
        {
            _UsesUpDownButtons = _UseUpDownArrows;
            _UsesTopBottomButtons = _UsesTopDownArrows;
            _UsesPageUpPageDownButtons = _UsesPageUpPageDownArrows;
            _UsesScrollBar = _usesScrollBar;


            _ArrowUpColor = arrowColorUp;
            _ArrowDownColor = arrowColorDn;

            SetUpDropDown(new Microsoft.Xna.Framework.Vector2(Width - borderSize * 2, itemHeight), accentColor, borderSize, spaceBetweenItems);

            if (_UsesUpDownButtons)
            {
                if (_UpArrow != null)
                {
                    _UpArrow.Width = (int)this.ItemSizeWithOutScrollBar.X;
                    _UpArrow.SetUpButton("icon-arrow.xnb", "UP", Color.Black, Color.Black, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, arrowColorUp, arrowColorDn, true, true);
                    // Both buttons use the same arrow icon, turned three quarter-turns for up and
                    // one quarter-turn for down.
                    _UpArrow.SetIconRotation(MathHelper.Pi + MathHelper.PiOver2);
                    _UpArrow.Visible = true;
                }

                if (_DownArrow != null)
                {
                    _DownArrow.Width = (int)this.ItemSizeWithOutScrollBar.X;
                    _DownArrow.SetUpButton("icon-arrow.xnb", "DOWN", Color.Black, Color.Black, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, arrowColorUp, arrowColorDn, true, true);
                    _DownArrow.SetIconRotation(MathHelper.PiOver2);
                    _DownArrow.Visible = true;
                }
            }
            else
            {
                if (_UpArrow != null)
                    _UpArrow.Visible = false;

                if (_DownArrow != null)
                    _DownArrow.Visible = false;
            }

            if (_UsesTopBottomButtons)
            {
                if (_TopArrow != null)
                {
                    _TopArrow.Width = (int)this.ItemSizeWithOutScrollBar.X;
                    _TopArrow.SetUpButton("icon-download.xnb", "TOP", Color.Black, Color.Black, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, arrowColorUp, arrowColorDn, true, true);
                    // Top and bottom share an icon; top is turned half a turn and bottom is left
                    // unrotated.
                    _TopArrow.SetIconRotation(MathHelper.Pi);
                    _TopArrow.Visible = true;
                }

                if (_BottomArrow != null)
                {
                    _BottomArrow.Width = (int)this.ItemSizeWithOutScrollBar.X;
                    _BottomArrow.SetUpButton("icon-download.xnb", "BOTTOM", Color.Black, Color.Black, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, arrowColorUp, arrowColorDn, true, true);
                    _BottomArrow.Visible = true;
                }
            }
            else
            {
                if (_TopArrow != null)
                    _TopArrow.Visible = false;

                if (_BottomArrow != null)
                    _BottomArrow.Visible = false;
            }

            if (_UsesPageUpPageDownButtons)
            {
                if (_PageUp != null)
                {
                    _PageUp.Width = (int)this.ItemSizeWithOutScrollBar.X;
                    _PageUp.SetUpButton("icon-openup.xnb", "PAGE UP", Color.Black, Color.Black, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, arrowColorUp, arrowColorDn, true, true);
                    _PageUp.Visible = true;
                }

                if (_PageDown != null)
                {
                    _PageDown.Width = (int)this.ItemSizeWithOutScrollBar.X;
                    _PageDown.SetUpButton("icon-openup.xnb", "PAGE DOWN", Color.Black, Color.Black, 0.5f, 10, new Vector4(10), IconButton.ContentAlignment.CENTER, arrowColorUp, arrowColorDn, true, true);
                    // Page up and page down share an icon; only page down is turned half a turn.
                    _PageDown.SetIconRotation(MathHelper.Pi);
                    _PageDown.Visible = true;
                }
            }
            else
            {
                if (_PageUp != null)
                    _PageUp.Visible = false;

                if (_PageDown != null)
                    _PageDown.Visible = false;
            }

        }

        /// <summary>
        /// Read only on the next SetTopItem call, so changing it doesn't alter the buttons'
        /// disabled state until then.
        /// </summary>
        public void SetCanScrollWithoutContent(bool set)
        {
            _CanScrollWithoutContent = set;
        }

        /// <summary>
        /// Makes the first visible row lie offset rows from the given component. For example, a
        /// component at index 5 with offset -2 puts index 3 first, which shows the component in the
        /// third slot. A component not in the list gives IndexOf -1, so the request becomes offset
        /// - 1 and is then clamped.
        /// </summary>
        public void SetTopItem(ScreenComponent component, int offset)
        {
            if (_NeedToRecalculateLayout)
                RecalculateLayout();

            List<ScreenComponent> allItems = GetAllViewableDropDownItems();
            if (allItems != null)
            {
                int topMost = allItems.IndexOf(component) + offset;
                SetTopItem(topMost);
            }
            else
                SetTopItem(0);
        }

        /// <summary>
        /// Moves the window so that index is the first visible row. It clamps in two steps: first
        /// to at most the item count minus the slot count, then to at least 0. For example, with 10
        /// items and 4 slots, 8 becomes 6 and the down-side buttons are disabled. With 3 items the
        /// first step gives -1 and the second gives 0, so both sides are disabled.
        /// </summary>
        public void SetTopItem(int index)
        {
            // RecalculateLayout clears the flag before it calls back here, so this doesn't
            // recurse. That inner call applies the old index, and this call then applies the
            // requested one.
            if (_NeedToRecalculateLayout)
                RecalculateLayout();

            List<ScreenComponent> allItems = GetAllViewableDropDownItems();
            if (allItems == null)
            {
                // With no list the index resets to 0 and the buttons keep their current enabled
                // state.
                _TopMostItemIndex = 0;
                return;
            }

            _TopMostItemIndex = index;

            // Every button is re-enabled first, so only the ends reached by this call end up
            // disabled.
            if(_UpArrow != null)
            {
                _UpArrow.IsDisabled = false;
            }
            if (_DownArrow != null)
            {
                _DownArrow.IsDisabled = false;
            }
            if (_TopArrow != null)
            {
                _TopArrow.IsDisabled = false;
            }
            if (_BottomArrow != null)
            {
                _BottomArrow.IsDisabled = false;
            }
            if (_PageUp != null)
            {
                _PageUp.IsDisabled = false;
            }
            if (_PageDown != null)
            {
                _PageDown.IsDisabled = false;
            }

            // Because the test is >=, landing exactly on the last full page also disables the
            // down-side buttons.
            if (_TopMostItemIndex >= allItems.Count - this.TotalItemPositions)
            {
                _TopMostItemIndex = allItems.Count - this.TotalItemPositions;
                if (!_CanScrollWithoutContent)
                {
                    if (_DownArrow != null)
                    {
                        _DownArrow.IsDisabled = true;
                    }
                    if (_BottomArrow != null)
                    {
                        _BottomArrow.IsDisabled = true;
                    }
                    if (_PageDown != null)
                    {
                        _PageDown.IsDisabled = true;
                    }
                }
            }

            if (_TopMostItemIndex <= 0)
            {
                _TopMostItemIndex = 0;
                if (!_CanScrollWithoutContent)
                {
                    if (_UpArrow != null)
                    {
                        _UpArrow.IsDisabled = true;
                    }
                    if (_TopArrow != null)
                    {
                        _TopArrow.IsDisabled = true;
                    }
                    if (_PageUp != null)
                    {
                        _PageUp.IsDisabled = true;
                    }
                }
            }

            // Every non-null item is hidden, then only those from the top index up to the slot
            // count are placed in consecutive slots and shown. Null entries are left as they were.
            for (int x = 0; x < allItems.Count; x++)
            {
                if (allItems[x] != null )
                {
                    if (_ListItemPositions != null)
                    {
                        allItems[x].Visible = false;
                        if (x >= _TopMostItemIndex && x < this.TotalItemPositions + _TopMostItemIndex)
                        {
                            if ((x - _TopMostItemIndex) >= 0 && (x - _TopMostItemIndex) < _ListItemPositions.Count)
                            {
                                allItems[x].Position = _ListItemPositions[x - _TopMostItemIndex];
                                allItems[x].Visible = true;
                            }
                        }
                    }
                }
            }

            // Position as a fraction of the scrollable range. The denominator is at least 1, so
            // lists that fit the window report 0. For example, 10 items, 4 slots and top 3 give 3
            // / 6 = 0.5.
            float ListDenominator = allItems.Count - _ListItemPositions.Count <= 0 ? 1: allItems.Count - _ListItemPositions.Count;
            SetScrollBarPosition(_TopMostItemIndex / ListDenominator);
        }

        /// <summary>
        /// Both scroll bar helpers forward to the bar only when it is in use.
        /// </summary>
        public void SetScrollBarTickCount(int itemsPerPage, int totalItems)
        {
            if (_UsesScrollBar && _ScrollBar != null)
                _ScrollBar.SetAndCalculateScrollTicks(itemsPerPage, totalItems);
        }

        public void SetScrollBarPosition(float percentValue)
        {
            if (_UsesScrollBar && _ScrollBar != null)
                _ScrollBar.SetScrollPercent(percentValue);
        }

        /// <summary>
        /// Empties both the slots and the items; TotalItemPositions reads 0 until the next layout
        /// pass rebuilds the slots.
        /// </summary>
        public void ClearData()
        {
            if (_ListItemPositions != null)
                _ListItemPositions.Clear();

            ClearDropDownItems();
        }

        /// <summary>
        /// Fills the slot list from below the top button rows down to above the bottom rows.
        /// buttonCt counts the enabled groups, each reserving one row at the top and one at the
        /// bottom. For example, with Height 400, BorderSize 2, one group, item height 40 and
        /// Padding 2, the first slot is at Y 54 and the limit is 400 - 50 - 3 = 347. Slots fall at
        /// 54, 96 and so on up to 306, which gives 7.
        /// </summary>
        private void CalculateItemPlacements()
        {
            if (_ListItemPositions == null)
                _ListItemPositions = new List<Vector2>();

            _ListItemPositions.Clear();

            int buttonCt = 0;
            if (_UsesUpDownButtons)
                buttonCt++;
            if (_UsesPageUpPageDownButtons)
                buttonCt++;
            if (_UsesTopBottomButtons)
                buttonCt++;

            Vector2 topLeftPosition = new Vector2(BorderSize, (BorderSize * buttonCt) +  (_ScrollButtonHeight * buttonCt) + BorderSize);
            // The limit also subtracts one extra unit per group beyond BorderSize. A slot is added
            // only when its whole height fits above this limit.
            int eject = this.Height - _ScrollButtonHeight * buttonCt - (BorderSize + 1) * buttonCt;

            while ((topLeftPosition.Y + this.ItemSize.Y) <= eject)
            {
                _ListItemPositions.Add(topLeftPosition);
                topLeftPosition = new Vector2(topLeftPosition.X, topLeftPosition.Y + Padding + this.ItemSize.Y);
            }
        }

        /// <summary>
        /// Order matters here. The slots are built first because the scroll bar ticks and
        /// SetTopItem need their count. The flag is cleared before SetTopItem so that it doesn't
        /// call back into this method. Depth is then reassigned so every child gets its offset.
        /// </summary>
        protected override void RecalculateLayout()
        {
            this.CalculateItemPlacements();

            

            // Top-edge buttons stack downward from the corner in Top, PageUp, Up order, each
            // advancing by _ScrollButtonHeight + BorderSize.
            Vector2 topLeftPosition = new Vector2(BorderSize, BorderSize);

            int buttonCt = 0;
            #region position buttons
            if (_UsesTopBottomButtons)
            {
                if (_TopArrow != null)
                {
                    _TopArrow.Position = topLeftPosition;
                    topLeftPosition = new Vector2(topLeftPosition.X, topLeftPosition.Y + _ScrollButtonHeight + BorderSize);
                }
                buttonCt++;
            }
            if (_UsesPageUpPageDownButtons)
            {
                if (_PageUp != null)
                {
                    _PageUp.Position = topLeftPosition;
                    topLeftPosition = new Vector2(topLeftPosition.X, topLeftPosition.Y + _ScrollButtonHeight + BorderSize);
                }
                buttonCt++;
            }
            if (_UsesUpDownButtons)
            {
                // The count is raised before the bottom start is computed, so the start leaves
                // room for every used group. For example, with Height 400, BorderSize 2 and all
                // three groups, Top is at 2, PageUp 54, Up 106, Down 244, PageDown 296 and Bottom
                // 348, mirroring the top.
                buttonCt++;
                if (_UpArrow != null)
                {
                    _UpArrow.Position = topLeftPosition;
                }
                topLeftPosition = new Vector2(topLeftPosition.X, Height - (buttonCt * _ScrollButtonHeight) - buttonCt * BorderSize);
                if (_DownArrow != null)
                {
                    _DownArrow.Position = topLeftPosition;
                }
                topLeftPosition = new Vector2(topLeftPosition.X, topLeftPosition.Y + _ScrollButtonHeight + BorderSize);
            }
            else
            {
                // Without up/down buttons, the bottom start comes from the same formula using the
                // groups counted so far.
                topLeftPosition = new Vector2(topLeftPosition.X, Height - (buttonCt * _ScrollButtonHeight) - buttonCt * BorderSize);
            }


            #region setup and position _ScrollBar
            if (_UsesScrollBar && _ScrollBar != null)
            {
                // The bar fills the band between the top and bottom button rows along the right
                // edge. For example, with one group, Height 400 and BorderSize 2, it is 296 tall
                // and starts at Y 52.
                _ScrollBar.SetUpScrollBar(_ScrollBarWidth, Height - buttonCt * 2 * _ScrollButtonHeight - buttonCt * 2 * BorderSize, CustomColors.Stroke_Light, CustomColors.Background_Light, 1);
                _ScrollBar.Position = new Vector2(Width - BorderSize - _ScrollBar.Width, buttonCt * _ScrollButtonHeight + buttonCt * BorderSize);
            }
            #endregion
            
            if(_UsesPageUpPageDownButtons && _PageDown != null)
            {
                _PageDown.Position = topLeftPosition;
                topLeftPosition = new Vector2(topLeftPosition.X, topLeftPosition.Y + _ScrollButtonHeight + BorderSize);
            }
            
            if(_UsesTopBottomButtons && _BottomArrow != null)
            {
                _BottomArrow.Position = topLeftPosition;
                topLeftPosition = new Vector2(topLeftPosition.X, topLeftPosition.Y + _ScrollButtonHeight + BorderSize);
            }
            #endregion

            List<ScreenComponent> allItems = GetAllViewableDropDownItems();
            if (allItems != null && allItems.Count > 0)
            {
                if (this.ItemSize.X > 0 && this.ItemSize.Y > 0)
                {
                    // Ticks compare slots per page with the item count. Items are resized to
                    // ItemSize, which is narrower when the scroll bar is used.
                    SetScrollBarTickCount(_ListItemPositions.Count, allItems.Count);
                    foreach (ScreenComponent SC in allItems)
                    {
                        SC.Width = (int)ItemSize.X;
                        SC.Height = (int)ItemSize.Y;
                    }
                }
            }

            if (_Border != null)
            {
                _Border.Width = Width;
                _Border.Height = Height;
            }

            _NeedToRecalculateLayout = false;

            this.SetTopItem(_TopMostItemIndex);

            // This self-assignment runs the Depth setter, which pushes the depth offsets to every
            // child.
            this.Depth = this.Depth;

            ResetOriginalSize(Width, Height);
        }

        /// <summary>
        /// Child buttons and the scroll bar are removed before the base component.
        /// </summary>
        public override void RemoveComponent()
        {
            _UpArrow?.RemoveComponent();
            _DownArrow?.RemoveComponent();
            _TopArrow?.RemoveComponent();
            _BottomArrow?.RemoveComponent();
            _PageUp?.RemoveComponent();
            _PageDown?.RemoveComponent();
            _ScrollBar?.RemoveComponent();

            base.RemoveComponent();
        }

        public override void Dispose()
        {
            // RemoveComponent runs first so the children are detached, then each child and the
            // base are disposed.
            RemoveComponent();
            _UpArrow?.Dispose();
            _DownArrow?.Dispose();
            _TopArrow?.Dispose();
            _BottomArrow?.Dispose();
            _PageUp?.Dispose();
            _PageDown?.Dispose();
            _ScrollBar?.Dispose();
            base.Dispose();
        }
    }
}
