using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// We use a separate class for Subscription because some such subscriptions are 
    /// used to define Broadcast TV subscriptions. These will have different
    /// custom properties and different requirements than SFTP remote channel connections.
    /// </summary>
    [Serializable]
    public class Subscription : ExternallyReferencedLevel, ICompanyItem
    {
        /// <summary>
        /// Default polling interval is 60, used until AssignChannelProperties or Assign sets
        /// another value.
        /// </summary>
        private int _pollingInterval = 60;
        private bool _isHighPriority;
        private string _deploymentId;
        private SftpConnectionProperties _connectionProperties;
        private Guid? _companyId;
        private Guid _channelUniqueId = Guid.Empty;

        public Subscription()
            : base("Channel")
        {
        }

        public virtual int PollingInterval
        {
            get
            {
                return _pollingInterval;
            }

            set
            {
                ProcessChange(ref _pollingInterval, value, "Polling interval");
            }
        }

        public virtual bool IsHighPriority
        {
            get
            {
                return _isHighPriority;
            }

            set
            {
                ProcessChange(ref _isHighPriority, value, "Is high-priority");
            }
        }

        [ExternalProperty("property_channelId")]
        public virtual Guid ChannelUniqueId
        {
            get
            {
                return _channelUniqueId;
            }

            set
            {
                ProcessChange(ref _channelUniqueId, value, "Channel");
            }
        }

        /// <summary>
        /// Any code that creates a Channel subscription will call this method. The properties
        /// in the subscription should be a replica of the channel. This is important so when
        /// we query the Channel's SFTP subscriptions we know the properties in the subscription
        /// are the same as the channel.
        /// </summary>
        public virtual void AssignChannelProperties(Channel channel)
        {
            PollingInterval = channel.SuggestedPollingInterval;
            DeploymentId = channel.DeploymentId;
            IsHighPriority = channel.IsHighPriority;
            // Connection properties are cloned so later edits to the subscription do not change
            // the channel's settings; a channel with none leaves this null.
            var connectionProperties = SftpConnectionProperties.FindRemoteConnectionProperties(channel);
            ConnectionProperties = connectionProperties == null ? null : (SftpConnectionProperties)connectionProperties.Clone();
        }

        [ExternalProperty("property_deploymentId")]
        public virtual string DeploymentId
        {
            get
            {
                return _deploymentId;
            }

            set
            {
                ProcessChange(ref _deploymentId, value, "Channel ID");
            }
        }

        [ExternalProperty("property_connectionProperties")]
        public virtual SftpConnectionProperties ConnectionProperties
        {
            get
            {
                return _connectionProperties;
            }

            set
            {
                // Properties that fail validation are stored as null and not kept.
                var v = SftpConnectionProperties.IsValid(value) ? value : null;
                ProcessChange(ref _connectionProperties, v, "Connection properties");
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var ci = new List<ILevel>(base.DependentPersistentItems);
                if (ConnectionProperties != null)
                {
                    ci.Add(ConnectionProperties);
                }
                return ci;
            }
        }

        public override void Assign(Object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);
                var other = (Subscription)source;
                CompanyId = other.CompanyId;
                PollingInterval = other.PollingInterval;
                ChannelUniqueId = other.ChannelUniqueId;
                IsHighPriority = other.IsHighPriority;
                DeploymentId = other.DeploymentId;
                ConnectionProperties = Cloning ? Clone(other.ConnectionProperties) : other.ConnectionProperties;
            }
        }

        public override bool Equals(object obj)
        {
            bool result;
            if (obj is Subscription)
            {
                var other = (Subscription)obj;
                // When both sides have a channel id, only that id decides; otherwise the
                // connection properties and a case-insensitive deployment id are compared.
                if (ChannelUniqueId != Guid.Empty && other.ChannelUniqueId != Guid.Empty)
                {
                    result = ChannelUniqueId.Equals(other.ChannelUniqueId);
                }
                else
                {
                    result = 
                        SftpConnectionPropertiesComparer.Default.Equals(ConnectionProperties, other.ConnectionProperties) && 
                        (string.Compare(DeploymentId, other.DeploymentId, true) == 0);
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Equals matches on the channel id alone, or, where a side has none, on the connection
        /// properties and deployment id, so no value is shared by every pair it matches. All
        /// subscriptions therefore hash alike, and any two that Equals matches hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        #region ICompanyItem Members

        /// <summary>
        /// Kept out of XML and set without a change notification.
        /// </summary>
        [XmlIgnore]
        public virtual Guid? CompanyId
        {
            get { return _companyId; }
            set { _companyId = value; }
        }

        [XmlIgnore]
        public virtual bool IsCompanyItem
        {
            // Always true; anything assigned is ignored.
            get { return true; }
            set { }
        }

        #endregion
    }
}
