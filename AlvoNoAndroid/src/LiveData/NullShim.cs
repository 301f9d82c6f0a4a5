namespace AlvoNo.LiveData
{
    using System;
    using System.Reflection;
    using ContentManager.DataModel;
    using ZalvaTro.Download;
    using RENRORIX;
    using RENRORIX.Contracts;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// NullShim for when we don't have any other Content Shims to offer.
    /// </summary>
    public class NullShim : ScreenComponent, IContentShim
    {
        protected FreeFormItemData _Data;
        protected ComponentCreationData _CreationData;

        public NullShim(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {

        }

        public NullShim(ComponentCreationData creationdata, FreeFormItemData data)
            : base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr, creationdata.ParentPanel)
        {
            _CreationData = creationdata;
            _Data = data;

            // Position adds the creation offsets, so the item sits relative to its band.
            Vector2 position = new Vector2()
                {
                    X = data.X + creationdata.OffsetX,
                    Y = data.Y + creationdata.OffsetY
                };

            Position = position;
            Width = _Data.Width;
            Height = _Data.Height;
        }

        #region IContentShim Members

        /// <summary>
        /// Always done, so the player moves on right away instead of waiting on an item with
        /// nothing to show.
        /// </summary>
        public override bool Done
        {
            // We would like to progress to next item by this fixing the teaser problem.
            // most of the time, a content shim will actually update components and set
            // its _Done to true
           get { return true; }
        }

        public override void SignalTicketOfItemReset()
        {
        }

        /// <summary>
        /// This method will update the livedata information.
        /// </summary>
        /// <param name="payloadData"></param>
        /// <param name="evtCollection"></param>
        public void UpdateLiveDataInformation(Object payloadData, IMCPSystemEventCollection evtCollection)
        {
        }

        /// <summary>
        /// This method will update the cat feed information while its updating.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="evtCollection"></param>
        public void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
        }

        /// <summary>
        /// This method will reconfigure when an update to a content happened.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="evtCollection"></param>
        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
        }

        public FreeFormItemData FreeFormItemData
        {
            get
            {
                return _Data;
            }
        }

        public ComponentCreationData CreationData
        {
            get
            {
                return _CreationData;
            }
        }

        #endregion

        /// <summary>
        /// The return value is true even when no property matches the name. It is false only if the
        /// get or set throws.
        /// </summary>
        public bool SetPropertyValue(string propName, Object propValue)
        {
            var isPropertyFound = false;
            try
            {
                // get type of component
                var compType = GetType();
                PropertyInfo prop = compType.GetProperty(propName);
                if (prop != null)
                {
                    prop.SetValue(this, propValue, null);
                }
                isPropertyFound = true;
            }
            catch (Exception)
            {
                // Property not valid, catching exception
            }

            return isPropertyFound;
        }
        public bool GetPropertyValue(string propName, ref Object propValue)
        {
            var isPropertyFound = false;

            try
            {
                // get type of component
                var compType = GetType();
                PropertyInfo prop = compType.GetProperty(propName);
                if (prop != null)
                {
                    propValue = prop.GetValue(this, null);
                }

                isPropertyFound = true;
            }
            catch (Exception)
            {
                // Property not valid, catching exception
            }

            return isPropertyFound;
        }
    }
}
