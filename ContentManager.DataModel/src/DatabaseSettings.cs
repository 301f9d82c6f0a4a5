using System;
using System.Collections.Generic;
using System.Linq;
#if !ANDROID_TODO
#endif
using ContentManager.Util;
using CommonShared;
using System.Xml.Serialization;
using ContentManager.DataModel;

namespace ContentManager.DataModel
{
    public class DatabaseSettings : ExternallyReferencedLevel
    {
        public static readonly Guid GlobalUniqueId = new Guid("D49A45A3-B8D7-470F-AE9F-1DA36C98695B");

        private readonly SftpConnectionProperties _defaultHttpConnectionProperties = new SftpConnectionProperties { Protocol = Protocol.Http };
        private List<ResourceDataSource> _resources = new List<ResourceDataSource>();
        private Dictionary<string, string> _variables = new Dictionary<string, string>();
        private List<string> _reportVariables = new List<string>();

        private bool _contentStoreIntegrationEnabled;
        private SftpConnectionProperties _contentStoreConnectionProperties;
        private bool _diagnosticAuditLogging;
        private SftpConnectionProperties _reportingConnectionProperties;
        private SftpConnectionProperties _uploadConnectionProperties;
        private bool _workflowEnabled;
        private string _zalvatroStoreUserName;
        private string _zalvatroStorePassword;
        private const string _susageP = "<store-password-key>";
        private const string _developers = "<web-signs-key>";

        [XmlIgnore]
        public override string Name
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

        public virtual bool ContentStoreIntegrationEnabled  
        {
            get
            {
                return _contentStoreIntegrationEnabled;
            }
            set
            {
                if (_contentStoreIntegrationEnabled != value)
                {
                    ProcessChange(ref _contentStoreIntegrationEnabled, value, "Content store integration enabled");

                    if (value)
                    {
                        if (_contentStoreConnectionProperties == null)
                        {
                            _contentStoreConnectionProperties = (SftpConnectionProperties)_defaultHttpConnectionProperties.Clone();
                        }
                    }
                    else
                    {
                        _contentStoreConnectionProperties = null;
                    }
                }
            }
        }
        
        public virtual bool DiagnosticAuditLogging
        {
            get
            {
                return _diagnosticAuditLogging;
            }
            set
            {
                ProcessChange(ref _diagnosticAuditLogging, value, "Diagnostic audit logging");
            }
        }

        [ExternalProperty("property_isWorkflowEnabled")]
        public virtual bool WorkflowEnabled
        {
            get
            {
                return _workflowEnabled;
            }
            set
            {
                _workflowEnabled = value;
            }
        }

        public virtual SftpConnectionProperties ContentStoreConnectionProperties  
        {
            get
            {
                return _contentStoreConnectionProperties;
            }
            set
            {
                var validatyValue = SftpConnectionProperties.IsValid(value) ? value : null;
                ProcessChange(ref _contentStoreConnectionProperties, validatyValue, "Content store connection properties");
            }
        }
        
        public virtual SftpConnectionProperties ReportingConnectionProperties
        {
            get
            {
                return _reportingConnectionProperties;
            }
            set
            {
                var validatyValue = SftpConnectionProperties.IsValid(value) ? value : null;
                ProcessChange(ref _reportingConnectionProperties, validatyValue, "Reporting connection properties");
            }
        }

        [ExternalProperty("property_storeUserName")]
        public virtual string ZalvaTroStoreUserName
        {
            get
            {
                return !String.IsNullOrEmpty(_zalvatroStoreUserName) ? _zalvatroStoreUserName : "StoreUser";
            }
            set
            {
                ProcessChange(ref _zalvatroStoreUserName, value, "ZALVATRO Store user name");
            }
        }
        
        [XmlIgnore]
        [ExternalProperty("property_storePassword")]
        public virtual string ZalvaTroStorePassword
        {
            get
            {
                return !String.IsNullOrEmpty(_zalvatroStorePassword) ? _zalvatroStorePassword : "<store-password>";
            }
            set
            {
                ProcessChange(ref _zalvatroStorePassword, value, "ZALVATRO Store password", BaseLevel.Changed);
            }
        }

