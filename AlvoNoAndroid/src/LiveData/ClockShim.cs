namespace AlvoNo.LiveData
{
    using System;
    using System.Reflection;
    using ContentManager.DataModel;
    using RENRORIX;
    using RENRORIX.Contracts;
    using RENRORIX.RENRORIXDownload;
    using Microsoft.Xna.Framework.Graphics;
    using static Logging;

    /// <summary>
    /// Adapts the clock to the content shim interface so a free-form item can host a clock.
    /// </summary>
    public class ClockShim : ClockComponent, IContentShim
    {
        internal LiveShimHelper _ShimHelper;
        protected FreeFormItemData _Data;
        protected ComponentCreationData _CreationData;

        /// <summary>
        /// This method will be shim for clock.
        /// </summary>
        /// <param name="creationdata"></param>
        /// <param name="data"></param>
        public ClockShim(ComponentCreationData creationdata, FreeFormItemData data)
            : base(creationdata.AttachedScreen,
                   creationdata.LiveDataComponent.ContentMgr,
                   creationdata.ParentPanel,
                   Guid.NewGuid().ToString(),
                   data.Width,
                   data.Height)
        {
            _CreationData = creationdata;
            _Data = data;

            // create the helper
            _ShimHelper = new LiveShimHelper(this, _CreationData, data);
        }

        /// <summary>
        /// This method will update the livedata information.
        /// </summary>
        /// <param name="payloadData"></param>
        /// <param name="evtCollection"></param>
        public void UpdateLiveDataInformation(Object payloadData, IMCPSystemEventCollection evtCollection)
        {
            // Live data payloads are not supported by a clock; receiving one ends the item with an
            // error.
            SetDone(StatusCodes.DoneError);
        }

        /// <summary>
        /// This method will update the cat feed information while its updating.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="evtCollection"></param>
        public void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            // treat cat feed same as dyn content for his purpose
            UpdateContentFeedInformation(content, evtCollection);
        }

        /// <summary>
        /// This method will reconfigure when an update to a content happened.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="evtCollection"></param>
        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            // determine the duration
            _ShimHelper.DetermineEventDuration(true);

            // A content object that is not ClockContent becomes null and is handled as an error.
            UpdateViaContent(content as ClockContent);
        }

        private void UpdateViaContent(ClockContent content)
        {
            if (content == null)
            {
                SetDone(StatusCodes.DoneError);
                return;
            }

            try
            {
                Name = content.Name;
                UsePageDuration = true;
                // Half the content resolution, capped at one second. For example, a resolution of
                // 60000 gives 1000, which selects once-a-minute updates; a resolution of 1000
                // gives 500, which updates every check.
                PageDuration = Math.Min(content.Resolution / 2.0, 1000);

                // update the datahelper in case the event parameters changed and the url parameters changed
                DataHelper = _CreationData.DataHelper;

                if (content.Layout != null)
                {
                    SetLayoutXml(content.Layout.InnerContent);
                }

                // initialize the helper
                _ShimHelper.InitializeContentBasedShim(content);

                // Setting this also adds the component to the attached screen, so it must come
                // last, after configuration.
                Initialized = true;
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.Error("Exception Update ClockShim by content.", ex);
                }
                SetDone(StatusCodes.DoneError);
            }
        }

        #region Properties

        #region IContentShim Members

        /// <summary>
        /// A base implementation due to this class being an RENRORIXGameComponent.
        /// </summary>
        public override bool Initialized
        {
            get
            {
                return base.Initialized;
            }
            set
            {
                base.Initialized = value;
                // Every assignment adds the component again, whether the value is true or false.
                AddComponent(_CreationData.AttachedScreen as GameScreen);
            }
        }

        // this will have to be overridden to dispose of local stuff
        public override void Dispose()
        {
            // Dispose must not be called twice, because the helper is null after the first call.
            _ShimHelper.Dispose();
            _ShimHelper = null;

            base.Dispose();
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
        #region Reflection

        /// <summary>
        /// The return value is true even when no property matches the name. It is false only if the
        /// get or set throws.
        /// </summary>
        public bool SetPropertyValue(string propName, Object propValue)
        {
            bool isPropertyFound = false;

            try
            {
                // get type of component
                Type compType = this.GetType();
                PropertyInfo prop = compType.GetProperty(propName);
                if (prop != null)
                {
                    prop.SetValue(this, propValue, null);
                }

                isPropertyFound = true;
            }
            catch (Exception)
            {
            }

            return isPropertyFound;
        }

        public bool GetPropertyValue(string propName, ref object propValue)
        {
            bool isPropertyFound = false;

            try
            {
                // get type of component
                Type compType = this.GetType();
                PropertyInfo prop = compType.GetProperty(propName);
                if (prop != null)
                {
                    propValue = prop.GetValue(this, null);
                }

                isPropertyFound = true;
            }
            catch (Exception)
            {
            }

            return isPropertyFound;
        }

        #endregion
        #endregion
    }
}
