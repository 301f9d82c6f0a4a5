using System;
using System.Linq;
using System.Linq.Expressions;
using ContentManager.DataModel;
using Microsoft.Xna.Framework;
using RENRORIX;
using RENRORIX.Contracts;
using static Logging;
using AlvoNo.LiveData;

namespace AlvoNo
{
    /// <summary>
    /// This derivation is the base for all Live Data like row, column and field components.
    /// All these types of components in the system are made up of a RENRORIX background component, some text based on Live Data
    /// and can be made up of a RENRORIX foreground component. Where there is a foreground component, all the field specific logic
    /// is inside the derived RENRORIX component, so these can be called as Hybrid components. You can identify when these are hybrid
    /// by the data property HybridGroup which is the name of the type of component you expect to find in the datahelper.
    /// If there is no foreground shim, then the information about this field is expected to be directly used in the Update method.
    /// </summary>
    public class LiveDataBaseComponent : ILiveDataComponent, IDisposable
    {
        protected const float DecreasedDepth = -0.001f;

        // This is the ItemCount on the band level. We need to cache this
        // to efficiently calculate the BaseDepth on each field.
        protected int _TotalItemCount;

        // The hybrid after effect component, that is the actual rendering component.
        protected HybridShim _ForegroundShim;

        // The needed properties to create the instance.
        protected ComponentCreationData _CreationData;

        // The basic configuration data for this instance.
        protected FreeFormItemData _Data;

        // We hide when we are being created, and we only do so once.
        protected bool _ShowWhenReady;

        // We need to figure out whether this component is anchored to either side
        protected bool AnchorTop;
        protected bool AnchorBottom;
        protected bool AnchorLeft;
        protected bool AnchorRight;
        protected bool AnyAnchor;
        private Vector2 _OriginalBandSize;

        /// <summary>
        /// The constructor keeps _TotalItemCount above ZIndex, so the depth multiplier is at least
        /// 1 and every item stays below the band depth. For example, TotalItems 2 with ZIndex 4
        /// gives a count of 5 and a multiplier of 1.
        /// </summary>
        public LiveDataBaseComponent(ComponentCreationData creationdata, FreeFormItemData data)
        {
            // Cache this. Will be needed to be able to update the hybrid component.
            _CreationData = creationdata;
            _Data = data;

            // Cache the number of items there are. The depth works on priority, but the X3D
            // renders with bigger depth further away. So we need to know how many correct
            // depth there is so we can calculate it's proper place relative to what it should
            // be rendered at.
            _TotalItemCount = Math.Max(creationdata.TotalItems, data.ZIndex + 1);
        }

        ~LiveDataBaseComponent()
        {
            Dispose(false);
        }

        #region ILiveDataComponent Members

        public FreeFormItemData Data
        {
            get { return _Data; }
        }

        public string Label
        {
            get
            {
                // Falls back to Name when Label is null or empty.
                if (string.IsNullOrEmpty(_Data.Label))
                {
                    return _Data.Name;
                }

                return _Data.Label;
            }
        }

        protected bool _Visible = true;
        #endregion

        #region IGameComponent Members

        public bool Done
        {
            // An item with no foreground counts as finished.
            get { return _ForegroundShim == null || _ForegroundShim.Done; }
        }

        protected float BaseDepth
        {
            // Each item sits below the band depth by 0.001 per step of (_TotalItemCount - ZIndex),
            // so a higher ZIndex lands nearer the band depth. For example, with BandDepth 0.5 and
            // 3 items, ZIndex 0 gives 0.497 and ZIndex 2 gives 0.499.
            get { return _CreationData.BandDepth + (DecreasedDepth * (this._TotalItemCount - this._Data.ZIndex)); }
        }

        protected float InnerComponentDepth
        {
            // The foreground sits one further step of 0.001 below the item's own base depth.
            get { return BaseDepth + DecreasedDepth; }
        }

        public virtual void Create()
        {
            if (_CreationData.AttachedScreen != null
              && _CreationData.ParentPanel != null
              && _CreationData.LiveDataComponent != null
              && _Data != null)
            {
                //
                // Create potential sub-part component
                //
                CreateHybridComponent();

                //
                // Configure and initialize the hybrid component
                //
                if (_ForegroundShim != null)
                {
                    _ForegroundShim.Depth = InnerComponentDepth;
                    _ForegroundShim.Initialized = true;
                    _ForegroundShim.Visible = true;
                }
                // DepthChanged is virtual, so derived types also get their depth applied at
                // creation.
                DepthChanged();
            }
        }

