using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel {

	/// <summary>
	/// Represents a channel object in the database.
	/// <para>
	/// Hierarchy: Location > Channel > Playlist > Schedule > Content
	/// </para>
	/// <para>
	/// Data access layer version is 1.
	/// </para>
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(Machine))]
	public class Channel : ExternallyReferencedLevel, ICompanyItem {

		private const string NameTemplate = "Channel";

		#region Public system variable names

		/// <summary>
		/// Represents the system variable name "_KEYBOARD" which is always
		/// defined in the channel and may act as a trigger for dynamic URLs.
		/// </summary>
		public static readonly string SystemVariableNameKeyboard = "_KEYBOARD";

		/// <summary>
		/// Represents the system variable name "_USERINPUT" which is always
		/// defined in the channel and may act as a trigger for dynamic URLs.
		/// </summary>
		public static readonly string SystemVariableNameUserInput = "_USERINPUT";

		/// <summary>
		/// Represents the system variable name "_PRINTER" which is always
		/// defined in the channel and may act as a trigger for dynamic URLs.
		/// </summary>
		public static readonly string SystemVariableNamePrinter = "_PRINTER";

		/// <summary>
		/// Represents the system variable name "_SOFTWAREVERSION" which is always
		/// defined in the channel. Its value holds the version number of the player 
		/// software.
		/// </summary>
		public static readonly string SystemVariableNameSoftwareVersion = "_SOFTWAREVERSION";

		/// <summary>
		/// Represents the system variable name "_PLATFORM" 
		/// </summary>
		public static readonly string SystemVariableNamePlatform = "_PLATFORM";

		/// <summary>
		/// Represents the system variable name "_LANGUAGE" 
		/// </summary>
		public static readonly string SystemVariableNameLanguage = "_LANGUAGE";

		public static readonly TimeSpan MinimumIdleTimerDuration = new TimeSpan(0, 0, 10);

		#endregion

		#region Fields

		/// <summary>
		/// The public constructor defaults to SFTP deployment, while the field itself defaults to
		/// Local.
		/// </summary>
		public Channel() : this(NameTemplate, MachineDeploymentType.Sftp) {
		}

		protected Channel(string name, MachineDeploymentType deploymentType) : base(name) {
			Playlist = new Playlist();
			DeploymentType = deploymentType;
		}

		#endregion
		private bool _enabled = true;
		private string _description = string.Empty;
		private Playlist _playlist;
		private ILevel _parent;
		private readonly object _lock = new object();
		private SftpConnectionProperties _sftpConnectionProperties;
		private SftpConnectionProperties _zalvatroServicesConnectionProperties;
		private string _deploymentId = string.Empty;
		private MachineDeploymentType _deploymentType = MachineDeploymentType.Local;
		private bool _isDynamicallyActivated;
		private bool _activationImplies = true;
		private DynamicUrl _activationUrl;
		private string _activationXPath;
		private EventListFilterOperator _activationOperator = EventListFilterOperator.ExactlyMatches;
		private string _activationValue;
		private int _suggestedPollingInterval = 60;
		private string _customDeploymentPath;
		private readonly Dictionary<Guid, Dictionary<string, string>> _scheduledAppConfigurations = new Dictionary<Guid, Dictionary<string, string>>();
		private ScalingBehavior _contentScalingBehavior;
		private bool _isContentAligned = true;
		private bool _isTopMost;
		private Size _contentScalingBehaviorCustomSize;
		private ContentAlignment _contentAlignment = ContentAlignment.MiddleCenter;

		/// <summary>
		/// A null template falls back to the default name.
		/// </summary>
		public virtual void Initialize(string nameTemplate = NameTemplate) {
			if (nameTemplate == null)
				nameTemplate = NameTemplate;
			Name = nameTemplate;
		}

		[ExternalProperty("property_enabled", 2)]
		public virtual bool Enabled {
			get { return _enabled; }
			set {
				ProcessChange(ref _enabled, value, "Enabled");
			}
		}

		[XmlElement("Menu")]
		public virtual Playlist Playlist {
			get { return _playlist; }
			set {
				// The playlist is re-parented to this channel and takes over the channel's
				// change-tracking setting at the time of assignment.
				_playlist = value;
				if (_playlist != null) {
					_playlist.ChangeTrackingEnabled = ChangeTrackingEnabled;
					_playlist.Parent = this;
				}
			}
		}

		[XmlIgnore]
		public virtual Location Location {
			get { return (Location)Parent; }
			set { Parent = value; }
		}

		[ExternalProperty("property_description", 1)]
		public virtual string Description {
			get { return _description; }
			set {
				ProcessChange(ref _description, value, "Description");
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the external media being played 
		/// and its containing region should be aligned and/or scaled come out specifically
		/// in the player, using this logic:
		/// <code>(Maximum size) = bounds.Size == (zero) ? ((ILevelBounds)this)
		/// .TargetSize : bounds.Size;
		/// external.SetPosition(bounds.Location);
		/// external.ConstrainTo(maximumSize, ((ILevelBounds)this).NativeSize,
		/// ContentScalingBehavior, IsContentCentered);</code>
		/// <para>
		/// IMPORTANT: Setting this flag to true can seriously result in a a reduced level of
		/// performance. Use sparingly, only when absolutely necessary.
		/// </para>
		/// </summary>
		/// <seealso cref="ContentScalingBehavior"
		///		cref="ContentScalingBehaviorCustomSize"
		///		cref="IsContentCentered" />
		[ExternalProperty("property_isContentAligned", false, false, 100, "alignment", false)]
		public virtual bool IsContentAligned {
			get { return _isContentAligned; }
			set {
				ProcessChange(ref _isContentAligned, value, "Is content aligned"
					);
			}
		}

		/// <summary>
		/// Gets or sets the alignment position of Image/Banner when it is bigger than 
		/// its parent region.
		/// </summary>
		public virtual ContentAlignment ContentAlignment {
			get { return _contentAlignment; }
			set {
				ProcessChange(ref _contentAlignment, value, "Content alignment"
					);
			}
		}

		/// <summary>
		/// Gets or sets the behavior used when constraining external content.
		/// </summary>
		/// <seealso cref="ContentScalingBehaviorCustomSize"
		///		cref="IsContentAligned"
		///		cref="IsContentCentered" />
		[ExternalProperty("property_contentScalingBehavior", false, false, 100, "scaling", false)]
		public virtual ScalingBehavior ContentScalingBehavior {
			get { return _contentScalingBehavior; }
			set {
				ProcessChange(ref _contentScalingBehavior, value, "Scaling behavior"
					);
			}
		}

		/// <summary>
		/// Gets or sets a serializable representation of the
		/// <see cref="ContentScalingBehavior" /> property.
		/// </summary>
		[XmlIgnore]
		public virtual string SerializableContentScalingBehavior {
			// Writes the field directly, so parsing skips change tracking; an unknown name makes
			// Enum.Parse throw.
			get { return _contentScalingBehavior.ToString(); }
			set { _contentScalingBehavior = (ScalingBehavior)Enum.Parse(typeof(
																 ScalingBehavior), value); }
		}

		/// <summary>
		/// Gets or sets the custom size used when rescaling a library item. Only
		/// meaningful when <see cref="ContentScalingBehavior" /> is set
		/// to <see cref="ScalingBehavior.AlwaysScale" />.
		/// </summary>
		[ExternalProperty("property_contentScalingBehaviorCustomSize", false, false, 110, "scaling", false
			)]
		public virtual Size ContentScalingBehaviorCustomSize {
			get { return _contentScalingBehaviorCustomSize; }
			set {
				ProcessChange(ref _contentScalingBehaviorCustomSize,
					value, "Custom size", Forms.SizeToText(value)); }
		}

		[Obsolete("Legacy code to support 3.4 and older. Use IsContentAligned property instead"
			)]
		public virtual bool IsContentCentered {
			get { return IsContentAligned; }
			set { IsContentAligned = value; }
		}

		/// <summary>
		/// Gets or sets whether external media is kept always on top.
		/// </summary>
		[ExternalProperty("property_isTopMost")]
		public virtual bool IsTopMost {
			get { return _isTopMost; }
			set {
				ProcessChange(ref _isTopMost, value, "Is always on top"
					);
			}
		}

		/// <summary>
		/// Gets or sets the deployment type of this machine
		/// </summary>
		[ExternalProperty("property_connectionType")]
		public virtual MachineDeploymentType DeploymentType {
			get { return _deploymentType; }
			set {
				ProcessChange(ref _deploymentType, value, "Deployment type"
					);
			}
		}

		[XmlIgnore]
		public virtual string SerializableDeploymentType {
			get { return DeploymentType.ToString(); }
			set {
				_deploymentType = (MachineDeploymentType)Enum.Parse(typeof(MachineDeploymentType), value);
			}
		}

		/// <summary>
		/// Gets or sets whether this machine is dynamically activated
		/// </summary>
		public virtual bool IsDynamicallyActivated {
			get { return _isDynamicallyActivated; }
			set {
				ProcessChange(ref _isDynamicallyActivated, value, "Is dynamically activated"
					);
			}
		}

		public virtual bool ActivationImplies {
			get { return _activationImplies; }
			set {
				ProcessChange(ref _activationImplies, value, "Activation implies"
					);
			}
		}

		public virtual DynamicUrl ActivationUrl {
			get { return _activationUrl; }
			set {
				ProcessChange(ref _activationUrl, value, "Activation URL",
					Changed); }
		}

		public virtual string ActivationXPath {
			get { return _activationXPath; }
			set {
				ProcessChange(ref _activationXPath, value, "Activation XPath"
					);
			}
		}

		public virtual EventListFilterOperator ActivationOperator {
			get { return _activationOperator; }
			set {
				ProcessChange(ref _activationOperator, value, "Activation Operator"
					);
			}
		}

		[XmlIgnore]
		public virtual string SerializableActivationOperator {
			get { return ActivationOperator.ToString(); }
			set {
				_activationOperator = (EventListFilterOperator)Enum.Parse(typeof(EventListFilterOperator), value);
			}
		}

		public virtual string ActivationValue {
			get { return _activationValue; }
			set {
				ProcessChange(ref _activationValue, value, "Activation value"
					);
			}
		}

		private IList<ResourceDataSource> _resources = new List<ResourceDataSource>();

		[XmlIgnore]
		[ExternalProperty("property_resources")]
		public virtual IEnumerable<ResourceDataSource> Resources {
			get { return _resources; }
			set {
				ProcessListChange(_resources, value, "Resources"); }
		}

		private ICollection<CustomFont> _fonts = new HashSet<CustomFont>();

		[XmlIgnore]
		[ExternalProperty("property_fonts", true)]
		public virtual IEnumerable<CustomFont> Fonts {
			get { return _fonts; }
			set { ProcessListChange(_fonts, value, "Additional fonts")
				; }
		}

		#region Property forwards for convenience

		[XmlArray("Resources")]
		public virtual ResourceDataSource[] SerializableResources {
			get {
				return _resources.ToArray();
			}
			set {
				// Replaces the list without change tracking, as used during XML deserialisation.
				_resources = new List<ResourceDataSource>(value);
			}
		}

		[XmlArray("Fonts")]
		public virtual CustomFont[] SerializableFonts {
			get {
				return _fonts.ToArray();
			}
			set {
				// The deserialised fonts become a List, so duplicates are kept here although the
				// default collection is a HashSet.
				_fonts = new List<CustomFont>(value);
			}
		}

		/// <summary>
		/// First resource upper interface and auto create data source
		/// </summary>
		private ResourceDataSource FirstResourceEnsured {
			get {
				// Reading this property adds an empty data source when the list is empty, so only
				// setters use it.
				if (_resources.Count == 0)
					_resources.Add(new ResourceDataSource());

				return _resources[0];
			}
		}

		/// <summary>
		/// General access to first resource - may return null
		/// </summary>
		private ResourceDataSource FirstResource {
			get {
				if (_resources.Count > 0)
					return _resources[0];
				else
					return null;
			}
		}

		/// <summary>
		/// Forwards to first resource data source resources URL. Returns null
		/// if there is no resource data source.
		/// 
		/// If Resources does not have any ResourceDataSources already, then setting
		/// this property will cause it to be created in the Resources list.
		/// 
		/// For generic access use Resources.
		/// </summary>
		public virtual DynamicUrl ResourcesUrl {
			get {
				if (FirstResource != null)
					return FirstResource.ResourcesUrl;
				return null;
			}
			set {
				// Null is ignored rather than stored, and never creates a data source.
				if (value != null)
					FirstResourceEnsured.ResourcesUrl = value;
			}
		}

		/// <summary>
		/// Forwards to first resource data source data format. Returns null
		/// if there is no resource data source.
		/// 
		/// If Resources does not have any ResourceDataSources already, then setting this property
		/// will cause it to be created in the Resources list.
		/// 
		/// For generic access use Resources.
		/// </summary>
		[XmlIgnore]
		public virtual DataFormat ResourcesDataFormat {
			get {
				if (FirstResource != null)
					return FirstResource.ResourcesDataFormat;
				return null;
			}
			set {
				if (value != null)
					FirstResourceEnsured.ResourcesDataFormat = value;
			}
		}

		#region Data resource data format serializing helper

		[XmlElement("ResourcesDataFormat")]
		public DataFormatSerializingHelper ResourceDataHelper {
			get {
				var helper = new DataFormatSerializingHelper()
							  { InnerContent = { ResourcesDataFormat } };
				return helper;
			}

			set {
				// A null or empty helper ends up in the setter below, which ignores null, so
				// deserialising no format leaves the current one in place.
				if (value != null && value.InnerContent != null && value.InnerContent.Any())
					ResourcesDataFormat = value.InnerContent.First();
				else
					ResourcesDataFormat = null;
			}
		}

		#endregion

		/// <summary>
		/// Update interval for remote dynamic URL resources in ticks
		/// 
		/// If Resources does not have any ResourceDataSources already, then setting this property
		/// will cause it to be created in the Resources list.
		/// 
		/// For generic access use Resources.
		/// </summary>
		public virtual long ResourcesUpdateIntervalTicks {
			get {
				if (FirstResource != null)
					return FirstResource.UpdateInterval.Ticks;
				return 0;
			}
			set {
				// Zero is ignored, so it cannot be used to clear the interval of an existing data
				// source.
				if (value != 0)
					FirstResourceEnsured.UpdateIntervalTicks = value;
			}
		}

		#endregion

		#region ExternallyReferencedLevel

		[XmlIgnore]
		public override ILevel Parent {
			get { return _parent; }
			set { _parent = value; }
		}

		[XmlIgnore]
		public override IList<ILevel> Nodes {
			// Child levels live in the playlist; the channel holds none of its own.
			get { return Playlist.Nodes; }
		}

		/// <summary>
		/// Includes the change logs for the Channel and Playlist
		/// </summary>
		public override IEnumerable<KeyValuePair<string, string>> ChangeLog {
			get {
				var d = new Dictionary<string, string>();
				foreach (var pair in base.ChangeLog)
					d[pair.Key] = pair.Value;

				var changes = Playlist.ChangeLog;
				if (changes != null && changes.Count() > 0) {
					foreach (var pair in changes) {
						// preserve source by not overwriting if item already exists
						if (!d.ContainsKey(pair.Key))
							d[pair.Key] = pair.Value;
					}
				}
				return d;
			}
		}

		public override void AddChildLevelWithoutMakingDirty(ExternallyReferencedLevel child
			) {
			Playlist.AddChildLevelWithoutMakingDirty(child);
		}

		public override void AddChildLevel(ILevel child) {
			Playlist.AddChildLevel(child);
			// The playlist change is also recorded on the channel so the channel counts as dirty.
			MarkChanged("Playlist");
		}

		public override void DeleteChildLevel(ILevel child) {
			Playlist.DeleteChildLevel(child);
			MarkChanged("Playlist");
		}

		public override void DeleteChildLevelWithoutMakingDirty(ExternallyReferencedLevel
			 child) {
			Playlist.DeleteChildLevelWithoutMakingDirty(child);
		}

		public override void ReplaceChildLevel(ILevel child) {
			Playlist.ReplaceChildLevel(child);
			MarkChanged("Playlist");
		}

		public override void ReplaceChildLevelWithoutMakingDirty(ExternallyReferencedLevel
			 child) {
			Playlist.ReplaceChildLevelWithoutMakingDirty(child);
		}

		public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty
			 = true) {
			Playlist.UpdateReferences(data, clearDirty);
		}

		#endregion

		#region Location::parent

		public virtual void IterateParentLocations(LevelIterator<Location> iterator) {
			// Walking stops when the parent is not a Location or the iterator sets keepGoing to
			// false.
			if (iterator != null && Parent is Location) {
				bool keepGoing;
				iterator((Location)Parent, out keepGoing);
				if (keepGoing)
					((Location)Parent).IterateParentLocations(iterator);
			}
		}


		#endregion

		/// <summary>
		/// Names are compared with Event.Comparer, so lookups, merges and duplicates follow that
		/// comparer's rules.
		/// </summary>
		private readonly IDictionary<string, string> _variables = new
			Dictionary<string, string>(Event.Comparer);

		/// <summary>
		/// Gets or sets variables at the channel level.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_variables")]
		public virtual IDictionary<string, string> Variables {
			get { return _variables; }
			set { ProcessDictionaryChange(_variables, value, "Variables")
				; }
		}

		[XmlIgnore]
		public virtual string DbSerializableVariables {
			get { return JsonDictionarySerializer.Serialize(_variables); }
			// Loads into the existing dictionary so its name comparer is kept.
			set { JsonDictionarySerializer.Deserialize(value, _variables); }
		}

		/// <summary>
		/// Serializable representation of the variables as key/value string pairs.
		/// </summary>
		[XmlArray("Variables")]
		public virtual string[][] SerializedVariables {
			get {
				// Each entry becomes a two-element array of name and value, in the dictionary's
				// enumeration order.
				var result = new string[_variables.Keys.Count][];
				int index = 0;
				foreach (var key in _variables.Keys) {
					var val = _variables[key];
					result[index] = new[] { key, val };
					index++;
				}
				return result;
			}
			set {
				// Every existing variable is dropped before loading, and a null array leaves the
				// channel with none.
				_variables.Clear();
				if (value != null) {
					foreach (var pair in value) {
						var key = pair[0];
						var val = pair[1];
						// Each pair must have at least two elements; a repeated name keeps the
						// last value.
						_variables[key] = val;
					}
				}
			}
		}

		[XmlIgnore]
		public virtual Dictionary<Guid, Dictionary<string, string>> ScheduledAppConfigurations {
			get { return _scheduledAppConfigurations; }
			set {
				ProcessNestedDictionaryChange(_scheduledAppConfigurations, value, "Scheduled app configurations");
			}
		}

		/// <summary>
		/// Serializable tuple array from which a new key-value dictionary can be 
		/// created, where each entry key ends up being a ToString()'d GUID
		/// </summary>
		[XmlArray("ScheduledAppConfigurations")]
		[XmlIgnore]
		public virtual SerializableKeyValuePair<string/*App GUID*/, SerializableKeyValuePair<string, string>[]>[] SerializedScheduledAppConfigurations {
			get {
				return _scheduledAppConfigurations
					.Where(appKv => appKv.Value != null)
					.Select(appKv => (SerializableKeyValuePair.Create(appKv.Key.ToString(),
						appKv.Value.Select(
							configKv =>
							SerializableKeyValuePair.Create(configKv.Key, configKv.Value))
						.ToArray()))).ToArray();
			}
			set {
				_scheduledAppConfigurations.Clear();
				foreach (var appKv in value) {
					var unused = new Guid(appKv.Key);
					var unused2 = appKv.Value;
				}
			}
		}

		protected void ProcessNestedDictionaryChange<TKey, TNestedKey, TNestedValue>(IDictionary<TKey, Dictionary<TNestedKey, TNestedValue>> mine, IDictionary<TKey, Dictionary<TNestedKey, TNestedValue>> theirs, string propName)
		{
			bool changed;
			// A null source clears every entry, and only counts as a change if there was something
			// to clear.
			if (theirs == null)
			{
				if (mine.Any())
				{
					changed = true;
					mine.Clear();
				}
				else
					changed = false;
			}
			else
			{
				// The key list is materialised with ToList before removing, because removing from
				// the dictionary while enumerating its Keys would throw.
				IEnumerable<TKey> removedKeys = mine.Keys.Where(k => !theirs.ContainsKey(k)).ToList();
				changed = removedKeys.Any();
				if (changed)
					foreach (TKey removedKey in removedKeys)
						mine.Remove(removedKey);
				foreach (var kv in theirs)
				{
					TKey key = kv.Key;
					Dictionary<TNestedKey, TNestedValue> value = kv.Value;
					Dictionary<TNestedKey, TNestedValue> myConfig;
					// An entry is replaced when the key is new or its inner dictionary differs;
					// the dictionary from theirs is stored by reference, not copied.
					if (!mine.TryGetValue(key, out myConfig) || !EqualsHelpers.DictionaryEquals(myConfig, value))
					{
						mine[key] = value;
						changed = true;
					}
				}
			}
			// MarkChanged fires once per call however many keys were added, replaced or removed.
			if (changed)
				MarkChanged(propName);
		}

		/// <summary>
		/// Gets the value of a variable. If variable is not found
		/// locally it will look up the tree for parent locations.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="dataHelper"></param>
		/// <param name="value"></param>
		public virtual bool TryGetVariableValue(string name, IDataLookupHelper dataHelper,
			 out string value) {
			bool found = false;
			lock (_lock) {
				found = _variables.TryGetValue(name, out value);
				// The lookup falls back to the parent location only when the name is missing here;
				// a local value, even empty, hides the inherited one.
				if (!found && Parent is Location)
					found = ((Location)Parent).TryGetVariableValue(name, dataHelper,
						 out value); }
			return found;
		}

		/// <summary>
		/// Collects all variables, preserving sources. Locations will look up
		/// the tree and auto-insert variables into the dictionary given.
		/// </summary>
		public virtual void CollectAllVariables(IDictionary<string,
			Tuple<ILevel, string>> dict, DatabaseSettings settings) {
			lock (_lock) {
				// Parent locations are collected first so that the channel's own values, written
				// afterwards, overwrite inherited ones with the same name.
				if (Parent is Location)
					((Location)Parent).CollectAllVariables(dict, settings);
				foreach (var pair in _variables)
					dict[pair.Key] = new Tuple<ILevel, string>(this, pair.Value);
			} }

		/// <summary>
		/// Collects all resource data sources for channel and all locations in tree
		/// </summary>
		public virtual void CollectAllResourceDataSources(IList<ResourceDataSource>
			 resources, DatabaseSettings settings) {
			lock (_lock) {
				// add own stuff
				foreach (var source in Resources)
					resources.Add(source);

				if (Parent is Location)
					((Location)Parent).CollectAllResourceDataSources(resources,
						 settings);
			} }

		public virtual void CollectAllFonts(IList<CustomFont> fonts) {
			lock (_lock) {
				// add own stuff
				if (Fonts.Any())
					foreach (var font in Fonts)
						fonts.Add(font);

				if (Parent is Location)
					((Location)Parent).CollectAllFonts(fonts);
			} }

		/// <summary>
		/// Locates SFTP connection property stored at this level or if not found, in the tree.
		/// </summary>
		public virtual Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveConnectionProperties() {
			var props = SftpConnectionProperties;
			Tuple<ExternallyReferencedLevel, SftpConnectionProperties> location = null;
			// The parent chain is consulted only when this channel has no valid properties of its
			// own.
			if (!SftpConnectionProperties.IsValid(props) && Location != null) {
				location = Location.EffectiveConnectionProperties();
			}
			// A location result whose properties are null is ignored and the channel is returned
			// with its own, possibly invalid, properties.
			if (location != null && location.Item2 != null)
				return location;
			return Tuple.Create((ExternallyReferencedLevel)this, props);
		}

		#region Nullable SFTP connection properties

		/// <summary>
		/// Gets or sets the SFTP connection properties for this channel. If
		/// null or default properties are returned it will indicate remote
		/// properties are taken from this channels parent location(s).
		/// </summary>
		[ExternalProperty("property_connectionProperties")]
		public virtual SftpConnectionProperties SftpConnectionProperties {
			get { return _sftpConnectionProperties; }
			set {
				// Invalid properties are stored as null, which makes EffectiveConnectionProperties
				// fall through to the parent locations.
				var valInternal = SftpConnectionProperties.IsValid(value)
									   ? value
									   : null;
				ProcessChange(ref _sftpConnectionProperties, valInternal,
					 "Connection properties"); }
		}

		public virtual SftpConnectionProperties ZalvatroServicesConnectionProperties {
			get { return _zalvatroServicesConnectionProperties; }
			set {
				var valInternal = SftpConnectionProperties.IsValid(value)
					? value
					: null;
				ProcessChange(ref _zalvatroServicesConnectionProperties, valInternal,
					"ZalvaTro Services Connection properties");
			}
		}

		#endregion

		/// <summary>
		/// Remote deployment identifier
		/// </summary>
		[ExternalProperty("property_connectionDeploymentId", false, true)]
		public virtual string DeploymentId {
			get { return _deploymentId; }
			set {
				// Null is accepted; any string longer than 50 characters throws before the change
				// is recorded.
				if (value != null && value.Length > 50)
					throw new ArgumentException("Deployment ID cannot be longer than 50 characters due to database field limitation.");
				ProcessChange(ref _deploymentId, value, "Remote deployment ID"
					);
			}
		}

		/// <summary>
		/// Legacy code to support 3.4 and older. Use DeploymentId instead.
		/// </summary>
		[Obsolete("Legacy code. Use DeploymentId instead.")]
		public virtual string SftpDeploymentId {
			get { return DeploymentId; }
			set { DeploymentId = value; }
		}

		/// <summary>
		/// SFTP only: Returns/sets custom deployment path override.
		/// </summary>
		public virtual string CustomDeploymentPath {
			get { return _customDeploymentPath; }
			set {
				ProcessChange(ref _customDeploymentPath, value, "Custom deployment path"
					);
			}
		}

		/// <summary>
		/// SFTP only: Returns/sets the suggested polling interval in seconds.
		/// Returns whatever was set, and sets as provided.
		/// </summary>
		public virtual int SuggestedPollingInterval {
			get { return _suggestedPollingInterval; }
			set {
				ProcessChange(ref _suggestedPollingInterval, value,
					"Suggested polling interval", TimeUtil.FriendlyTimeSpan(TimeSpan
					.FromSeconds(value))); } }

		#region LogicalVersion
		public virtual LogicalVersionData LogicalVersion {
			get {
				// Created lazily from UniqueId, so the id must be set before the first read.
				if (_logicalVersion == null)
					_logicalVersion = new LogicalVersionData(UniqueId, LogicalVersionType
						.Channel);
				return _logicalVersion;
			}
			set {
				// Null is never stored; it is replaced by a fresh version object for this channel.
				if (value == null)
					_logicalVersion = new LogicalVersionData(UniqueId, LogicalVersionType
						.Channel);
				else
					_logicalVersion = value;
			}
		}

		private LogicalVersionData _logicalVersion;
		#endregion

		/// <summary>
		/// Gets or sets the idle timer duration. A non-zero value below
		/// <see cref="MinimumIdleTimerDuration"/> is raised to that minimum.
		/// </summary>
		[ExternalProperty("property_idleTimerDuration")]
		[XmlIgnore]
		public virtual TimeSpan IdleTimerDuration {
			get { return _idleTimerDuration; }
			set {
				// Assigning the current value does nothing, so no warning is logged and no change
				// is recorded.
				if (value != IdleTimerDuration) {
					// Zero is allowed and kept; for example 4 seconds is raised to 10 seconds and
					// a warning is logged.
					if (value != System.TimeSpan.Zero && value.TotalSeconds <
						MinimumIdleTimerDuration.TotalSeconds) {
						Logging.Logger.Warn("Invalid value for idle timer duration: \""
							 + value + "\". It must be at least " + MinimumIdleTimerDuration
							.TotalSeconds + " seconds.");
						value = MinimumIdleTimerDuration; }

					ProcessChange(ref _idleTimerDuration, value,
						"Idle timer duration"); } } }

		[XmlIgnore]
		public virtual string SyncTypeExpr {
			get { return _syncTypeExpr; }
			set {
				ProcessChange(ref _syncTypeExpr, value, "Sync type" );
			}
		}

		[XmlIgnore]
		public virtual string MulticastIPAddressExpr {
			get { return _multicastIPAddressExpr; }
			set {
				ProcessChange(ref _multicastIPAddressExpr, value, "Multicast IP address");
			}
		}

		[XmlIgnore]
		public virtual string MulticastPortExpr {
			get { return _multicastPortExpr; }
			set {
				ProcessChange(ref _multicastPortExpr, value, "Multicast port");
			}
		}

		private string _syncTypeExpr;
		private string _multicastIPAddressExpr;
		private string _multicastPortExpr;

		public virtual bool DeleteUnusedContent {
			get { return _deleteUnusedContent; }
			set {
				ProcessChange(ref _deleteUnusedContent, value, "Delete unused content"
					);
			}
		}

		[ExternalProperty("property_wakeUpPlayer")]
		public virtual bool WakeUpPlayer {
			get { return _wakeUpPlayer; }
			set {
				ProcessChange(ref _wakeUpPlayer, value, "Wake up player");
			}
		}

		[ExternalProperty("property_isHighPriority")]
		public virtual bool IsHighPriority {
			get { return _isHighPriority; }
			set {
				ProcessChange(ref _isHighPriority, value, "Is high-priority");
			}
		}

		public virtual long IdleTimerDurationTicks {
			get { return _idleTimerDuration.Ticks; }
			// Writes the field directly, so deserialised ticks skip the minimum check and change
			// tracking.
			set { _idleTimerDuration = TimeSpan.FromTicks(value); }
		}

		#region Remaining fields

		bool _deleteUnusedContent;
		bool _wakeUpPlayer;
		bool _isHighPriority;
		System.Nullable<System.Guid> _companyId;
		System.TimeSpan _idleTimerDuration = System.TimeSpan.Zero;

		#endregion

		/// <summary>
		/// Searches all dependent playlists for scheduled content which is expired at time of call.
		/// </summary>
		public virtual IEnumerable<ScheduledContent> FindExpiredScheduledContent(DateTime expireDate) {
			return Playlist.FindExpiredScheduledContent(expireDate);
		}

		protected override IList<ILevel> DependentPersistentItems {
			get {
				// Only non-null children are listed, followed by every resource and font.
				var list = new List<ILevel>(base.DependentPersistentItems);
				if (Playlist != null)
					list.Add(Playlist);
				if (SftpConnectionProperties != null)
					list.Add(SftpConnectionProperties);
				if (ZalvatroServicesConnectionProperties != null)
					list.Add(ZalvatroServicesConnectionProperties);
				if (ActivationUrl != null)
					list.Add(ActivationUrl);
				list.AddRange(Resources);
				list.AddRange(Fonts);
				return list; } }

		public override bool IsOlderVersion(ILevel dbNode) {
			// Any node other than a Channel throws; the result is true when either the channel or
			// its playlist is older.
			if (!(dbNode is Channel))
				throw new ArgumentException("Mismatched type for IsOlderVersion.",
					"dbNode"); return base.IsOlderVersion(dbNode) | Playlist.IsOlderVersion(((
					Channel)dbNode).Playlist); }

		public override void SetRowVersion(IDictionary<Guid, int> versionData) {
			base.SetRowVersion(versionData); Playlist.SetRowVersion(versionData);
		}

		public override IDictionary<Guid, int> GetDatabaseVersionData() {
			// Playlist entries overwrite channel entries that share the same id.
			var collection = base.GetDatabaseVersionData(); foreach (var kv in Playlist
				.GetDatabaseVersionData()) collection[kv.Key] = kv.Value; return collection
				; }

		public override bool IsNew {
			set {
				base.IsNew = value;
				// A new channel drops its version data; the next read creates one from the current
				// UniqueId.
				if (value)
					_logicalVersion = null;
			}
		}

		public override bool IsDirtyNonRecursive {
			get {
				return base.IsDirtyNonRecursive || Playlist.IsDirtyNonRecursive; }
		}


		#region ICloneable

		public override void Assign(object source) {
			if (this != source) {
				base.Assign(source);
				var s = (Channel)source;
				CompanyId = s.CompanyId;
				Description = s.Description;
				Enabled = s.Enabled;
				var ignore = s.Playlist;
				// Playlist is assigned before CompanyId is read by the playlist on later sets, but
				// CompanyId above was pushed into the old playlist; the new playlist keeps
				// whatever company id it already had.
				Playlist = Cloning ? Clone(s.Playlist) : s.Playlist;
				// Writes the field directly so the setter's null-to-new-instance rule is bypassed;
				// the source getter has already created an instance if it had none.
				_logicalVersion = Cloning ? Clone(s.LogicalVersion) : s.LogicalVersion;
				ContentScalingBehavior = s.ContentScalingBehavior;
				ContentScalingBehaviorCustomSize = s.ContentScalingBehaviorCustomSize;
				IsContentAligned = s.IsContentAligned;
				IsTopMost = s.IsTopMost;
				IdleTimerDuration = s.IdleTimerDuration;
				SftpConnectionProperties = Cloning
												  ? Clone(s.SftpConnectionProperties)
												  : s.SftpConnectionProperties;
				ZalvatroServicesConnectionProperties = Cloning
												  ? Clone(s.ZalvatroServicesConnectionProperties)
												  : s.ZalvatroServicesConnectionProperties;

				DeploymentId = s.DeploymentId;
				DeploymentType = s.DeploymentType;
				CustomDeploymentPath = s.CustomDeploymentPath;
				SuggestedPollingInterval = s.SuggestedPollingInterval;
				DeleteUnusedContent = s.DeleteUnusedContent;
				WakeUpPlayer = s.WakeUpPlayer;
				IsHighPriority = s.IsHighPriority;
				IsDynamicallyActivated = s.IsDynamicallyActivated;
				ActivationImplies = s.ActivationImplies;
				ActivationUrl = Cloning
										  ? Clone(s.ActivationUrl)
										  : s.ActivationUrl;
				ActivationXPath = s.ActivationXPath;
				ActivationOperator = s.ActivationOperator;
				ActivationValue = s.ActivationValue;
				// Without cloning, the source's resource sequence is handed to ProcessListChange,
				// so both channels may end up holding the same resource objects.
				Resources = Cloning ? CloneEnumerable(s.Resources) : s.Resources;
				// When not cloning, the nested value dictionaries are shared between both channels
				// through ProcessDictionaryChange.
				Variables = Cloning ? CloneDictionary(s.Variables) : s.Variables;
				// Scheduled app configurations are copied only when assigning, not when cloning,
				// so a clone starts with the entries it had before Assign.
				if (!Cloning)
				{
					ScheduledAppConfigurations = s.ScheduledAppConfigurations;
				}
				SyncTypeExpr = s.SyncTypeExpr;
				MulticastIPAddressExpr = s.MulticastIPAddressExpr;
				MulticastPortExpr = s.MulticastPortExpr;
				Fonts = Cloning ? CloneEnumerable(s.Fonts) : s.Fonts;
			} }
#endregion

		#region ICompanyItem Members

		/// <summary>
		/// Gets/sets the guid of the containing company (id'd by a player CompanyId property).
		/// This is propagated down to the playlist also.
		/// </summary>
		[XmlIgnore]
		public virtual System.Nullable<System.Guid> CompanyId {
			get { return _companyId; }
			set {
				// Must be set after a playlist exists, because it is pushed down to the playlist
				// without a null check.
				_companyId = value;
				Playlist.CompanyId = value;
			}
		}

		/// <summary>
		/// ICompanyItem default implementation. Always returns true.
		/// </summary>
		[XmlIgnore]
		public virtual bool IsCompanyItem {
			get { return true; }
			// The setter ignores its value so the property stays true.
			set { } }
		#endregion
	}
}
