/*
 * Holds a generic wrapper that passes data through temp, transfer and last-processed slots, and a
 * live-data receiver that is configured only from EventListContent items. Payload updates are
 * refused by marking the receiver done with an error. A content update resets the startup state
 * and the event list, then feeds the item's data format, layout, animation, join text and dynamic
 * URL to the base component's setters. Setting Initialized then adds the component to the attached
 * screen. StorageVisualLayout pairs layout XML with a Type.
 */
using System;
using System.Reflection;
using Common.Component;
using Common.DataManagement;
using ContentManager.DataModel;
using static Logging;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace AlvoNo.LiveData
{
    /// <summary>
    /// Moves data in two steps: TransferTempData takes staged XML into the transfer slot and raises
    /// NewDataToProcess, then TransferFinalData moves the transfer slots into the last-processed
    /// slots and clears the flag. TransferNativeData is never set here; it has to be filled between
    /// the two steps.
    /// </summary>
    public class LDCDataWrapper<T>
    {
        /// <summary>
        /// Gates TransferTempData: XML staged in TempXmlData without this flag is not moved.
        /// </summary>
        public bool TempDataSet;
        public string TempXmlData = String.Empty;
        public string TransferXmlData = string.Empty;
        public string LastProcessedXmlData = string.Empty;

        public T LastProcessedNativeData;
        public T TransferNativeData;
        
        public bool NewDataToProcess;
        public T Item;

        public virtual void TransferTempData()
        {
            if (TempDataSet)
            {
                TransferXmlData = TempXmlData;
                NewDataToProcess = TempDataSet;
                // After a transfer the temp slot holds null, not an empty string.
                TempXmlData = null;
                TempDataSet = false;
            }
        } 
        public virtual void TransferFinalData()
        {
            // Not gated by NewDataToProcess: a second call in a row copies the null left in
            // TransferXmlData and default(T) into the last-processed slots.
            LastProcessedXmlData = TransferXmlData;
            TransferXmlData = null;
            LastProcessedNativeData = TransferNativeData;
            TransferNativeData = default(T);
            NewDataToProcess = false;
        }
    }
    public class LiveDataShim : LiveDataReceiverComponent, IContentShim
    {
        private LiveShimHelper _ShimHelper;

        protected FreeFormItemData _Data;
        protected ComponentCreationData _CreationData;

        /// <summary>
        /// The base component gets a new GUID string as its name and the item's width and height.
        /// Notification, the data helper and region text format are taken from the creation data.
        /// </summary>
        public LiveDataShim(ComponentCreationData creationdata, FreeFormItemData data)
            : base(creationdata.AttachedScreen,
                   creationdata.LiveDataComponent.ContentMgr,
                   creationdata.ParentPanel,
                   Guid.NewGuid().ToString(),
                   data.Width,
                   data.Height)
        {
            _CreationData = creationdata;
            _Data = data;
            _ShimHelper = new LiveShimHelper(this,_CreationData, data);
            ItemNotify = _CreationData.LiveDataComponent.ItemNotify;
            DataHelper = _CreationData.DataHelper;
            RegionTextFormat = _CreationData.LiveDataComponent.RegionTextFormat;
        }

        #region IContentShim Interface Implementation

        #region Public Methods
        public void UpdateLiveDataInformation(object payloadData, IMCPSystemEventCollection evtCollection )
        {
            // Payload updates are not supported, so every call ends done with an error.
            SetDone(StatusCodes.DoneError);
        }
        public void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            UpdateContentFeedInformation(content, evtCollection);
        }
        public void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection)
        {
            _ShimHelper.DetermineEventDuration(true);
            // Content that is not an EventListContent becomes null and ends done with an error.
            UpdateViaContent(content as EventListContent);
        }

        private void UpdateViaContent(EventListContent content)
        {
            // State is reset before the null check, so null or failing content leaves an empty
            // event list and LoadedOnce false.
            _RunStartupState = StartupState.Uninitialized;
            _LiveDataContainer.EventList.Clear();
            LoadedOnce = false;
            if (content == null)
            {
                SetDone(StatusCodes.DoneError);
            }
            else
            {
                try
                {
                    // Replaces the GUID name given in the constructor with the content's id.
                    Name = content.UniqueId.ToString();
                    DataHelper = _CreationData.DataHelper;

                    Guid alternateGuid;
                    // A missing or malformed id leaves AlternateContentGuid unchanged.
                    if (Guid.TryParse(content.AlternateContentUniqueId, out alternateGuid))
                    {
                        AlternateContentGuid = alternateGuid;
                    }
                    _ShimHelper.SetTransitions(content);
                    // Missing data format, layout and join text are passed as empty strings and so
                    // overwrite earlier values; a missing animation leaves the earlier one in
                    // place.
                    if (content.DataFormat != null)
                    {
                        SetDataFormat(content.DataFormat.InnerContent);
                    }
                    else
                    {
                        SetDataFormat(String.Empty);
                    }
                    if (content.Layout != null)
                    {
                        SetLayoutXml(content.Layout.InnerContent);
                    }
                    else
                    {
                        SetLayoutXml(String.Empty);
                    }
                    if (content.Animation != null)
                    {
                        SetAnimation(content.Animation);
                    }
                    if (content.JoinText != null)
                    {
                        SetJoinText(content.JoinText.InnerContent);
                    }
                    else
                    {
                        SetJoinText(String.Empty);
                    }
                    // The interval goes in as milliseconds; two minutes becomes 120000.
                    SetDataFile(content.DynamicUrl, content.UpdateInterval.TotalMilliseconds);
                    _ShimHelper.InitializeContentBasedShim(content);
                    // The Initialized override also adds this component to the attached screen.
                    Initialized = true;
                }
                catch (Exception e)
                {
                    if (_Log != null)
                    {
                        _Log.Error("Exception Update LiveDataShim by content.", e);
                    }
                    SetDone(StatusCodes.DoneError);
                }
            }
        }
        #region Component Implementation
        public override bool Initialized
        {
            get { return base.Initialized;}
            // Every assignment, false included, calls AddComponent on the attached screen; the
            // cast gives null when the screen is not an GameScreen.
            set
            {
                base.Initialized = value;
                AddComponent(_CreationData.AttachedScreen as GameScreen);
            }
        }

        public override void Dispose()
        {
            // The helper is disposed and cleared before the base component is disposed.
            _ShimHelper.Dispose();
            _ShimHelper = null;
            base.Dispose();
        }
        #endregion

        #endregion


        #region Properties
        public FreeFormItemData FreeFormItemData { get { return _Data; } }
        public ComponentCreationData CreationData { get { return _CreationData; } }
        #endregion

        #region Methods

        /// <summary>
        /// Same rules as GetPropertyValue below: true when no such property exists, false only when
        /// the lookup or the set throws.
        /// </summary>
        public bool SetPropertyValue(string propName, object propValue)
        {
            bool processed = false;

            try
            {
                PropertyInfo property = GetType().GetProperty(propName);
                if (property != null)
                {
                    property.SetValue(this, propValue, null);
                }
                processed = true;
            }
            catch (Exception)
            {

            }
            return processed;
        }
        /// <summary>
        /// When the property is not found, propValue keeps its incoming value and the method still
        /// returns true.
        /// </summary>
        public bool GetPropertyValue(string propName, ref object propValue)
        {
            bool processed = false;

            try
            {
                PropertyInfo property = GetType().GetProperty(propName);
                if (property != null)
                {
                    propValue = property.GetValue(this, null);
                }
                processed = true;
            }
            catch (Exception)
            {

            }
            return processed;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Pairs a layout's XML text with a Type; both are set once by the constructor.
    /// </summary>
    internal class StorageVisualLayout
    {
        public string XmlData;
        public Type LayoutType;

        public StorageVisualLayout(string xmlData, Type t)
        {
            XmlData = xmlData;
            LayoutType = t;
        }
    }
}
