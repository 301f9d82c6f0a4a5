using JSONSharp.Collections;
using ZalvaTro.Download;

namespace ZalvaTro.Serialization
{
    public static partial class JsonSerializer
    {
        /// <summary>
        /// A report record as a JSON object keyed by the external names of its values.
        /// </summary>
        public static JSONObjectCollection ToJson(this LoggedReportData reportData)
        {
            return SerializeProperties(reportData);
        }
    }
}