        public virtual string ExtendedStoreProperties
        {
            get
            {
                return String.IsNullOrEmpty(_zalvatroStorePassword) ? String.Empty : CryptNew.Encrypt(_zalvatroStorePassword, _susageP);
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    _zalvatroStorePassword = String.Empty;
                }
                else
                {
                    try
                    {
                        _zalvatroStorePassword = CryptNew.Decrypt(value, _susageP);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Info("Could not decrypt store password.", ex);
                        _zalvatroStorePassword = String.Empty;
                    }
                }
            }
        }

        [ExternalProperty("property_uploadConnectionProperties")]
        public virtual SftpConnectionProperties UploadConnectionProperties  
        {
            get
            {
                return _uploadConnectionProperties;
            }
            set
            {
                var validatyValue = SftpConnectionProperties.IsValid(value) ? value : null;
                ProcessChange(ref _uploadConnectionProperties, validatyValue, "Upload connection properties");
            }
        }

        [XmlIgnore]
        [ExternalProperty("property_variables")]
        public virtual IDictionary<string, string> Variables
        {
            get
            {
                return _variables;
            }
            set
            {
                ProcessDictionaryChange(_variables, value, "Variables");
            }
        }

        [XmlIgnore]
        public virtual string DbSerializableVariables
        {
            get
            {
                return JsonDictionarySerializer.Serialize(_variables);
            }
            set
            {
                JsonDictionarySerializer.Deserialize(value, _variables);
            }
        }

        [XmlIgnore]
        public virtual string DbSerializableSimpleProperties
        {
            get
            {
                var simpleProperties = new Dictionary<string, string>();
                simpleProperties["ContentStoreIntegrationEnabled"] = _contentStoreIntegrationEnabled.ToString();
                simpleProperties["DiagnosticAuditLogging"] = _diagnosticAuditLogging.ToString();
                simpleProperties["WorkflowEnabled"] = _workflowEnabled.ToString();
                simpleProperties["StoreUserName"] = ZalvaTroStoreUserName;
                simpleProperties["StoreExtendedProperties"] = ExtendedStoreProperties;
                simpleProperties["ReportVariables"] = JsonListSerializer.Serialize(_reportVariables);

                return JsonDictionarySerializer.Serialize(simpleProperties);
            }
            set
            {
                var jsonString = value;

                var simpleProperties = new Dictionary<string, string>();
                JsonDictionarySerializer.Deserialize(jsonString, simpleProperties);

                string stringValue;
                simpleProperties.TryGetValue("ContentStoreIntegrationEnabled", out stringValue);
                Boolean.TryParse(stringValue, out _contentStoreIntegrationEnabled);

                simpleProperties.TryGetValue("DiagnosticAuditLogging", out stringValue);
                Boolean.TryParse(stringValue, out _diagnosticAuditLogging);

                simpleProperties.TryGetValue("WorkflowEnabled", out stringValue);
                Boolean.TryParse(stringValue, out _workflowEnabled);

                simpleProperties.TryGetValue("StoreUserName", out _zalvatroStoreUserName);

                string extendedPropertiesValue;
                simpleProperties.TryGetValue("StoreExtendedProperties", out extendedPropertiesValue);
                ExtendedStoreProperties = extendedPropertiesValue;

                if (simpleProperties.TryGetValue("ReportVariables", out stringValue))
                {
                    JsonListSerializer.Deserialize(stringValue, _reportVariables);
                }
            }
        }

        [XmlIgnore]
        public virtual string WorkflowConfigurationXml
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        [XmlIgnore]
        [ExternalProperty("property_resources")]
        public virtual IEnumerable<ResourceDataSource> Resources
        {
            get
            {
                return _resources;
            }
            set
            {
                ProcessListChange(_resources, value, "Resources");
            }
        }

