/*
 * Gives the data formats a common base that XmlSerializer can read and write; the XmlInclude list
 * lets a value typed as DataFormat round-trip as any listed format. GetTypesInPriorityOrder finds
 * every subclass in this assembly through reflection and sorts them by the OrderPriority of their
 * ExternalPropertyAttribute, so callers can try formats in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static global::Logging;
using System.Xml.Serialization;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.DataModel
{
    [Serializable]
    [XmlInclude(typeof(RssDataFormat))]
    [XmlInclude(typeof(CsvDataFormat))]
    [XmlInclude(typeof(JsonDataFormat))]
    [XmlInclude(typeof(XmlDataFormat))]
    [XmlInclude(typeof(MapDataFormat))]
    [XmlInclude(typeof(ExcelDataFormat))]
    public abstract class DataFormat : BaseLevel
    {
        /// <summary>
        /// XmlIgnore keeps Name out of every serialized data format; the property only forwards to
        /// BaseLevel.
        /// </summary>
        [XmlIgnore]
        public override String Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Returns true unless a subclass overrides it.
        /// </summary>
        public virtual bool RequiresUrl
        {
            get
            {
                return true;
            }
        }

        public static IList<Type> GetTypesInPriorityOrder()
        {
            var dataFormatType = typeof(DataFormat);

            // IsSubclassOf also matches indirect and abstract subclasses, so all of them land in
            // the result.
            var dataFormatTypes = dataFormatType.Assembly.GetTypes().Where(type => type.IsSubclassOf(dataFormatType));

            IDictionary<Type, int> priorities = new Dictionary<Type, int>();
            var result = new List<Type>();
            foreach (var type in dataFormatTypes)
            {
                result.Add(type);

                var attributes = type.GetCustomAttributes(true);

                var hasAttribute = false;
                foreach (var attribute in attributes)
                {
                    var externalPropertyAttribute = attribute as ExternalPropertyAttribute;
                    if (externalPropertyAttribute != null)
                    {
                        priorities[type] = externalPropertyAttribute.OrderPriority;
                        hasAttribute = true;
                        break;
                    }
                }

                // A type without the attribute is logged and gets int.MaxValue, so it sorts after
                // every type that carries a priority.
                if (!hasAttribute)
                {
                    Logger.Error("Internal error. External property attribute missing for type \"" + type + "\".");
                    priorities[type] = int.MaxValue;
                }
            }

            // Lower OrderPriority comes first; for example, priorities 20 and 10 give the type
            // with 10 before the type with 20. List.Sort is unstable, so types with equal
            // priorities keep no fixed relative order.
            result.Sort((type1, type2) => (priorities[type1] - priorities[type2]));
            return result;
        }
    }
}
