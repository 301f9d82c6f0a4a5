using RENRORIX.Contracts;
using RENRORIX.Contracts.Constants;

namespace CommonShared
{
    /// <summary>
    /// Optional lower and upper limits. The string fields are the stored form; ConvertMinMaxData
    /// parses them into the values GetMinMaxData returns. Values are whole cents.
    /// </summary>
    public class MinMax : IMinMax
    {
        public string MinEnabled = bool.FalseString;
        public string MinValue = "0";
        public string MaxEnabled = bool.FalseString;
        public string MaxValue = "0";

        private bool _MinEnabled;
        private uint _MinValue;
        private bool _MaxEnabled;
        private uint _MaxValue;

        /// <summary>
        /// A string that does not parse gives false or 0.
        /// </summary>
        public void ConvertMinMaxData()
        {
            bool.TryParse(MinEnabled, out _MinEnabled);
            uint.TryParse(MinValue, out _MinValue);
            bool.TryParse(MaxEnabled, out _MaxEnabled);
            uint.TryParse(MaxValue, out _MaxValue);
        }

        /// <summary>
        /// Sets the parsed and the stored form, and updates the matching entries already present
        /// in the data store.
        /// </summary>
        public void SetMinMaxData(bool minEnabled, uint minValue, bool maxEnabled, uint maxValue, IDataStore dataStore)
        {
            _MinEnabled = minEnabled;
            _MinValue = minValue;
            _MaxEnabled = maxEnabled;
            _MaxValue = maxValue;

            MinEnabled = minEnabled.ToString();
            MinValue = minValue.ToString();
            MaxEnabled = maxEnabled.ToString();
            MaxValue = maxValue.ToString();

            if (dataStore != null)
            {
                SetStoreItem(dataStore, DataDictionary.MIN_ENABLED, minEnabled);
                SetStoreItem(dataStore, DataDictionary.MIN_VALUE, minValue);
                SetStoreItem(dataStore, DataDictionary.MAX_ENABLED, maxEnabled);
                SetStoreItem(dataStore, DataDictionary.MAX_VALUE, maxValue);
            }
        }

        public void GetMinMaxData(out bool minEnabled, out uint minValue, out bool maxEnabled, out uint maxValue)
        {
            minEnabled = _MinEnabled;
            minValue = _MinValue;
            maxEnabled = _MaxEnabled;
            maxValue = _MaxValue;
        }

        private static void SetStoreItem(IDataStore dataStore, string key, object value)
        {
            IDSItem item;
            if (dataStore.GetItem(key, out item) && item != null)
            {
                item.Payload = value;
            }
        }
    }
}
