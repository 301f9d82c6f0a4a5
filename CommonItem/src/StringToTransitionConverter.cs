/*
 * Reads the in- or out-transition settings from an XML string by deserializing TransitionData
 * under the name InTransition or OutTransition. A null or empty string, a null parse result or any
 * exception gives null, so callers must handle a missing transition.
 */
using ContentManager.DataModel;
using CommonShared;
using System;
using log4net;

namespace CommonItem
{
    public static class StringToTransitionConverter
    {
        public static TransitionData GetInTransition(string xmlData, ILog log)
        {
            TransitionData result = null;

            try
            {
                if (!string.IsNullOrEmpty(xmlData))
                    result = ZalvatroXmlAttributeParsingHelper<TransitionData>.DeserializeXmlToClass("InTransition", xmlData, log);
            }
            catch (Exception)
            {
                // The exception is swallowed without being passed to the log, which leaves null as
                // the only sign of failure.
                result = null;
            }
            return result;
        }

        public static TransitionData GetOutTransition(string xmlData, ILog log)
        {
            TransitionData result = null;

            try
            {
                if (!string.IsNullOrEmpty(xmlData))
                {
                    TransitionData data = ZalvatroXmlAttributeParsingHelper<TransitionData>.DeserializeXmlToClass("OutTransition", xmlData, log);
                    if (null != data)
                    {
                        result = data;
                    }
                }
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }
    }
}
