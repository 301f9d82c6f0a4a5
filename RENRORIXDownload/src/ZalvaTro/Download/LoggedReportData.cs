using System;
using System.Collections.Generic;
using System.Linq;

using ContentMgr = ContentManager.DataModel;

namespace ZalvaTro.Download
{ // namespace ZalvaTro.Download

    /// <summary>
    /// Holds one analytics record: a format version, a report key and up to ten string values, each
    /// mapped to an external name by ExternalProperty.
    /// </summary>
    [Serializable]
    public class LoggedReportData
    { // class LoggedReportData

        /// <summary>
        /// Maximum number of values that can be passed to SetValues.
        /// </summary>
        private const int ValuesCount = 10;

        /// <summary>
        /// Contructor of this report sets the version to its default value ("1").
        /// </summary>
        public LoggedReportData()
        { // constructor
			// New records always start at format version "1"; callers may overwrite it afterwards.
			this.Version = "1";
        } // constructor

		/// <summary>
		/// Version of the report format in use.
		/// </summary>
		[ContentMgr.ExternalProperty("version")] 
		public virtual string Version { get; set; }
		/// <summary>
		/// Key of the report type.
		/// </summary>
		[ContentMgr.ExternalProperty("key")] 
		public virtual string Key { get; set; }
		[ContentMgr.ExternalProperty("value1")] 
		public virtual string Value1 { get; set; }
		[ContentMgr.ExternalProperty("value2")] 
		public virtual string Value2 { get; set; }
		[ContentMgr.ExternalProperty("value3")] 
		public virtual string Value3 { get; set; }
		[ContentMgr.ExternalProperty("value4")] 
		public virtual string Value4 { get; set; }
		[ContentMgr.ExternalProperty("value5")] 
		public virtual string Value5 { get; set; }
		[ContentMgr.ExternalProperty("value6")] 
		public virtual string Value6 { get; set; }
		[ContentMgr.ExternalProperty("value7")] 
		public virtual string Value7 { get; set; }
		[ContentMgr.ExternalProperty("value8")] 
		public virtual string Value8 { get; set; }
		[ContentMgr.ExternalProperty("value9")] 
		public virtual string Value9 { get; set; }
		[ContentMgr.ExternalProperty("value10")] 
		public virtual string Value10 { get; set; }

        /// <summary>
        /// Populates the value fields in order with the passed collection of values.
        /// The collection could possibly contain too many values and cause an exception.
        /// </summary>
        /// <param name="values">collection of values.</param>
        public void SetValues(IEnumerable<string> values)
        { // void SetValues
            // values.Count() enumerates the sequence once here and again in the loop below, so a
            // lazily generated sequence is produced twice and must yield the same items both
            // times.
            if (values.Count() > ValuesCount) { throw new ArgumentException("More values passed than permitted.","values"); }
            // Access each field by a number, pass it its values - simple approach - let it handle the order of the values passed.
            int i = 1;
            // Fields beyond the number of values passed keep whatever they held before, so reusing
            // an instance can leave stale values in the higher slots.
            foreach (var value in values)
            { // loop
                // Positions are 1-based to match the Value1..Value10 names; three values fill
                // Value1, Value2 and Value3 in that order.
                int o = i++;
                switch (o)
                { // switch (o)
                    // The guard above keeps o within 1..10, so no default case is needed.
                    case 1:
                        Value1 = value;
                        break;
                    case 2:
                        Value2 = value;
                        break;
                    case 3:
                        Value3 = value;
                        break;
                    case 4:
                        Value4 = value;
                        break;
                    case 5:
                        Value5 = value;
                        break;
                    case 6:
                        Value6 = value;
                        break;
                    case 7:
                        Value7 = value;
                        break;
                    case 8:
                        Value8 = value;
                        break;
                    case 9:
                        Value9 = value;
                        break;
                    case 10:
                        Value10 = value;
                        break;
                } // switch (o)
            } // loop
        } // void SetValues
    } // class LoggedReportData
} // namespace ZalvaTro.Download