        public virtual void UpdateEventData()
        {
            if (_CreationData.AttachedScreen != null
              && _CreationData.ParentPanel != null)
            {
                try
                {
                    if (_ForegroundShim != null)
                    {
                        UpdateShim();
                    }
                }
                catch ( Exception ex )
                {
                    Logger.Error( "There is a problem in update - LiveDataBaseComponent.", ex );
                }
            }
        }

        public virtual void DepthChanged()
        {
            if (_ForegroundShim != null)
            {
                _ForegroundShim.Depth = InnerComponentDepth;
            }
        }

        public virtual void Hide()
        {
            _Visible = false;
            if (_ForegroundShim != null)
            {
                _ForegroundShim.Visible = _Visible;
            }
        }

        public virtual void Show()
        {
            _Visible = true;
            if (_ForegroundShim != null)
            {
                _ForegroundShim.Visible = _Visible;
            }
        }

        public virtual void ShowWhenReady()
        {
            _ShowWhenReady = true;
        }

        protected virtual void CreateHybridComponent()
        {
            try
            {
                _ForegroundShim = new HybridShim(_CreationData, _Data);

                // This will only ever be a field
                if (_Data.BackgroundUrl != null && _CreationData.DataHelper != null)
                {
                    // The background is placed at the item position plus the creation offset and
                    // given the item's data size.
                    var bo = new Vector2 {X = _Data.X + _CreationData.OffsetX, Y = _Data.Y + _CreationData.OffsetY};
                    _ForegroundShim.BackgroundPos = bo;
                    _ForegroundShim.BackgroundWidth = Data.Width;
                    _ForegroundShim.BackgroundHeight = Data.Height;
                    _ForegroundShim.LoadBackground();
                }
            }
            catch (Exception e)
            {
                // On failure the shim is disposed and cleared, so the null checks elsewhere treat
                // the item as having no foreground.
                Logger.Error("Problem creating Live Data field component", e);
                if (_ForegroundShim != null)
                    _ForegroundShim.Dispose();

                _ForegroundShim = null;
            }
        }

        protected virtual void UpdateShim()
        {
            if (_ForegroundShim == null)
                return;

            // This will be key even if the icon doesnt change - in the case of frame number
            _ForegroundShim.UpdateLiveDataInformation(null, null);

            AdjustAnchors();

            // The foreground keeps the visibility that Hide or Show last gave it.
            _ForegroundShim.Visible = _Visible;
        }

        /// <summary>
        /// Some components are a wrapper to and endpoint field. When that's the case, we have been given a RENRORIX
        /// "Foreground shim" and a InnerImplementationType. Commands which are initially received by this component
        /// are passed onto the hybrid foreground - since you can control a LiveData Field component directly using
        /// commands (for example when a key is pressed to display different overlays on the screen, those triggers
        /// has the ability to direct the media player to "next" or "seek" etc.
        /// </summary>
        public bool PassMediaCommandToShim(MediaCommands command, object data)
        {
            bool returnValue = false;

            //
            // Handle MediaCommands
            //
            if (_ForegroundShim != null)
            {
                returnValue = _ForegroundShim.PassMediaCommandToShim(command, data);
            }

            // Returns false when there is no foreground to take the command.
            return returnValue;
        }

        public void SignalTicketOfItemReset()
        {
            if (_ForegroundShim != null)
            {
                _ForegroundShim?.SignalTicketOfItemReset();
            }
        }

        #endregion

