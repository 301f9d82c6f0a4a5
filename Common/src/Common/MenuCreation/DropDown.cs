/*
 * Shows a list of screen components stacked vertically inside a bordered screen, sorted into named
 * groups, each optionally shown under a header button. Items live in a dictionary keyed by group
 * id. Two flattened lists (with and without headers) are rebuilt lazily whenever the list flag is
 * set. Layout is recomputed from item size, border size and padding, either directly or on the
 * next Update when the layout flag is set. Header buttons and cleared items are placed in a queue
 * and disposed at the start of the next Update or in Dispose.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

using RENRORIX;
using RENRORIX.Component;
using RENRORIX.Contracts;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Common.MenuCreation
{
    public class DropDown : GameScreen
    {
        #region Properties

        // Grouping members
        
        #region Group Handling Info

        private bool _ShowGroupData = false;
        private bool _ShowGroupDataOnlyIfMoreThanOne = true;
        /// <summary>
        /// When set, removing the last item of a group also deletes that group and its header.
        /// </summary>
        private bool _RemoveGroupOnEmpty;
        private Color _GroupHeaderTextColor = Color.Black;
        private Color _GroupHeaderBackgroundColor = Color.Transparent;
        /// <summary>
        /// Group id to items; a null id is always stored under the empty-string key, which is the
        /// default group used by the one-argument AddItem and RemoveItem.
        /// </summary>
        private Dictionary<string, List<ScreenComponent>> _GroupedDropDownItems = new Dictionary<string, List<ScreenComponent>>();
        List<ScreenComponent> _AllNonHeaderDropDownItems;
        List<ScreenComponent> _AllDropDownItemsIncludingHeaders;
        /// <summary>
        /// Dirty flag for the two flattened lists; starts true so the first read builds them.
        /// </summary>
        bool _NeedToRecalculateAllDropDownItems = true;
        /// <summary>
        /// Returns the cached list, so callers see a list that is replaced, not updated, on the
        /// next rebuild.
        /// </summary>
        public List<ScreenComponent> GetAllNonHeaderDropDownItems()
        {
            if (_NeedToRecalculateAllDropDownItems)
            {
                RecalculateLists();
            }

            return _AllNonHeaderDropDownItems;
        }
        protected List<ScreenComponent> GetAllDropDownItemsWithHeaders()
        {
            if (_NeedToRecalculateAllDropDownItems)
            {
                RecalculateLists();
            }

            return _AllDropDownItemsIncludingHeaders;
        }
        /// <summary>
        /// Headers appear only when grouping is shown; otherwise the item-only list is returned.
        /// </summary>
        public List<ScreenComponent> GetAllViewableDropDownItems()
        {
            // default to the no group data
            if (!_ShowGroupData)
            {
                return GetAllNonHeaderDropDownItems();
            }

            // return with the data depending on group data setting
            return GetAllDropDownItemsWithHeaders();
        }
        /// <summary>
        /// Builds both flattened lists in dictionary key order. Fresh header buttons are created on
        /// every rebuild; the earlier ones are removed and queued for disposal.
        /// </summary>
        private void RecalculateLists()
        {
            _NeedToRecalculateAllDropDownItems = false;

            // Headers are the entries found only in the full list. They are detached now but
            // queued, because a rebuild can happen mid-frame, for example from the Depth setter or
            // RecalculateLayout.
            if (_AllDropDownItemsIncludingHeaders != null && _AllNonHeaderDropDownItems != null)
            {
                foreach (var oldHeader in _AllDropDownItemsIncludingHeaders.Except(_AllNonHeaderDropDownItems).ToList())
                {
                    oldHeader.RemoveComponent();
                    if (!_ComponentsQueuedToDispose.Contains(oldHeader))
                        _ComponentsQueuedToDispose.Add(oldHeader);
                }
            }

            _AllNonHeaderDropDownItems?.Clear();
            _AllDropDownItemsIncludingHeaders?.Clear();

            _AllNonHeaderDropDownItems = new List<ScreenComponent>();
            _AllDropDownItemsIncludingHeaders = new List<ScreenComponent>();

            if (_GroupedDropDownItems != null)
            {
                var keys = _GroupedDropDownItems?.Keys?.ToArray();
                if (keys != null)
                {
                    // Example: with grouping shown and the "more than one" rule on, one group
                    // gives no headers and two groups give headers. With that rule off, every
                    // group gets a header.
                    var addHeaders = _ShowGroupData && (_ShowGroupDataOnlyIfMoreThanOne && keys.Length > 1 || !_ShowGroupDataOnlyIfMoreThanOne);

                    foreach(var key in keys)
                    {
                        // only add header against our rules
                        if (addHeaders)
                        {
                            IconButton header = CreateNewHeader(key);
                            _AllDropDownItemsIncludingHeaders.Add(header);
                        }

                        // components are always added here
                        _AllDropDownItemsIncludingHeaders.AddRange(_GroupedDropDownItems[key]);
                        _AllNonHeaderDropDownItems.AddRange(_GroupedDropDownItems[key]);
                    }
                }
            }
        }

        /// <summary>
        /// The button id keeps the raw group key, so the ungrouped header has an empty id while it
        /// displays "UNGROUPED". RemoveItem finds headers by matching this id to the group key.
        /// </summary>
        private IconButton CreateNewHeader(string text)
        {
            var controlId = text ?? string.Empty;
            if (text == string.Empty)
            {
                text = "UNGROUPED";
            }
            // Created at 1x1 at the origin; RecalculateLayout later sets its real size and
            // position.
            IconButton header = new IconButton(
                controlId,
                this, // <- this is important its why we cant use the CreateNew for instantiation as it would only accept a normal "Parent" !
                _ContentManager, this,
                Vector2.Zero, 1, 1, // Position, Width, Height
                ButtonBase.ButtonType.Momentary, ButtonBase.OSButtonState.Up,
                string.Empty, string.Empty, string.Empty, null);
            header.SetUpButton(
                string.Empty, text, _GroupHeaderTextColor, Color.Transparent, 0.8f, 0,
                new Vector4(2,2,2,2), 
                IconButton.ContentAlignment.LEFT, _GroupHeaderBackgroundColor, _GroupHeaderBackgroundColor, 
                true, true);

            return header;
        }

        #endregion

        public int BorderSize { get { return _BorderSize; } }
        public int Padding { get { return _Padding; } }
        public Color AccentColor { get { return _AccentColor; }  }

        /// <summary>
        /// Items sit ITEM_DEPTH_OFFSET (-0.01) from the screen depth and the border shares the
        /// screen depth. Example: depth 0.5 puts the border at 0.5 and every item and header at
        /// 0.49.
        /// </summary>
        public override float Depth 
        { 
            get => base.Depth;
            set
            {
                base.Depth = value;

                // Set border depth last so nothing can be drawn over it
                if (_Border != null)
                {
                    _Border.Depth = base.Depth;
                }

                // set all item depths afterwards
                if (_GroupedDropDownItems != null)
                {
                    // Reading the list may trigger RecalculateLists, so fresh headers get their
                    // depth here too.
                    var allItems = GetAllDropDownItemsWithHeaders();
                    if(allItems != null)
                    {
                        foreach (var item in allItems)
                        {
                            item.Depth = base.Depth + ITEM_DEPTH_OFFSET;
                        }
                    }
                }
            }
        }

        public override Vector2 Position { 
            get => base.Position; 
            set
            {
                // Call base to set new screen position
                base.Position = value;

                // update border position aswell
                if (_Border != null)
                {
                    // The border stays at the screen's own origin, the same origin from which
                    // RecalculateLayout offsets items by the border size.
                    _Border.Position = Vector2.Zero;
                }

                RecalculateLayout();
            }
        }

        /// <summary>
        /// Setting this recomputes the layout at once rather than waiting for Update.
        /// </summary>
        public virtual Vector2 ItemSize
        {
            get { return _ItemSize; }
            set
            {
                _ItemSize = value;

                RecalculateLayout();
            }
        }

        #region Fields

        private int                     _BorderSize;
        private int                     _Padding;
        private Color                   _AccentColor            = Color.Black;
        private Vector2                 _ItemSize               = Vector2.Zero;

        #endregion

        #endregion

        #region Initialization

        protected SpriteAnimation _Border;
        List<ScreenComponent> _ComponentsQueuedToDispose = new List<ScreenComponent>();

        const float ITEM_DEPTH_OFFSET = -0.01f;

        /// <summary>
        /// Items and the border are created with this screen as their parent, which is why item
        /// positions are relative to it.
        /// </summary>
        public DropDown(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, string name, float depth) : 
            base(parentScreen, contentManager, name, panel, 1, 1)
        {
            _Initialized = true;
            Visible = false;

            // A 1x1 pixel sprite stretched to the full size and tinted with the accent color forms
            // the border background.
            _Border = new SpriteAnimation(this, contentManager, this);
            _Border.LoadNewSprite("Pixel.xnb", 1, 1, 0);

            // The border exists before this assignment, so the Depth setter applies the same depth
            // to it.
            Depth = depth + ITEM_DEPTH_OFFSET;
            BlocksDraw = false;
            BlocksInput = false;
            BlocksUpdate = false;
        }

        /// <summary>
        /// Only marks the layout dirty; the new size, border and padding take effect on the next
        /// Update or any later RecalculateLayout call.
        /// </summary>
        public void SetUpDropDown(Vector2 itemSize, Color accentColor, int borderSize, int spaceBetweenItems = 0)
        {
            // validate itemsize
            if (itemSize.X < 0 || itemSize.Y < 0)
            {
                _ItemSize = Vector2.Zero;
            }
            _ItemSize = itemSize;

            // Set border
            _AccentColor = accentColor;
            if (_Border != null)
                _Border.ScreenComponentColor = _AccentColor;

            // Border size is clamped to the range 0 to 50, and padding below zero becomes 0.
            if (borderSize < 0)
            {
                borderSize = 0;
            }
            if (borderSize > 50)
            {
                borderSize = 50;
            }
            _BorderSize = borderSize;

            // Set padding 
            if (spaceBetweenItems < 0)
            {
                spaceBetweenItems = 0;
            }
            _Padding = spaceBetweenItems;

            _NeedToRecalculateLayout = true;
        }

        /// <summary>
        /// Both flags are set so headers are rebuilt or dropped to match the new settings.
        /// </summary>
        public virtual void SetUpGroupHeaderInformation(
            bool showGrouping, bool removegrouponEmpty, bool showGroupsOnlyIfMoreThanOne, Color headerColor, Color headerbackgroundColor
            )
        {
            _ShowGroupData = showGrouping;
            _ShowGroupDataOnlyIfMoreThanOne = showGroupsOnlyIfMoreThanOne;
            _RemoveGroupOnEmpty = removegrouponEmpty;
            _GroupHeaderTextColor = headerColor;
            _GroupHeaderBackgroundColor = headerbackgroundColor;

            _NeedToRecalculateAllDropDownItems = true;
            _NeedToRecalculateLayout = true;
        }
        /// <summary>
        /// Returns true only when a new key was added; an existing group is left as is.
        /// </summary>
        public virtual bool AddGroup(string id)
        {
            var result = false;
            if (id == null)
            {
                id = string.Empty;
            }
            if (!_GroupedDropDownItems.ContainsKey(id))
            {
                _GroupedDropDownItems.Add(id, new List<ScreenComponent>());
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Items are detached from the screen but not queued for disposal here; the group key is
        /// then removed and both lists are marked for rebuilding.
        /// </summary>
        public virtual bool RemoveGroup(string id)
        {
            var result = false;
            if (id == null)
            {
                id = string.Empty;
            }
            if (_GroupedDropDownItems.ContainsKey(id))
            {
                foreach(var item in _GroupedDropDownItems[id])
                {
                    item.RemoveComponent();
                }
                _GroupedDropDownItems[id].Clear();
                _GroupedDropDownItems.Remove(id);
                _NeedToRecalculateLayout = true;
                _NeedToRecalculateAllDropDownItems = true;
                result = true;
            }
            return result;
        }
        public virtual bool AddItem(ScreenComponent _item)
        {
            return AddItem(_item, string.Empty);
        }
        /// <summary>
        /// Only the target group is checked for duplicates, so one component could sit in two
        /// groups. The item gets the item depth at once, before any rebuild.
        /// </summary>
        public virtual bool AddItem(ScreenComponent _item, string groupId)
        {
            var result = false;
            if (groupId == null)
            {
                groupId = string.Empty;
            }
            // A new group is created holding just this item.
            if (!_GroupedDropDownItems.ContainsKey(groupId))
            {
                _GroupedDropDownItems.Add(groupId, new List<ScreenComponent>() { _item }); ;
                _item.Depth = Depth + ITEM_DEPTH_OFFSET;
                result = true;
            }
            else
            {
                if (!_GroupedDropDownItems[groupId].Contains(_item))
                {
                    _GroupedDropDownItems[groupId].Add(_item);
                    _item.Depth = Depth + ITEM_DEPTH_OFFSET;
                    result = true;
                }
            }
            _NeedToRecalculateLayout |= result;
            // The list flag follows the layout flag, so a pending layout change also forces a list
            // rebuild.
            _NeedToRecalculateAllDropDownItems |= _NeedToRecalculateLayout;
            return result;
        }
        public virtual bool RemoveItem(ScreenComponent _item)
        {
            return RemoveItem(_item, string.Empty);
        }
        /// <summary>
        /// Returns false if the group or the item is not found, and the group id must match the one
        /// used when the item was added.
        /// </summary>
        public virtual bool RemoveItem(ScreenComponent _item, string groupId)
        {
            var result = false;
            if(groupId == null)
            {
                groupId = string.Empty;
            }
            if (_GroupedDropDownItems.ContainsKey(groupId))
            {
                if (_GroupedDropDownItems[groupId].Contains(_item))
                {
                    _GroupedDropDownItems[groupId].Remove(_item);
                    result = true;
                    // The header is disposed straight away instead of being queued, and the list
                    // flag set below drops it from the rebuilt lists.
                    if (_RemoveGroupOnEmpty && _GroupedDropDownItems[groupId].Count < 1)
                    {
                        var header = GetAllDropDownItemsWithHeaders().FirstOrDefault(a => a is IconButton && (a as IconButton).ButtonID == groupId) as IconButton;
                        if (header != null)
                        {
                            header.RemoveComponent();
                            header.Dispose();
                            _AllDropDownItemsIncludingHeaders.Remove(header);
                            result = true;
                        }
                        result |= _GroupedDropDownItems.Remove(groupId);
                    }
                }
            }
            _NeedToRecalculateLayout |= result;
            _NeedToRecalculateAllDropDownItems |= _NeedToRecalculateLayout;
            return result;
        }

        /// <summary>
        /// Each viewable entry, headers included, gets the full item size and is placed below the
        /// previous one, starting at (BorderSize, BorderSize). Example: border 2, item size 100x20,
        /// padding 4, three entries go to y = 2, 26, 50. The border is 104 wide and 4 + 60 + 8 = 72
        /// high, and this screen takes that size. With no entries, or a zero item size, the screen
        /// stays 1x1.
        /// </summary>
        protected virtual void RecalculateLayout()
        {
            // Set first to small values
            Width = 1;
            Height = 1;

            // How much we will move for each drop down item
            var yDisplacement = new Vector2(_BorderSize, _BorderSize);

            // Position using the given data
            var allViewableItems = GetAllViewableDropDownItems();
            if (allViewableItems != null &&
                allViewableItems.Count > 0 &&
                _ItemSize.X > 0 &&
                _ItemSize.Y > 0)
            {
                foreach (var item in allViewableItems)
                {
                    // The float size is truncated to int, so 20.7 becomes 20 for the item while y
                    // still advances by 20.7.
                    item.Width = (int)_ItemSize.X; // Width has to stay the same for all items, but height can vary
                    item.Height = (int)_ItemSize.Y;
                    item.Position = yDisplacement;

                    yDisplacement.Y += _ItemSize.Y + _Padding;
                }

                // Set border aswell
                if (_Border != null)
                {
                    _Border.Width = (int)(2 * _BorderSize + _ItemSize.X); // note width always stays the same
                    _Border.Height = (int)(2 * _BorderSize + allViewableItems.Count * _ItemSize.Y);
                    // padding between buttons
                    if (allViewableItems.Count > 1)
                        _Border.Height += (allViewableItems.Count - 1) * _Padding;

                    // Set this window too
                    Width = _Border.Width;
                    Height = _Border.Height;
                }
            }

            // Save new size to original rect
            ResetOriginalSize(Width, Height);

            _NeedToRecalculateLayout = false;
        }

        #endregion

        #region Update

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // Update position offsets
            if (_NeedToRecalculateLayout)
            {
                // Layout runs before the disposal queue is drained and before base.Update, so
                // children are positioned before they update.
                RecalculateLayout();
            }

            CleanUpDisposalQueue();

            // Always call base at end first to update any controls we want to
            base.Update(gameTime);
        }

        /// <summary>
        /// Each queued component is detached and then disposed, and the queue is emptied so nothing
        /// is disposed twice in a later frame.
        /// </summary>
        private void CleanUpDisposalQueue()
        {
            if (_ComponentsQueuedToDispose != null && _ComponentsQueuedToDispose.Any())
            {
                foreach (var item in _ComponentsQueuedToDispose)
                {
                    item.RemoveComponent();
                    item.Dispose();
                }
                _ComponentsQueuedToDispose.Clear();
            }
        }

        #endregion

        #region Public Interface to hide "Component" functionality

        public void ShowDropDown()
        {
            Visible = true;
        }


        public void HideDropDown()
        {
            Visible = false;
        }


        /// <summary>
        /// Items are detached now but only disposed on the next Update or Dispose. The following
        /// layout call rebuilds the now empty lists and shrinks the screen to 1x1.
        /// </summary>
        public void ClearDropDownItems()
        {
            CleanUpDropDownItems();
            RecalculateLayout();
        }

        #endregion

        /// <summary>
        /// Queues every item and header, and clears the groups themselves, so AddItem starts again
        /// from no groups.
        /// </summary>
        private void CleanUpDropDownItems()
        {
            var allItems = GetAllDropDownItemsWithHeaders();
            if (allItems != null)
            {
                _ComponentsQueuedToDispose.AddRange(allItems);
                foreach (var item in allItems)
                {
                    item.RemoveComponent();
                }
            }
            _GroupedDropDownItems?.Clear();
            _NeedToRecalculateAllDropDownItems = true;
        }

        /// <summary>
        /// Dispose system resources.
        /// </summary>
        public override void Dispose()
        {
            // Detaching first takes the screen out of the engine before its children are disposed;
            // the queue is drained here because no further Update will run.
            RemoveComponent();

            CleanUpDropDownItems();
            CleanUpDisposalQueue();

            // Dispose of background border
            _Border?.RemoveComponent();
            _Border?.Dispose();
            _Border = null;

            base.Dispose();
        }



        /// <summary>
        /// Removes this screen from the engine's screen list as well as from its parent.
        /// </summary>
        public override void RemoveComponent()
        {
            _Engine?.RemoveGameScreen(this);
            base.RemoveComponent();
        }

        #region Field

        /// <summary>
        /// Protected so subclasses can request a layout pass on the next Update.
        /// </summary>
        protected bool _NeedToRecalculateLayout = false;

        #endregion
    }
}
