using System;
using System.Linq;
using System.Collections.Generic;
using ContentManager.DataModel.Apps;
using System.Xml.Serialization;
using ContentManager.Util;
using System.Xml;
using System.Collections.Concurrent;
using System.Dynamic;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents top-level serializable data for configuring a deployment
    /// </summary>
    [Serializable]
    public class DeploymentData : BaseDataLookupHelper
    {
        // default value ensures backwards compatibility as we add the property
        private bool _playContentImmediately = true;
        /// <summary>
        /// Sentinel date meaning "no timestamp"; compare against this field rather than
        /// DateTime.MinValue, since it is a real calendar date that serializes like any other.
        /// </summary>
        public static readonly DateTime NullTimestamp = new DateTime(1973, 4, 22);
        /// <summary>
        /// Default constructor
        /// </summary>
        public DeploymentData()
        {
        }

        /// <summary>
        /// Can we deploy this package?
        /// </summary>
        /// <returns></returns>
        public bool CanDeploy()
        {
            // FindMachine falls back to the first company machine, so this throws if no machine
            // was set and the company has none; CanDeploy(playlist) then throws if that machine
            // has no playlist.
            return CanDeploy(this.FindMachine().Playlist);
        }

        /// <summary>
        /// Can we deploy against this playlist?
        /// </summary>
        /// <param name="playlist"></param>
        /// <returns></returns>
        public static bool CanDeploy(Playlist playlist)
        {
            // A null playlist is a caller error, not "nothing to deploy", so it throws instead of
            // returning false.
            if (playlist == null)
            {
                throw new ArgumentNullException("playlist");
            }

            // ScheduledItems is assumed non-null while Subscriptions may be null; either scheduled
            // items or at least one subscription is enough to deploy.
            return playlist.ScheduledItems.Any() || (playlist.Subscriptions != null && playlist.Subscriptions.Any());
        }

        /// <summary>
        /// Walks the scheduled content of the selected machine and refreshes the references
        /// </summary>
        public void GenerateUniqueIds()
        {
            // This map is built but never filled or read here.
            var oldIdsToNewIds = new ConcurrentDictionary<Guid, Guid>();

            // The callback only sets keepGoing to true, so the walk visits every scheduled item
            // and changes nothing itself.
            FindMachine().Playlist.IterateScheduledContent((ScheduledContent schItem, out bool keepGoing) => keepGoing = true);

            // References are rebuilt and dirty flags cleared after the walk, so ids touched while
            // iterating are resolved again.
            UpdateReferences();
        }

        /// <summary>
        /// Specifies the dirty runs new when the content is changed; the clean one can occur at a convenient stopping point, like... 
        /// well maybe never, but should a high-security segment need to not be interrupted
        /// </summary>
        public enum RestartBehavior
        {
            Immediate, // reschedule the content as soon as the content for a particular item is  downloaded
            WhenSequenceRegionContentEnds,  // reschedule the content when the content is updated that completes a single run of the content
            WhenTemplateEnds // Same as WhenContentEnds but for the entire template
        }

        /// <summary>
        /// Defaults to the first member, Immediate, when never set or absent from serialized data.
        /// </summary>
        private RestartBehavior _interruptionBehavior;
        /// <summary>
        /// Specifies how to handle content updates while the content is playing
        /// </summary>
        public RestartBehavior InterruptionBehavior
        {
            get
            {
                return _interruptionBehavior;
            }
            set
            {
                _interruptionBehavior = value;
            }
        }

        /// <summary>
        /// Indicates whether content should be played immediately when the player receives it
        /// </summary>
        public bool PlayContentImmediately
        {
            get
            {
                return _playContentImmediately;
            }
            set
            {
                _playContentImmediately = value;
            }
        }

        private DateTime _playContentWhen;
        /// <summary>
        /// Indicates the date on which to play the content and start following the schedule
        /// </summary>
        public DateTime PlayContentWhen
        {
            get
            {
                return _playContentWhen;
            }
            set
            {
                _playContentWhen = value;
            }
        }

        private bool _wantUnusedContentDeleted;
        /// <summary>
        /// Indicates whether not used content in the source controller should
        /// be removed.
        /// </summary>
        public bool WantUnusedContentDeleted
        {
            get
            {
                return _wantUnusedContentDeleted;
            }
            set
            {
                _wantUnusedContentDeleted = value;
            }
        }

        /// <summary>
        /// Defaults to false, so a package whose content is all downloaded leaves the player idle
        /// unless this is set.
        /// </summary>
        private bool _wakeUpPlayer;
        /// <summary>
        /// Indicates whether unity player should be woken up or let in idle state after receiving the package if
        /// all content is already downloaded
        /// </summary>
        public bool WakeUpPlayer
        {
            get
            {
                return _wakeUpPlayer;
            }
            set
            {
                _wakeUpPlayer = value;
            }
        }

        private string _targetProfileName;
        /// <summary>
        /// Indicates the display profile used for display properties
        /// </summary>
        public string TargetProfileName
        {
            get
            {
                return _targetProfileName;
            }
            set
            {
                _targetProfileName = value;
            }
        }

        /// <summary>
        /// Indicates whether the package is "light weight"; in that case available resources
        /// (template, content, apps, etc) are not sent.
        /// </summary>
        [XmlIgnore]
        public bool IsLite
        {
            get
            {
                // Tests one bit, so IsLite stays true even if other flags are combined with
                // LiteDeployment.
                return (Company.SerializationFlags & SerializationFlags.LiteDeployment) == SerializationFlags.LiteDeployment;
            }
            set
            {
                // Assigns the whole flag set rather than adding or removing a bit: any other flags
                // on Company are replaced.
                if (value)
                {
                    Company.SerializationFlags = SerializationFlags.LiteDeployment;
                }
                else
                {
                    // Clearing lite mode always selects SaveWithApps, not the flag set that was
                    // present before.
                    Company.SerializationFlags = SerializationFlags.SaveWithApps;
                }
            }
        }

        private Machine _machine;
        /// <summary>
        /// Find the selected machine (throws if none)
        /// </summary>
        public virtual Machine FindMachine()
        {
            // An explicitly set machine wins; otherwise First() throws InvalidOperationException
            // when Company has no machines.
            return this._machine ?? this.Company.Machines.First(); //we do not need to support more than 1 machine at this time
        }

        /// <summary>
        /// Indicate whether AvailableContent is specified
        /// </summary>
        [XmlIgnore]
        public bool AvailableContentSpecified
        {
            get
            {
                // XmlSerializer reads this *Specified property to leave AvailableContent out of
                // lite packages.
                return !IsLite;
            }
        }
        /// <summary>
        /// Gets/sets available content.
        /// </summary>
        [XmlIgnore]
        public Content[] AvailableContent
        {
            get
            {
                // Returns a fresh array on each get, so changing its elements' positions does not
                // touch the stored contents.
                return Contents.ToArray();
            }
            set
            {
                this.WorkingData.LoadContents(value);
            }
        }

        /// <summary>
        /// Serializes/deserializes the available content (indirection since we do not control the
        /// serialized format for List)
        /// </summary>
        [XmlElement("AvailableContent")]
        public ContentSerializingHelper SerializingContent
        {
            get
            {
                var result =  new ContentSerializingHelper();
                // Builds a new helper on every get, so edits to the returned InnerContent are
                // lost; assign the property to change content.
                foreach (var content in AvailableContent)
                {
                    result.InnerContent.Add(content);
                }

                return result;
            }
            set
            {
                // An empty helper is treated like null, so AvailableContent is set to null rather
                // than to an empty array.
                if (value != null && value.InnerContent.Any())
                {
                    AvailableContent = value.InnerContent.ToArray();
                }
                else
                {
                    AvailableContent = null;
                }
            }
        }

        /// <summary>
        /// Indicate whether AvailableTemplates is specified
        /// </summary>
        [XmlIgnore]
        public bool AvailableTemplatesSpecified
        {
            get
            {
                return !IsLite;
            }
        }
        /// <summary>
        /// Gets/sets available format templates
        /// </summary>
        public FormatTemplate[] AvailableTemplates
        {
            get
            {
                return Templates.ToArray();
            }
            set
            {
                this.WorkingData.LoadTemplates(value);
            }
        }

        /// <summary>
        /// Indicate whether AvailableApps is specified
        /// </summary>
        [XmlIgnore]
        public bool AvailableAppsSpecified
        {
            get
            {
                return !IsLite;
            }
        }
        /// <summary>
        /// Gets/sets available interactive apps
        /// </summary>
        public SignApp[] AvailableApps
        {
            get
            {
                return Apps.ToArray();
            }
            set
            {
                this.WorkingData.LoadApps(value);
            }
        }

        [XmlArray("AppInfos")]
        public virtual DeploymentDataAppInfo[] SerializableAppInfos 
        { 
            // Null is kept as null so the serializer can omit the AppInfos element; an empty list
            // still writes an empty element.
            get { return _appInfos == null ? null : _appInfos.ToArray(); } 
            // Copies the incoming array into a new list, so later changes to the caller's array do
            // not reach this object.
            set { _appInfos = value == null ? null : new List<DeploymentDataAppInfo>(value); }
        }

        private List<DeploymentDataAppInfo> _appInfos;

        private void EnsureAppInfosCreated()
        {
            if (_appInfos == null)
            {
                _appInfos = new List<DeploymentDataAppInfo>();
            }
        }

        public bool TryGetAppInfo(Guid appId, out DeploymentDataAppInfo result)
        {
            if (_appInfos == null)
            {
                result = null;
                return false;
            }

            // Each stored Id is parsed with new Guid, so an Id that is null or not a valid guid
            // string throws here.
            result = _appInfos.FirstOrDefault(info => new Guid(info.Id) == appId);
            return result != null;
        }

        public DeploymentDataAppInfo GetOrCreateAppInfo(Guid appId)
        {
            DeploymentDataAppInfo result;
            // Adds a new entry only when no match exists, so repeated calls with the same id
            // return the same instance.
            if (!TryGetAppInfo(appId, out result))
            {
                EnsureAppInfosCreated();

                // The Id is stored in Guid.ToString() "D" format, which the lookup parses back for
                // comparison.
                result = new DeploymentDataAppInfo
                {
                    Id = appId.ToString()
                };

                _appInfos.Add(result);
            }

            return result;
        }

        [XmlArray("ScheduledAppInfos")]
        public virtual DeploymentDataAppInfo[] SerializableScheduledAppInfos
        {
            get { return _scheduledAppInfos == null ? null : _scheduledAppInfos.ToArray(); }
            set { _scheduledAppInfos = value == null ? null : new List<DeploymentDataAppInfo>(value); }
        }

        private List<DeploymentDataAppInfo> _scheduledAppInfos;

        private void EnsureScheduledAppInfosCreated()
        {
            if (_scheduledAppInfos == null)
            {
                _scheduledAppInfos = new List<DeploymentDataAppInfo>();
            }
        }

        public bool TryGetScheduledAppInfo(Guid scheduledAppId, out DeploymentDataAppInfo result)
        {
            if (_scheduledAppInfos == null)
            {
                result = null;
                return false;
            }

            // Same lookup rule as TryGetAppInfo: every Id in this list must parse as a guid.
            result = _scheduledAppInfos.FirstOrDefault(info => new Guid(info.Id) == scheduledAppId);
            return result != null;
        }

        public DeploymentDataAppInfo GetOrCreateScheduledAppInfo(Guid scheduledAppId)
        {
            DeploymentDataAppInfo result;
            if (!TryGetScheduledAppInfo(scheduledAppId, out result))
            {
                EnsureScheduledAppInfosCreated();

                result = new DeploymentDataAppInfo
                {
                    Id = scheduledAppId.ToString()
                };

                _scheduledAppInfos.Add(result);
            }

            return result;
        }

        /// <summary>
        /// Update the references and clear dirty flags
        /// </summary>
        public void UpdateReferences()
        {
            this.WorkingData.UpdateReferencesAndClearDirty();
        }

        /// <summary>
        /// Gets/set the selected machine (this may be null)
        /// </summary>
        public Machine Machine
        {
            get
            {
                // The getter always returns null, so serialized output never carries a machine;
                // read the selected machine with FindMachine instead.
                return null;
            }
            set
            {
                // A machine set here overrides the first-company-machine fallback in FindMachine.
                _machine = value;
            }
        }

        /// <summary>
        /// Gets/sets a globally unique number correlating this version of a deployment data file
        /// to any files that it references
        /// </summary>
        public long GlobalVersionNumber { get; set; }

        /// <summary>
        /// Gets/sets a unique number correlating this version of a deployment data file to any company- (and not global-)
        /// specific resources
        /// </summary>
        public long CompanyVersionNumber { get; set; }

        public bool AddItemToRepository<T>(T item) where T:Content
        {
            return this.WorkingData.AddItemToRepository<T>(item);
        }
    }
}
