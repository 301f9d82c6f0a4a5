/*
 * Adapts the control-pad live-data component to the content-shim contract so it can be fed from
 * content items. A content item from either feed entry point resets the startup state and event
 * list. It then copies the name, alternate id, transitions, data format, layout, animation and
 * join text from the ControlPanelContent and sets Initialized, which also adds the component to
 * the attached screen. With the state back at Uninitialized, the next live-data tick can run
 * Startup again with the new settings. Live-data payloads are not drawn; they end the item at once
 * with an error status.
 */
using System;
using System.Reflection;
using ContentManager.DataModel;
using ZalvaTro.Download;
using AlvoNo.Web;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using Microsoft.Xna.Framework;

namespace AlvoNo.LiveData
{
    public class ControlPadShim : ControlPadComponent,  IContentShim
    {
        private LiveShimHelper _ShimHelper;
        #region Constructor

        protected FreeFormItemData _Data;
        protected ComponentCreationData _CreationData;
        /// <summary>
        /// Each instance is named with a fresh GUID string and sized from the free-form item's
        /// width and height.
        /// </summary>
        public ControlPadShim(ComponentCreationData creationdata, FreeFormItemData data) : base(creationdata.AttachedScreen, creationdata.LiveDataComponent.ContentMgr, creationdata.ParentPanel, Guid.NewGuid().ToString(), data.Width, data.Height)
        {
            _CreationData = creationdata;
            _Data = data;
            _ShimHelper = new LiveShimHelper(this, _CreationData, data);
        }
        #endregion
        #region IShim
        public void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection)
        {
            // currently we have no custom data that we would want painted, so just
            // force the event as done
            SetDone(StatusCodes.DoneError);
        }

        public void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            UpdateContentFeedInformation(content, evtCollection);
        }

        /// <summary>
        /// Category and content feeds share this path; the cast gives null for any content that is
        /// not a ControlPanelContent, and UpdateViaContent ends such an item with DoneError.
        /// </summary>
        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            _ShimHelper.DetermineEventDuration(true);
            UpdateViaContent(content as ControlPanelContent);
        }

        private void UpdateViaContent(ControlPanelContent content)
        {
            // Returning to Uninitialized lets the inherited Startup run again on the next
            // UpdateLiveData tick and reload with the new item's settings.
            _RunStartupState = StartupState.Uninitialized;
            _LiveDataContainer?.EventList?.Clear();
            LoadedOnce = false;
            if (_LiveDataContainer != null)
                _LiveDataContainer.EventList?.Clear();

            if (content == null)
            {
                SetDone(StatusCodes.DoneError);
                return;
            }
            try
            {
                Name = content.Name;
                DataHelper = _CreationData.DataHelper;
                Guid g;
                // we need to pull out the ALT guids
                if (Guid.TryParse(content.AlternateContentUniqueId, out g))
                {
                    AlternateContentGuid = g;
                }

                _ShimHelper.SetTransitions(content);

                // When a section is absent its setter is still called, with an empty string, so
                // the setter runs for every item.
                if (content.DataFormat != null)
                    SetDataFormat(content.DataFormat.InnerContent);
                else
                    SetDataFormat(String.Empty);

                if (content.Layout != null)
                    SetLayoutXml(content.Layout.InnerContent);
                else
                    SetLayoutXml(String.Empty);

                // Animation is the one section with no empty fallback; when absent, SetAnimation
                // is not called at all.
                if (content.Animation != null)
                    SetAnimation(content.Animation);
                if (content.JoinText != null)
                    SetJoinText(content.JoinText.InnerContent);
                else
                    SetJoinText(string.Empty);
                _ShimHelper.InitializeContentBasedShim(content);
                // This assignment goes through the Initialized override below, which also adds the
                // component to the attached screen.
                Initialized = true;
            }
            catch (Exception ex)
            {
                if (_Log != null)
                    _Log.Error("Exception Update LiveDataShim by content.", ex);
                SetDone(StatusCodes.DoneError);
            }
        }
        #endregion

        #region base overrides
        public override bool Initialized
        {
            get
            {
                return base.Initialized;
            }
            // Every assignment, false included, calls AddComponent; the screen is cast with as, so
            // a screen that is not a GameScreen is passed as null.
            set
            {
                base.Initialized = value;
                AddComponent(_CreationData.AttachedScreen as GameScreen);
            }
        }
        public override void Dispose()
        {
            // The helper is disposed and cleared before the base; the null-conditional call lets a
            // repeated Dispose skip it.
            _ShimHelper?.Dispose();
            _ShimHelper = null;
            base.Dispose();
        }
        #endregion
        public FreeFormItemData FreeFormItemData => _Data;

        public ComponentCreationData CreationData => _CreationData;

        /// <summary>
        /// Looks up a public property by name on the runtime type. The result is true whenever
        /// nothing throws, even when no property has that name; a throwing setter or a value of the
        /// wrong type gives false.
        /// </summary>
        public bool SetPropertyValue(string propName, object propValue)
        {
            bool bRet = false;
            try
            {
                PropertyInfo propInfo = this.GetType().GetProperty(propName);
                if (propInfo != null)
                    propInfo.SetValue(this, propValue);   

                bRet = true;
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// When the name matches no property, propValue keeps what the caller passed in and the
        /// result is still true.
        /// </summary>
        public bool GetPropertyValue(string propName, ref object propValue)
        {
            bool bRet = false;
            try
            {
                PropertyInfo propInfo = this.GetType().GetProperty(propName);
                if (propInfo != null)
                    propValue = propInfo.GetValue(this);

                bRet = true;
            }
            catch (Exception)
            {
            }
            return bRet;
        }
    }
}
