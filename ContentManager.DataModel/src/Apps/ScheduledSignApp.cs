/*
 * Schedules one sign app inside a playlist or template region. The scheduled content is looked up
 * as a SignApp by id, and a parent assignment of a channel is turned into that channel's playlist.
 * A per-schedule string parameter dictionary lives in one backing field and is exposed three ways:
 * as a tracked dictionary, as a JSON string and as an XML-serializable copy.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel.Apps
{
    /// <summary>
    /// Handles scheduling of specific sign app instances.
    /// </summary>
    [Serializable]
    public class ScheduledSignApp : ScheduledContent, IParameterized
    {
        /// <summary>
        /// This class never reassigns the field, so every parameter view reads and writes this same
        /// instance.
        /// </summary>
        private IDictionary<string, string> _parameters = new Dictionary<string, string>(Event.Comparer);

        [XmlIgnore]
        public virtual SignApp App
        {
            // Null when Content is unset or is not a SignApp, since as yields null instead of
            // throwing.
            get { return Content as SignApp; }
        }

        protected override void AssignContentFromId(IEntityLookupHelper data, Guid id)
        {
            Content = data.FindApp(id);
        }

        [XmlIgnore]
        public override ILevel Parent
        {
            get { return base.Parent; }
            set
            {
                // A channel is stored as its playlist. Any other type, including null, leaves the
                // current parent unchanged.
                if (value is Channel)
                {
                    base.Parent = ((Channel)value).Playlist;
                }
                else if (value is Playlist || value is ScheduledFormatTemplateRegion)
                {
                    base.Parent = value;
                }
            }
        }

        [XmlIgnore]
        [ExternalProperty("property_parameters")]
        public virtual IDictionary<string, string> Parameters
        {
            get { return _parameters; }
            set { ProcessDictionaryChange(_parameters, value, "Parameters"); }
        }

        [XmlIgnore]
        public virtual string DbSerializableParameters
        {
            get { return JsonDictionarySerializer.Serialize(_parameters); }
            set { JsonDictionarySerializer.Deserialize(value, _parameters); }
        }

        public virtual SerializableDictionary<string, string> SerializableParameters
        {
            // Returns a fresh copy, so edits to the returned dictionary don't reach _parameters.
            get { return new SerializableDictionary<string, string>(Parameters); }
            set
            {
                // Clearing first means a null value leaves no parameters rather than keeping the
                // old entries.
                _parameters.Clear();

                if (value != null)
                {
                    foreach (var keyValue in value)
                    {
                        _parameters.Add(keyValue.Key, keyValue.Value);
                    }
                }
            }
        }

        public override void Assign(Object source)
        {
            if (this != source)
            {
                base.Assign(source);
                var s = (ScheduledSignApp)source;

                // When cloning, the parameters are deep-copied; otherwise the source dictionary is
                // handed to the tracked setter.
                Parameters = Cloning
                    ? CloneDictionary(s.Parameters)
                    : s.Parameters;
            }
        }
    } // ScheduledSignApp class
} // ContentManager.DataModel.Apps namespace
