/*
 * SignApp is a Content with two additions: a store DynamicUrl and a map of named string
 * parameters. Each overridden base property only forwards to Content, so each override serves to
 * attach an ExternalProperty or XmlIgnore attribute. The parameter map is one dictionary field
 * reached through three properties: Parameters for code, DbSerializableParameters as a single
 * string, and SerializableParameters for XML. Assign copies the base state first, then the
 * parameters and the store URL.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel.Apps
{
    /// <summary>
    /// Represents a sign app: a content item with app-specific parameters and a store URL.
    /// </summary>
    [Serializable]
    public class SignApp : Content, IParameterized, ICategoryChild
    {
        #region Extensions to Content
        /// <summary>
        /// The display name, exposed through this property; the getter forwards to the base content.
        /// </summary>
        [ExternalProperty("property_name", false, false, 0, "", true)]
        public override string Name { get { return base.Name; } }

        /// <summary>
        /// A constant true means that, under the XmlSerializer *Specified convention, ParentId is
        /// never left out for an app.
        /// </summary>
        public override bool ParentIdSpecified { get { return true; } }

        /// <summary>
        /// Only adds the ExternalProperty attribute; both accessors pass straight through to
        /// Content.
        /// </summary>
        [ExternalProperty("property_location", false, false, 100, "", true)]
        public override DynamicUrl DynamicUrl
        {
            get
            {
                return base.DynamicUrl;
            }
            set
            {
                base.DynamicUrl = value;
            }
        }

        /// <summary>
        /// This override and the XmlIgnore overrides after it keep the base behaviour but drop the
        /// property from XML serialization of an app, so an XML round trip does not carry these
        /// values.
        /// </summary>
        [XmlIgnore]
        public override TimeSpan Duration
        {
            get
            {
                return base.Duration;
            }
            set
            {
                base.Duration = value;
            }
        }

        [XmlIgnore]
        public override bool UseExactDuration
        {
            get
            {
                return base.UseExactDuration;
            }
            set
            {
                base.UseExactDuration = value;
            }
        }

        [XmlIgnore]
        public override string DurationVariableName
        {
            get
            {
                return base.DurationVariableName;
            }
            set
            {
                base.DurationVariableName = value;
            }
        }

        [XmlIgnore]
        public override Guid Advertiser
        {
            get
            {
                return base.Advertiser;
            }
            set
            {
                base.Advertiser = value;
            }
        }

        [XmlIgnore]
        public override bool IsLogged
        {
            get
            {
                return base.IsLogged;
            }
            set
            {
                base.IsLogged = value;
            }
        }

        [XmlIgnore]
        public override IEnumerable<DynamicUrl> AdditionalResources
        {
            get
            {
                return base.AdditionalResources;
            }
            set
            {
                base.AdditionalResources = value;
            }
        }
        #endregion

        #region Apps-specific extensions

        /// <summary>
        /// Stays null until a store URL is assigned; DependentPersistentItems skips it while it is
        /// null.
        /// </summary>
        private DynamicUrl _storeUrl;

        public virtual DynamicUrl StoreUrl
        {
            get { return _storeUrl; }
            // The value goes through ProcessChange, with a label and BaseLevel.Changed, rather
            // than into the field directly.
            set { ProcessChange(ref _storeUrl, value, "Store URL", BaseLevel.Changed); }
        }

        /// <summary>
        /// Named parameters of the app.
        /// </summary>
        private IDictionary<string, string> _parameters = new Dictionary<string, string>(Event.Comparer);

        /// <summary>
        /// Named parameters of the app.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_parameters")]
        public virtual IDictionary<string, string> Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                // _parameters is passed by value, so the field keeps the same dictionary instance,
                // and its Event.Comparer key comparison, whatever value is assigned.
                ProcessDictionaryChange(_parameters, value, "Parameters");
            }
        }

        /// <summary>
        /// Parameter collection for database serialization.
        /// Data is stored in JSON format.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableParameters
        {
            get
            {
                // Reads the live dictionary on every get, so the string always reflects the
                // current parameters.
                return JsonDictionarySerializer.Serialize(_parameters);
            }
            set
            {
                // Fills the existing dictionary in place; the callee cannot swap the field, so
                // Event.Comparer stays in force for loaded keys.
                JsonDictionarySerializer.Deserialize(value, _parameters);
            }
        }

        public virtual SerializableDictionary<string, string> SerializableParameters
        {
            get
            {
                // A new SerializableDictionary is built from Parameters on every get.
                return new SerializableDictionary<string, string>(Parameters);
            }
            set
            {
                // Clearing first keeps keys from an earlier load from surviving; a null value
                // leaves the map empty.
                _parameters.Clear();

                if (value != null)
                {
                    foreach (var pair in value)
                    {
                        // Add throws ArgumentException on two keys that Event.Comparer treats as
                        // equal, leaving the map partly filled.
                        _parameters.Add(pair.Key, pair.Value);
                    }
                }
            }
        }
        #endregion

        #region Additional overrides

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Copies the base list into a new one before appending, so the base list is never
                // modified; for example, two base items plus a store URL give a list of three.
                var list = new List<ILevel>(base.DependentPersistentItems);

                if (StoreUrl != null) list.Add(StoreUrl);

                return list;
            }
        }

        #endregion

        public override void Assign(object source)
        {
            // Assigning an app to itself does nothing.
            if (this != source)
            {
                base.Assign(source);

                // The cast runs after base.Assign, so a source that is not a SignApp throws
                // InvalidCastException with the Content fields already copied.
                var app = (SignApp)source;

                // Both values go through the property setters, so Parameters reaches
                // ProcessDictionaryChange and StoreUrl reaches ProcessChange; Cloning only selects
                // whether a cloned or the original object is passed in.
                Parameters      = Cloning ? this.CloneDictionary(app.Parameters) : app.Parameters;
                StoreUrl        = Cloning ? this.Clone(app.StoreUrl) : app.StoreUrl;
            }
        }
    }
}