        private void AdjustAnchors()
        {
            if (!AnyAnchor)
            {
                return;
            }
            
            // The field has anchored itself to one of the bands walls (or the centre of it)
            // and also how we can tell that it wants to grow and shrink. So here we'll adjust the
            // fields according to the band screen widths.
            // For example if it anchors itself left, we won't need to change it as it will depend on the previous fields
            // movements and ultimately the band. However, if it anchors to the bottom, we need to handle it's height
            // by figuring out how far the field should be from the bottom of the band and adjust it's height depending
            // on those numbers. In this case we'll already know the height since the Ticker components computed their
            // own height in the Create function before the fields ever calculate this. In the case of charts or image
            // fields (which dont compute their own size before the fields calculate themselves) we'll de facto know
            // their image height (if an image).  In the case of chart the field rectangle will dicate the final
            // size for the chart component.
            float newY, newHeight;
            float newX, newWidth;

            if (this.AnchorTop && this.AnchorBottom)
            {
                // Keeps the original gap to the band's bottom edge and stretches the height to
                // fill the current panel. For example, with an original band height of 100, Y 20
                // and height 30, the gap is 50. A panel of 160 then gives a height of 160 - 50 -
                // 20 = 90.
                float distanceFromBottom = OriginalBandSize.Y - _Data.Y - _Data.Height;
                newY = _Data.Y;
                newHeight = _CreationData.ParentPanel.Height - distanceFromBottom - _Data.Y;
            }
            else if (this.AnchorBottom)
            {
                // Keeps the original gap to the bottom edge and moves the item instead of resizing
                // it. With the same numbers, Y becomes 160 - 50 - 30 = 80.
                float distanceFromBottom = OriginalBandSize.Y - _Data.Y - _Data.Height;
                newY = _CreationData.ParentPanel.Height - distanceFromBottom - _Data.Height;
                newHeight = _Data.Height;
            }
            else
            {
                newY = _Data.Y;
                newHeight = _Data.Height;
            }

            if (this.AnchorLeft && this.AnchorRight)
            {
                // Follows the same rule as the vertical case, using the original band width and
                // the current panel width.
                float distanceFromRight = OriginalBandSize.X - _Data.X - _Data.Width;
                newX = _Data.X;
                newWidth = _CreationData.ParentPanel.Width - distanceFromRight - _Data.X;
            }
            else if (this.AnchorRight)
            {
                float distanceFromRight = OriginalBandSize.X - _Data.X - _Data.Width;
                newX = _CreationData.ParentPanel.Width - distanceFromRight - _Data.Width;
                newWidth = _Data.Width;
            }
            else
            {
                newX = _Data.X;
                newWidth = _Data.Width;
            }

            if (this._ForegroundShim != null)
            {
                _ForegroundShim.Position = new Vector2(newX, newY);

                // The size is truncated to int, and it is only written when the truncated value
                // differs from the current one.
                if (_ForegroundShim.Width != (int)newWidth)
                {
                    _ForegroundShim.Width = (int)newWidth;
                }

                if (_ForegroundShim.Height != (int) newHeight)
                {
                    _ForegroundShim.Height = (int)newHeight;
                }
            }
        }

        public Vector2 OriginalBandSize
        {
            get { return _OriginalBandSize; }
            // Setting the size re-reads the anchors. Until it is set, AnyAnchor stays false and
            // AdjustAnchors does nothing.
            set
            {
                _OriginalBandSize = value;

                // Parse the anchor settings
                ParseAnchors();
            }
        }

        protected void ParseAnchors()
        {
            // With no constraints, or an original band size under 5 on either axis, no anchor
            // adjustment happens. The individual Anchor flags keep whatever they held before.
            if (_Data?.Constraints == null || !_Data.Constraints.Any() || OriginalBandSize.X < 5 ||
                OriginalBandSize.Y < 5)
            {
                AnyAnchor = false;
                return;
            }

            // Matching is on the whole constraint string, ignoring case. Any other spelling or
            // spacing is not recognised.
            this.AnchorTop = _Data.Constraints.Contains("Top=_row.Top", StringComparer.InvariantCultureIgnoreCase);
            this.AnchorBottom = _Data.Constraints.Contains("Bottom=_row.Bottom", StringComparer.InvariantCultureIgnoreCase);
            this.AnchorLeft = _Data.Constraints.Contains("Left=_row.Left", StringComparer.InvariantCultureIgnoreCase);
            this.AnchorRight = _Data.Constraints.Contains("Right=_row.Right", StringComparer.InvariantCultureIgnoreCase);
            // AnyAnchor is taken before the top and left defaults below are applied, so the
            // defaults alone never switch on the anchor adjustment.
            this.AnyAnchor = AnchorTop | AnchorBottom | AnchorLeft | AnchorRight;


            // Defaults to top left if nothing specified
            if (!AnchorTop && !AnchorBottom)
            {
                AnchorTop = true;
            }

            if (!AnchorLeft && !AnchorRight)
            {
                AnchorLeft = true;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            _CreationData = null;

            if (_ForegroundShim != null)
            {
                _ForegroundShim.Dispose();
                // Clearing the field lets a repeated Dispose pass over the shim.
                _ForegroundShim = null;
            }

            // Called after cleanup so the finalizer does not run again for this instance.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// This method is used simply to add the foreground component to a parent screen.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public bool AddComponent(IGameScreen parent)
        {
            var addedOk = false;
            if (_ForegroundShim != null)
            {
                // A parent that is not an GameScreen is passed on as null. With no foreground,
                // the result is false.
                addedOk = _ForegroundShim.AddComponent(parent as GameScreen);
            }
            return addedOk;
        }

        /// <summary>
        ///  Undoes the AddComponentTo for Fields.
        /// </summary>
        /// <returns></returns>
        public void RemoveComponent()
        {
            if (_ForegroundShim != null)
            {
                _ForegroundShim?.RemoveComponent();
            }
        }
    }
}