        [XmlElement("Variables")]
        public virtual SerializableDictionary<string, string> SerializableVariables
        {
            get
            {
                return new SerializableDictionary<string, string>(Variables);
            }
            set
            {
                Variables.Clear();
                if (value != null)
                {
                    foreach (var variable in value)
                    {
                        Variables.Add(variable.Key, variable.Value);
                    }
                }
            }
        }

        [XmlArray("Resources")]
        public virtual ResourceDataSource[] SerializableResources
        {
            get
            {
                return Resources.ToArray();
            }
            set
            {
                Resources = new List<ResourceDataSource>(value);
            }
        }

        [XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                return false;
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<string> ReportVariables
        {
            get
            {
                return _reportVariables;
            }
            set
            {
                ProcessListChange(_reportVariables, value, "Report variables");
            }
        }

        [XmlArray("ReportVariables")]
        public virtual string[] SerializableReportVariables
        {
            get
            {
                return ReportVariables.ToArray();
            }
            set
            {
                ReportVariables = new List<string>(value);
            }
        }

        public static void CloneThenCopySettings(DatabaseSettings source, DatabaseSettings target, bool isNew)
        {
            var clone = (DatabaseSettings)source.Clone();
            target.UniqueId = clone.UniqueId;
            target.Assign(clone);
            target.IsNew = isNew;
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                var sourceDbSettings = (DatabaseSettings)source;
                ContentStoreIntegrationEnabled = sourceDbSettings.ContentStoreIntegrationEnabled;
                DiagnosticAuditLogging = sourceDbSettings.DiagnosticAuditLogging;
                ContentStoreConnectionProperties = Cloning ? Clone(sourceDbSettings.ContentStoreConnectionProperties) : sourceDbSettings.ContentStoreConnectionProperties;
                ReportingConnectionProperties = Cloning ? Clone(sourceDbSettings.ReportingConnectionProperties) : sourceDbSettings.ReportingConnectionProperties;
                UploadConnectionProperties = Cloning ? Clone(sourceDbSettings.UploadConnectionProperties) : sourceDbSettings.UploadConnectionProperties;
                Variables = Cloning ? CloneDictionary(sourceDbSettings.Variables) : sourceDbSettings.Variables;
                Resources = Cloning ? CloneEnumerable(sourceDbSettings.Resources) : sourceDbSettings.Resources;
                MaximumWebSignsText = sourceDbSettings.MaximumWebSignsText;
                WorkflowEnabled = sourceDbSettings.WorkflowEnabled;
                ZalvaTroStoreUserName = sourceDbSettings._zalvatroStoreUserName;
                ZalvaTroStorePassword = sourceDbSettings._zalvatroStorePassword;
                ReportVariables = Cloning ? CloneEnumerable(sourceDbSettings.ReportVariables) : sourceDbSettings.ReportVariables;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var result = new List<ILevel>(base.DependentPersistentItems);
                if (ContentStoreConnectionProperties != null)
                {
                    result.Add(ContentStoreConnectionProperties);
                }
                if (ReportingConnectionProperties != null)
                {
                    result.Add(ReportingConnectionProperties);
                }
                if (UploadConnectionProperties != null)
                {
                    result.Add(UploadConnectionProperties);
                }
                result.AddRange(Resources);

                return result;
            }
        }
        
        [XmlIgnore]
        public virtual int MaximumWebSigns
        {
            get
            {
                var maximumWebSigns = -1;

                if (!string.IsNullOrEmpty(MaximumWebSignsText))
                {
                    try
                    {
                        maximumWebSigns = int.Parse(CryptNew.Decrypt(MaximumWebSignsText, _developers));
                    }
                    catch (Exception ex)
                    {
                        Logging.LogAdmin("Unable to decrypt cipher text describing the maximum number of web signs. Result will be 0 by default.", ex);
                        maximumWebSigns = 0;
                    }
                }

                return maximumWebSigns;
            }
        }

        public virtual String MaximumWebSignsText { get; set; }
    }
}
