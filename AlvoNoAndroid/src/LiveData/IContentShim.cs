/*
 * Contract for a 2D game component that hosts content. It reads and writes properties by name, and
 * takes live-data payloads and category or content feed updates, each with a system event
 * collection. It also exposes its free-form item data and creation data.
 */
using System;
using CommonShared;
using RENRORIX;
using RENRORIX.Contracts;
using ContentManager.DataModel;
using AlvoNo;

namespace AlvoNo.LiveData
{
    public interface IContentShim : IMCPGameComponent, I2DComponent, I2or3DComponent
    {
        bool SetPropertyValue(string propName, object propValue);
        bool GetPropertyValue(string propName, ref object propValue);
        void UpdateLiveDataInformation(Object payloadData, IMCPSystemEventCollection evtCollection);
        void UpdateCategoryFeedInformation(Content content, IMCPSystemEventCollection evtCollection);
        void UpdateContentFeedInformation(Content content, IMCPSystemEventCollection evtCollection);

        ContentManager.DataModel.FreeFormItemData FreeFormItemData
        {
            get;
        }

        ComponentCreationData CreationData
        {
            get;
        }
    }
}
