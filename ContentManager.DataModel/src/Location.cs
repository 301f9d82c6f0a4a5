/*
 * Models one node in a tree of locations. Its children are sub-locations, machines, channels and
 * playlists, and it also holds address fields, font and resource lists, named variables and two
 * sets of SFTP connection properties. Child lists change through the inherited Add, Delete, Move
 * and Replace helpers, and the add methods for locations, machines and playlists set the child's
 * back-reference only when the helper reports success. Lookups of variables, resources, fonts and
 * connection properties walk upward through ParentLocation, while the Scan and Iterate methods
 * walk downward recursively. Each collection has an array twin for XML serialization, and a
 * private lock object is held by the upward collection walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Location serves two masters
    /// - it is the table that all Company, Channel, Machine, and Location rows inherit from (LocationId is the primary key)
    /// - it is used as a data type to denote the different types of rows (LocationType is a column in the table)
    /// </summary>
    [XmlInclude(typeof (Company))]
    [Serializable]
    public class Location : ExternallyReferencedLevel, ICompanyItem
    {
        #region Constants

        /// <summary>
        /// Default name that Initialize gives when it is called with no template or with a null
        /// one.
        /// </summary>
        private const string NameTemplate = "Location";

        #endregion

        #region Fields

        /// <summary>
        /// Backing value for CompanyId. Setting it through the property also pushes the same id
        /// down to every direct child that is an ICompanyItem.
        /// </summary>
        private Guid? _companyId;
        /// <summary>
        /// Assigned by the Company property and by the Parent setter. FindCompany does not read
        /// this field; it climbs ParentLocation instead.
        /// </summary>
        private Company _company;
        /// <summary>
        /// Upward link used by every upward walk in this class: variables, resources, fonts,
        /// connection properties and FindCompany. AddLocation sets it on the child it adds.
        /// </summary>
        private Location _parentLocation;
        /// <summary>
        /// Both connection fields hold either a value that passed SftpConnectionProperties.IsValid
        /// or null, because their property setters replace rejected input with null before storing
        /// it.
        /// </summary>
        private SftpConnectionProperties _sftpConnectionProperties;
        private SftpConnectionProperties _zalvatroServicesConnectionProperties;
        /// <summary>
        /// Address fields start as empty strings, so with nothing set CityStateZip still returns a
        /// string: a comma followed by spaces.
        /// </summary>
        private string _street1 = String.Empty;
        private string _street2 = String.Empty;
        private string _street3 = String.Empty;
        private string _city = String.Empty;
        private string _state = String.Empty;
        private string _zIP = String.Empty;
        private string _phone = String.Empty;
        private string _fAX = String.Empty;

        /// <summary>
        /// Each child collection has an IEnumerable property for code and an array property for
        /// XML. The array setters replace the list object outright instead of reconciling it.
        /// </summary>
        private IList<Channel> _channels = new List<Channel>();
        private IList<Location> _locations = new List<Location>();
        private IList<Machine> _machines = new List<Machine>();
        private IList<Playlist> _playlists = new List<Playlist>();
        /// <summary>
        /// Variable names are matched with Event.Comparer, so whether two names count as the same
        /// key depends on that comparer. DbSerializableVariables fills this same instance, so the
        /// comparer survives loading.
        /// </summary>
        private IDictionary<string, string> _variables =
            new Dictionary<string, string>(Event.Comparer);

        private IList<ResourceDataSource> _resources = new List<ResourceDataSource>();
        /// <summary>
        /// Starts as a HashSet, so equal fonts are held once. The SerializableFonts setter swaps in
        /// a List built from the incoming array.
        /// </summary>
        private ICollection<CustomFont> _fonts = new HashSet<CustomFont>();
        /// <summary>
        /// Held by TryGetVariableValue and the Collect methods. Each recursive call into a parent
        /// takes the parent's own lock while this one is still held, so locks are always taken
        /// child first, then upward.
        /// </summary>
        private object _lock = new object();

        #endregion

        #region Constructor and initialization

        public Location()
        {
            // SerializationFlags is marked XmlIgnore, so a deserialized location keeps this
            // constructor default of loading with apps.
            SerializationFlags = SerializationFlags.LoadWithApps;
        }

        /// <summary>
        /// Resets Name to the template. Passing null explicitly falls back to the NameTemplate
        /// constant, just as omitting the argument does.
        /// </summary>
        public virtual void Initialize(string nameTemplate = NameTemplate)
        {
            if (nameTemplate == null)
                nameTemplate = NameTemplate;

            Name = nameTemplate;
        }

        #endregion
        #region Update Fonts

        [ExternalProperty("property_fonts", true)]
        [XmlIgnore]
        public virtual IEnumerable<CustomFont> Fonts
        {
            get { return _fonts; }
            // The setter hands the new set to ProcessListChange with the label "Additional fonts"
            // rather than assigning _fonts.
            set { ProcessListChange(_fonts, value, "Additional fonts"); }
        }

        [XmlArray("Fonts")]
        public virtual CustomFont[] SerializableFonts
        {
            // The getter snapshots to a new array. The setter replaces the collection directly and
            // does not pass through ProcessListChange as the Fonts setter does.
            get { return _fonts.ToArray(); }
            set { _fonts = new List<CustomFont>(value); }
        }

        #endregion

        #region Properties

        public virtual string Street1
        {
            get { return _street1; }
            // Each address setter passes its field by reference, the new value and a label to
            // ProcessChange instead of assigning the field itself.
            set { ProcessChange(ref _street1, value, "Street 1"); }
        }

        public virtual string Street2
        {
            get { return _street2; }
            set { ProcessChange(ref _street2, value, "Street 2"); }
        }

        public virtual string Street3
        {
            get { return _street3; }
            set { ProcessChange(ref _street3, value, "Street 3"); }
        }

        public virtual string City
        {
            get { return _city; }
            set { ProcessChange(ref _city, value, "City"); }
        }

        public virtual string State
        {
            get { return _state; }
            set { ProcessChange(ref _state, value, "State"); }
        }

        public virtual string ZIP
        {
            get { return _zIP; }
            set { ProcessChange(ref _zIP, value, "Zip code"); }
        }

        public virtual string Phone
        {
            get { return _phone; }
            set { ProcessChange(ref _phone, value, "Phone"); }
        }

        public virtual string FAX
        {
            get { return _fAX; }
            set { ProcessChange(ref _fAX, value, "FAX"); }
        }

        [XmlIgnore]
        public virtual string CityStateZip
        {
            // Formats the address as "City, State ZIP". For example, City "Austin", State "TX" and
            // ZIP "78701" give "Austin, TX 78701". It is derived and read-only, hence XmlIgnore.
            get { return City + ", " + State + " " + ZIP; }
        }

        /// <summary>
        /// gets or sets the Company that this Location belongs two.
        /// NOTE: the setter will not serialize
        /// </summary>
        [XmlIgnore]
        public virtual Company Company
        {
            get { return _company; }
            set { _company = value; }
        }

        /// <summary>
        /// gets or sets the parent location for this location.  DO NOT SET THIS DIRECTLY!
        /// USE "AddLocation"
        /// </summary>
        [XmlIgnore]
        public virtual Location ParentLocation
        {
            get { return _parentLocation; }
            set { _parentLocation = value; }
        }

        [XmlArray("Locations")]
        public virtual Location[] SerializableLocations
        {
            // The setter replaces the list wholesale and, unlike AddLocation, does not set
            // ParentLocation on the incoming children.
            get { return Locations.ToArray(); }
            set { _locations = new List<Location>(value); }
        }

        public virtual Playlist Menu
        {
            get
            {
                // Reading always yields null, so the property acts only as a write path into the
                // playlist list.
                return null;
            }
            set
            {
                // Adds the incoming playlist only when it has at least one scheduled format
                // template and this location holds no playlist yet. A second assignment is
                // therefore ignored once any playlist exists. The one-argument AddChildLevel comes
                // from the base class.
                if (value != null && value.ScheduledFormatTemplates.Any() && _playlists.Count < 1)
                {
                    AddChildLevel(value);   
                }
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<Playlist> Playlists
        {
            get { return _playlists; }
            // Reconciles the existing list with the given sequence through ReplaceMineWithTheirs
            // instead of swapping the list object, so _playlists keeps its identity.
            set { this.ReplaceMineWithTheirs(_playlists, value); }
        }

        [XmlArray("Playlists")]
        public virtual Playlist[] SerializablePlaylists
        {
            get { return Playlists.ToArray(); }
            set { _playlists = new List<Playlist>(value); }
        }

        [XmlIgnore]
        public virtual IEnumerable<Machine> Machines
        {
            get { return _machines; }
            set { this.ReplaceMineWithTheirs(_machines, value); }
        }

        [ExternalProperty("property_variables")]
        [XmlIgnore]
        public virtual IDictionary<string, string> Variables
        {
            get { return _variables; }
            set
            {
                // Routed through ProcessDictionaryChange with a label, like the list properties,
                // rather than replacing the dictionary.
                this.ProcessDictionaryChange(_variables, value, "Variables");
            }
        }

        /// <summary>
        /// Use a JSON-encoded string to store variables in the database.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableVariables
        {
            // Deserialize fills the existing _variables in place, so the dictionary keeps its
            // Event.Comparer. The getter builds JSON from that same dictionary.
            get { return JsonDictionarySerializer.Serialize(_variables); }
            set { JsonDictionarySerializer.Deserialize(value, _variables); }
        }

        /// <summary>
        /// SerializableVariables property is used for serialization.
        /// </summary>
        [XmlElement("Variables")]
        public virtual SerializableDictionary<string, string> SerializableVariables
        {
            get
            {
                // Copies Variables into a new SerializableDictionary on every read, so edits made
                // to the returned object do not reach this location.
                return new SerializableDictionary<string, string>(Variables);
            }
            set
            {
                // Clears first, so a null value leaves the location with no variables.
                // Dictionary.Add throws if two incoming keys are equal under Event.Comparer.
                _variables.Clear();
                if (value == null)
                    return;

                foreach (var pair in value)
                {
                    _variables.Add(pair.Key, pair.Value);
                }
            }
        }

        [ExternalProperty("property_resources")]
        [XmlIgnore]
        public virtual IEnumerable<ResourceDataSource> Resources
        {
            get { return _resources; }
            set { ProcessListChange(_resources, value, "Resources"); }
        }

        [XmlArray("Resources")]
        public virtual ResourceDataSource[] SerializableResources
        {
            get { return _resources.ToArray(); }
            set { _resources = new List<ResourceDataSource>(value); }
        }

        /// <summary>
        /// Returns a new list holding this location's direct machines first, then its direct
        /// channels. Children of sub-locations are not included. Machines go into a List of
        /// Channel, so Machine derives from Channel.
        /// </summary>
        public virtual IList<Channel> MachinesAndChannels()
        {

            var machinesAndChannels = new List<Channel>();
            foreach (var machine in Machines)
            {
                machinesAndChannels.Add(machine);
            }
            machinesAndChannels.AddRange(Channels);
            return machinesAndChannels;
        }
       

        #endregion
        #region Utility methods

        public virtual void AddPlayer(Machine machine)
        {
            // Appends by using the current count as the insert index.
            AddPlayer(_machines.Count, machine);
        }

        public virtual void AddPlayer(int index, Machine machine)
        {
            // machine.Location is set only when Add returns true. Which inputs Add accepts is
            // decided in the base class.
            if (Add(index, machine, _machines, "Player machines"))
                machine.Location = this;
        }

        public virtual void DeletePlayer(Machine machine)
        {
            Delete(machine, _machines, "Player machines");
            FindCompany();
        }

        public virtual void DeletePlayerRetainWebSigns(Machine machine)
        {
            // Removes the machine with the same Delete call as DeletePlayer, but without the
            // FindCompany walk that follows it there.
            Delete(machine, _machines, "Player machines");
        }
        public virtual bool MovePlayer(int index, Machine machine)
        {
            // Returns Move's result, which tells the caller whether the reorder took place.
            return Move(index, machine, _machines, "Player machines");
        }

        public virtual void AddPlaylist(int index, Playlist playlist)
        {
            // playlist.Location is set only when Add succeeds, mirroring AddPlayer.
            if (Add(index, playlist, _playlists, "Playlists"))
                playlist.Location = this;
        }

        public virtual void DeletePlaylist(Playlist playlist)
        {
            Delete(playlist, _playlists, "Playlists");
        }

        public virtual bool MovePlaylist(int index, Playlist playlist)
        {
            return Move(index, playlist, _playlists, "Playlists");
        }

        #endregion

        #region Methods
        [XmlIgnore]
        public virtual IEnumerable<Channel> Channels
        {
            get { return _channels; }
            // The setter is internal protected, so only this assembly and subclasses can replace
            // the channel list. It reconciles through ReplaceMineWithTheirs.
            internal protected set { this.ReplaceMineWithTheirs(_channels, value); }
        }

        [XmlArray("Channels")]
        public virtual Channel[] SerializableChannels
        {
            get { return Channels.ToArray(); }
            // Like the other array setters, this replaces the list object directly.
            set { _channels = new List<Channel>(value); }
        }

        public virtual void AddChannel(int index, Channel channel)
        {
            // Unlike AddPlayer and AddPlaylist, this sets no back-reference on the channel when
            // Add succeeds.
            Add(index, channel, _channels, "Channels");
        }

        public virtual void DeleteChannel(Channel channel)
        {
            Delete(channel, _channels, "Channels");
            FindCompany();
        }

        public virtual void DeleteChannelRetainWebSigns(Channel channel)
        {
            // Same removal as the Delete call in DeleteChannel, without the FindCompany step after
            // it.
            Delete(channel, _channels, "Channels");
        }

        public virtual bool MoveChannel(int index, Channel channel)
        {
            return Move(index, channel, _channels, "Channels");
        }
        [XmlIgnore]
        public virtual IEnumerable<Location> Locations
        {
            get { return _locations; }
            // The setter has the same internal protected access and reconcile behavior as
            // Channels.
            internal protected set { this.ReplaceMineWithTheirs(_locations, value); }
        }

        public virtual void AddLocation(Location location)
        {
            // Appends at the end of the child list.
            AddLocation(_locations.Count, location);
        }

        public virtual void AddLocation(int index, Location location)
        {
            // ParentLocation is set only when Add succeeds. This is the supported way to attach a
            // child location, as the ParentLocation summary requires.
            if (Add(index, location, _locations, "Locations"))
                location.ParentLocation = this;
        }

        public virtual void DeleteLocation(Location location)
        {
            if (FindCompany() != null)
            {
                foreach (var channel in location.ScanChannels())
                {
                }
                foreach (var machine in location.ScanMachines())
                {
                }
            }
            Delete(location, _locations, "Locations");
        }

        public virtual void DeleteLocationRetainWebSigns(Location location)
        {
            // Removes the child location with the same Delete call used at the end of
            // DeleteLocation, with no company lookup before it.
            Delete(location, _locations, "Locations");
        }

        public virtual bool MoveLocation(int index, Location location)
        {
            return Move(index, location, _locations, "Locations");
        }

        [XmlArray("Machines")]
        public virtual Machine[] SerializableMachines
        {
            get { return Machines.ToArray(); }
            set { _machines = new List<Machine>(value); }
        }

        [ExternalProperty("property_connectionProperties")]
        public virtual SftpConnectionProperties SftpConnectionProperties
        {
            get { return _sftpConnectionProperties; }
            set
            {
                // Input rejected by the static IsValid check is stored as null.
                // EffectiveConnectionProperties relies on this to treat an unset level and an
                // invalid one alike.
                var props = SftpConnectionProperties.IsValid(value) ?  value : null;
                ProcessChange(ref _sftpConnectionProperties, props, "Deployment connection properties");
            }
        }

        [ExternalProperty("property_servicesConnectionProperties")]
        public virtual SftpConnectionProperties ZalvatroServicesConnectionProperties
        {
            get { return _zalvatroServicesConnectionProperties; }
            set
            {
                // Same filtering as SftpConnectionProperties, applied to the second set of
                // connection properties.
                var props = SftpConnectionProperties.IsValid(value) ? value : null;
                ProcessChange(ref _zalvatroServicesConnectionProperties, props, "ZalvaTro Services Connection properties");
            }
        }

        [XmlIgnore]
        public virtual SerializationFlags SerializationFlags { get; set; }

        /// <summary>
        /// moves upwards (leaving the company node) and executes the
        /// specified action
        /// </summary>
        /// <param name="iterator"></param>
        public virtual void IterateParentLocations(LevelIterator<Location> iterator)
        {
            // A null iterator is ignored. The walk starts at the parent, not at this location, and
            // stops at the first level where the iterator sets keepGoing to false, or at the top
            // of the chain.
            if (iterator == null)
                return;
            for (Location iter = ParentLocation;
                iter != null;
                iter = iter.ParentLocation)
            {
                bool keepGoing;
                iterator(iter, out keepGoing);
                if (!keepGoing)
                    break;
            }
        }

        /// <summary>
        /// Pre-order depth-first walk. Setting keepGoing to false skips only that location's
        /// subtree; its siblings are still visited. For example, with children A (holding A1) and
        /// B, and false returned for A, the visits are A then B, and A1 is skipped.
        /// </summary>
        protected static void IterateLocationList(LevelIterator<Location> iterator, IEnumerable<Location> locations)
        {
            if (iterator == null)
                return;
            foreach (var location in locations)
            {
                bool keepGoing;
                iterator(location, out keepGoing);
                if (keepGoing)
                    IterateLocationList(iterator, location.Locations);
            }
        }

        public virtual void IterateLocations(LevelIterator<Location> iterator)
        {
            if (iterator == null)
                return;
            // Visits descendants only; this location itself is never passed to the iterator.
            IterateLocationList(iterator, Locations);
        }

        #endregion
        #region Enumerable overloads

        /// <summary>
        /// Lazy pre-order enumeration of all descendant locations: each child is yielded, then its
        /// whole subtree, before the next child.
        /// </summary>
        private IEnumerable<Location> ScanLocations()
        {
            foreach (var locLocation in Locations)
            {
                yield return locLocation;
                foreach (var locSubLocation in locLocation.ScanLocations())
                {
                    yield return locSubLocation;
                }
            }
            yield break;
        }

        public virtual IEnumerable<Machine> DescendentMachines
        {
            // Each read starts a new lazy walk over live child lists, so changing a List while one
            // of these enumerations is running makes it throw InvalidOperationException.
            get { return ScanMachines(); }
        }

        public virtual IEnumerable<Channel> DescendentChannels
        {
            get { return ScanChannels(); }
        }

        public virtual IEnumerable<Location> DescendentLocations
        {
            get { return ScanLocations(); }
        }

        public virtual IEnumerable<Playlist> DescendentPlaylists
        {
            get { return ScanPlaylists(); }
        }

        /// <summary>
        /// Yields this location's machines first, then each sub-location's machines depth first. A
        /// root holding machine M1 and sub-location S holding M2 yields M1, then M2.
        /// </summary>
        private IEnumerable<Machine> ScanMachines()
        {
            foreach (var machine in Machines)
            {
                yield return machine;
            }
            foreach (var subLocation in Locations)
            {
                foreach (var machine in subLocation.ScanMachines())
                {
                    yield return machine;
                }
            }
            yield break;
        }

        /// <summary>
        /// Same order as ScanMachines, applied to channels.
        /// </summary>
        private IEnumerable<Channel> ScanChannels()
        {
            foreach (var channel in Channels)
            {
                yield return channel;
            }
            foreach (var subLocation in Locations)
            {
                foreach (var channel in subLocation.ScanChannels())
                {
                    yield return channel;
                }
            }
            yield break;
        }

        /// <summary>
        /// Same order as ScanMachines, applied to playlists. FindContentReferences and
        /// ContentIdsForAllScheduledContent use it through DescendentPlaylists.
        /// </summary>
        private IEnumerable<Playlist> ScanPlaylists()
        {
            foreach (var playlist in Playlists)
            {
                yield return playlist;
            }
            foreach (var subLocation in Locations)
            {
                foreach (var playlist in subLocation.ScanPlaylists())
                {
                    yield return playlist;
                }
            }
            yield break;
        }

        #endregion

        #region Iteration methods
        /// <summary>
        /// Post-order: sub-locations are visited before this location's own machines, the reverse
        /// of ScanMachines. With root M1 and sub-location S holding M2, the iterator sees M2, then
        /// M1. keepGoing is threaded back out so a stop deep in the tree ends every enclosing loop.
        /// </summary>
        private static void InternalIterateMachines(LevelIterator<Machine> iterator, Location location, out bool keepGoing)
        {
            keepGoing = true;
            foreach (var subLocation in location.Locations)
            {
                InternalIterateMachines(iterator, subLocation, out keepGoing);
                if (!keepGoing)
                    break;
            }
            // Skips this location's own machines once a sub-location walk has reported a stop.
            if (keepGoing)
            {
                foreach (var machine in location.Machines)
                {
                    iterator(machine, out keepGoing);
                    if (!keepGoing)
                        return;
                }
            }
        }

        /// <summary>
        /// Same post-order walk and stop propagation as InternalIterateMachines, applied to
        /// channels.
        /// </summary>
        private static void InternalIterateChannels(LevelIterator<Channel> iterator, Location location, out bool keepGoing)
        {
            keepGoing = true;
            foreach (var subLocation in location.Locations)
            {
                InternalIterateChannels(iterator, subLocation, out keepGoing);
                if (!keepGoing)
                    break;
            }
            if (keepGoing)
            {
                foreach (var channel in location.Channels)
                {
                    iterator(channel, out keepGoing);
                    if (!keepGoing)
                        return;
                }
            }
        }

        public virtual void IterateMachines(LevelIterator<Machine> iterator)
        {
            if (iterator == null)
                return;
            bool keepGoing;
            // A null iterator is ignored, and the final keepGoing value stays inside this method.
            InternalIterateMachines(iterator, this, out keepGoing);
        }

        public virtual void IterateChannels(LevelIterator<Channel> iterator)
        {
            if (iterator == null)
                return;
            bool keepGoing;
            // Same as IterateMachines, for channels.
            InternalIterateChannels(iterator, this, out keepGoing);
        }

        #endregion

         /// <summary>
        /// Find all the locations, playlists, channels and machines that
        /// reference this content.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public virtual IList<ILevel> FindContentReferences(Content content)
        {
            var refList = new List<ILevel>();
            // Null content yields an empty list.
            if (content != null)
            {
                // A playlist match contributes the playlist's owning location, not the playlist
                // itself, and the Contains check keeps each location once. Matching machines and
                // channels are added themselves.
                foreach (var playlist in DescendentPlaylists)
                {
                    if (playlist.ContainsContent(content))
                    {
                        //content references playlist
                        if (!refList.Contains(playlist.Location))
                        {
                            //playlist location does not exist. Add playlist location to location reference list.
                            refList.Add(playlist.Location);
                        }
                    }
                }
                foreach (var machine in DescendentMachines)
                {
                    if (machine.Playlist.ContainsContent(content))
                    {
                        //The content references the playlist
                        refList.Add(machine);
                    }
                }
                foreach (var channel in DescendentChannels)
                {
                    if (channel.Playlist.ContainsContent(content))
                    {
                        //The content references the playlist
                        refList.Add(channel);
                    }
                }
            }
            return refList;
        }


        public virtual ISet<Guid> ContentIdsForAllScheduledContent()
        {
            // One HashSet is passed to every playlist, so an id scheduled in several playlists,
            // machines or channels appears once in the result.
            var helper = new HashSet<Guid>();
            foreach (var playlist in DescendentPlaylists)
            {
                playlist.ContentIdsForAllScheduledContents(helper);
            }
            foreach (var machine in DescendentMachines)
            {
                machine.Playlist.ContentIdsForAllScheduledContents(helper);
            }
            foreach (var channel in DescendentChannels)
            {
                channel.Playlist.ContentIdsForAllScheduledContents(helper);
            }

            return helper;
        }

        /// <summary>
        /// Find the first item with the given id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual ScheduledContent FindScheduledItem(Guid id)
        {
            ScheduledContent schItem = null;
            // The delegate checks a single level. A nested Location searches its whole subtree
            // recursively, a Playlist searches itself, and a Channel searches its own playlist;
            // machines also match the Channel branch because they derive from it. It asks to stop
            // as soon as something is found.
            LevelIterator <ILevel> iterator = delegate(ILevel level, out bool keepGoing)
                                              {
                                                  if (level is Location)
                                                      schItem =
                                                          ((Location) level).FindScheduledItem(
                                                              id);
                                                  else if
                                                      (level is Playlist)
                                                      schItem =
                                                          ((Playlist) level)
                                                              .FindScheduledContent(id);
                                                  else
                                                      if (level is Channel)
                                                      schItem =
                                                          ((Channel) level)
                                                              .Playlist
                                                              .FindScheduledContent(id);
                                                  keepGoing = schItem == null;
                                              };
            // Each direct child gets its own IterateLevels walk from the base class, and the loop
            // stops at the first child that yields a match. The order of Nodes (locations,
            // machines, playlists, channels) therefore decides which of several matches is
            // returned.
            foreach (var node in Nodes)
            {
                var loc = node as BaseLevel;
                if (loc != null)
                    loc.IterateLevels(iterator);
                if (schItem != null)
                    break;
            }
            return schItem;
        }
        
        /// <summary>
        /// get the parent item of this location
        /// </summary>
        [XmlIgnore]
        public override ILevel Parent
        {
            // Prefers the parent location. Only a location with no ParentLocation reports its
            // Company as parent, and it reports null if neither is set.
            get { return ParentLocation ?? (ILevel) Company; }
            set
            {
                // A non-Location value is cast to Company, which throws for any other level type.
                // A null value takes the Company branch and clears Company, leaving ParentLocation
                // unchanged.
                if (value is Location)
                    ParentLocation = (Location)value;
                else // Assume Company
                    Company = (Company) value;
            }
        }
        
        /// <summary>
        /// enumerate the child nodes of this graph.
        /// </summary>
        [XmlIgnore]
        public override IList<ILevel> Nodes
        {
            get
            {
                // Builds a fresh list on every read, in the fixed order locations, machines,
                // playlists, channels, and wraps it read-only. Callers cannot add through it, and
                // later child changes do not appear in an earlier result.
                var list = new List<ILevel>();
                foreach (var child in Locations)
                {
                    list.Add(child);
                }
                foreach (var child in Machines)
                {
                    list.Add(child);
                }
                foreach (var child in _playlists)
                {
                    list.Add(child);
                }
                foreach (var child in Channels)
                {
                    list.Add(child);
                }
                return list.AsReadOnly();
            }
        }

        /// <summary>
        /// Find the ancestor company of this location (or null if doesn't have a company ancestor)
        /// </summary>
        /// <returns></returns>
        public virtual Company FindCompany()
        {
            // Climbs ParentLocation until it reaches a Company or the top of the chain. It returns
            // null if the top is not a Company, and a Company instance returns itself.
            Location loc = this;
            for (; !(loc is Company) && loc.ParentLocation != null; loc = loc.ParentLocation)
                ;
            return loc as Company;
        }
         /// <summary>
        /// Finds the variable value by checking up the location hierarchy, then final falling back
        /// to database settings.
        /// </summary>
        /// <returns></returns>
        public virtual bool TryGetVariableValue(string name, IDataLookupHelper dataHelper, out string value)
        {
            // The nearest definition wins: this location's dictionary first, then each ancestor in
            // turn, including a Company parent, since it is tested as a Location. Database
            // settings are consulted only where the chain stops, and a null dataHelper there means
            // not found. If both this location and its parent define X, this location's value is
            // returned.
            bool found = false;
            lock (_lock)
            {
                found = _variables.TryGetValue(name, out value);
                if (!found)
                {
                    if (Parent is Location)
                    {
                        found = ((Location)Parent).TryGetVariableValue(name, dataHelper, out value);
                    }
                    else if (dataHelper != null)
                        found = dataHelper.Settings.Variables.TryGetValue(name, out value);
                }
            }
            return found;
        }

        public virtual void CollectAllVariables(IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings)
        {
            lock (_lock)
            {
                // Ancestors are collected before this location's own entries, and later writes to
                // dict overwrite earlier ones, so the nearest level wins. Settings enter first,
                // and only when the walk reaches a level with no parent.
                if (Parent is Location)
                {
                    // Call Location parent AND let it add all its variables as well
                    ((Location)Parent).CollectAllVariables(dict, settings);
                }
                else if (Parent == null && settings != null)
                {
                    foreach (var pair in settings.Variables)
                    {
                        dict[pair.Key] = new Tuple<ILevel, string>(settings, pair.Value);
                    }
                    
                }

                foreach (var pair in _variables)
                {
                    // Each value is paired with the level that supplied it. With settings X=1,
                    // parent X=2 and this X=3, dict ends with X = (this, 3).
                    dict[pair.Key] = new Tuple<ILevel, string>(this, pair.Value);
                }
            }
        }

        /// <summary>
        /// Order is the reverse of CollectAllVariables: own resources first, then each ancestor's,
        /// then settings at the top, with no de-duplication. The earlier a resource sits in the
        /// list, the nearer its source level.
        /// </summary>
        public virtual void CollectAllResourceDataSources(IList<ResourceDataSource> resources, DatabaseSettings settings )
        {
            lock (_lock)
            {
                foreach(var r in Resources)
                {
                    resources.Add(r);
                }
                if (Parent is Location)
                {
                    // Call Location parent
                    ((Location) Parent).CollectAllResourceDataSources(resources, settings);
                }
                else if (Parent == null && settings != null)
                {
                    foreach(var r in settings.Resources)
                    {
                        resources.Add(r);
                    }

                }
            }
        }
        public virtual void CollectAllResourceDataSources(IList<Tuple<ILevel, IList<ResourceDataSource>>> resources, DatabaseSettings settings)
        {
            lock (_lock)
            {
                // Grouped form: one tuple per location that has resources, nearest first, each
                // holding a copy of that level's list.
                if (Resources.Count() > 0)
                {
                    var local = new List<ResourceDataSource>(Resources);
                    resources.Add(new Tuple<ILevel, IList<ResourceDataSource>>(this, local));
                }
                if (Parent is Location)
                {
                    // Call Location parent
                    ((Location)Parent).CollectAllResourceDataSources(resources, settings);
                }
                else if (Parent == null && settings != null)
                {
                    // The settings tuple is added even when settings.Resources is empty, unlike
                    // the per-location tuples.
                    var local = new List<ResourceDataSource>(settings.Resources);
                    resources.Add(new Tuple<ILevel, IList<ResourceDataSource>>(settings, local));
                }
            }
        }

        public virtual void CollectAllFonts(IList<CustomFont> fonts)
        {
            lock (_lock)
            {
                // Own fonts first, then each ancestor's. Unlike the resource methods, this has no
                // database-settings step.
                if (Fonts.Any())
                {
                    foreach(var font in Fonts)
                    {
                        fonts.Add(font);
                    }
                }
                if (Parent is Location)
                {
                    // Call Location parent
                    ((Location)Parent).CollectAllFonts(fonts);
                }
            }
        }
        public virtual void CollectAllFonts(IList<Tuple<ILevel, IList<CustomFont>>> fonts )
        {
            lock (_lock)
            {
                // Grouped form, one tuple per location with at least one font, nearest first,
                // holding a copied list.
                if (Fonts.Count() > 0)
                {
                    var local = new List<CustomFont>(Fonts);
                    fonts.Add(new Tuple<ILevel, IList<CustomFont>>(this, local));
                }
                if (Parent is Location)
                {
                    // Call Location parent
                    ((Location)Parent).CollectAllFonts(fonts);
                }
            }
        }
        public virtual Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveConnectionProperties()
        {
            // Returns the nearest level up the ParentLocation chain whose deployment properties
            // pass IsValid, together with those properties.
            return EffectiveConnectionProperties(x => x.SftpConnectionProperties);
        }

        public virtual Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveZalvatroServicesConnectionProperties()
        {
            // Same lookup for the services connection properties.
            return EffectiveConnectionProperties(x => x.ZalvatroServicesConnectionProperties);
        }

        private Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveConnectionProperties(Func<Location, SftpConnectionProperties> connPropsProperty)
        {
            SftpConnectionProperties props = null;
            var l = this;
            // Walks up until a level yields a value that passes IsValid. If this location has none
            // and its parent holds valid P, the first pass moves l to the parent and the second
            // returns (parent, P). If no level has one, l runs off the top, is reset to this, and
            // the result is (this, null).
            while (l != null && props == null)
            {
                props = connPropsProperty(l);
                if (!SftpConnectionProperties.IsValid(props))
                {
                    l = l.ParentLocation;
                }
            }
            if (l == null)
                l = this;

            return Tuple.Create((ExternallyReferencedLevel)l, props);
        }
        #region ILevel implementation
        public override void AddChildLevel(ILevel child, Guid nextSiblingId)
        {
            if (child is Location)
            {
                // Inserts at the position IndexOfId finds for the sibling id in the matching list.
                // Child types other than these four fall through every branch and are ignored.
                var i = IndexOfId(nextSiblingId, _locations);
                AddLocation(i, (Location)child);
            }
            else if (child is Machine)
            {
                var i = IndexOfId(nextSiblingId, _machines);
                AddPlayer(i, (Machine)child);

            }
            else if (child is Channel)
            {
                var i = IndexOfId(nextSiblingId, _channels);
                AddChannel(i, (Channel)child);
            }
            else if (child is Playlist)
            {
                var i = IndexOfId(nextSiblingId, _playlists);
                AddPlaylist(i, (Playlist)child);
            }
        }

        public override void AddChildLevel(ILevel child, int index)
        {
            // Dispatches on the child's runtime type to the matching Add method, so
            // back-references are set as those methods do. Other types are ignored.
            if (child is Location)
            {
                AddLocation(index, (Location)child);
            }
            else if (child is Machine)
            {
                AddPlayer(index, (Machine)child);

            }
            else if (child is Channel)
            {
                AddChannel(index, (Channel)child);
            }
            else if (child is Playlist)
            {
                AddPlaylist(index, (Playlist)child);
            }
        }

        public override void DeleteChildLevel(ILevel child)
        {
            // The base class handles the child first. Removal from the matching list then goes
            // through the full Delete methods, not the RetainWebSigns variants.
            base.DeleteChildLevel(child);
            if (child is Location)
            {
                DeleteLocation((Location)child);
            }
            else if (child is Machine)
            {
                DeletePlayer((Machine)child);

            }
            else if (child is Channel)
            {
                DeleteChannel((Channel)child);
            }
            else if (child is Playlist)
            {
                DeletePlaylist((Playlist)child);
            }
        }

        public override void ReplaceChildLevel(ILevel child)
        {
            // Hands the child to the Replace helper for its list. Unlike the add path, this method
            // sets no back-reference itself.
            if (child is Location)
            {
                var childLocation = (Location)child;
                Replace(childLocation, _locations, "Locations");
            }
            else if (child is Machine)
            {
                var childMachine = (Machine)child;
                Replace(childMachine, _machines, "Player machines");

            }
            else if (child is Channel)
            {
                var childChannel = (Channel)child;
                Replace(childChannel, _channels, "Channels");
            }
            else if (child is Playlist)
            {
                var childPlaylist = (Playlist)child;
                Replace(childPlaylist, _playlists, "Playlist");
            }
        }
        #endregion ILevel implementation

        public virtual void AssignAddressInfo(Location source)
        {
            // Copies through the property setters, so each field goes through ProcessChange.
            // source must not be null.
            Street1 = source.Street1;
            Street2 = source.Street2;
            Street3 = source.Street3;
            City = source.City;
            State = source.State;
            ZIP = source.ZIP;
            Phone = source.Phone;
            FAX = source.FAX;
        }

        /// <summary>
        /// Look up references for locations stored in the parent table. Normally top level
        /// items are self-updating, but locations are embedded in a parent.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="clearDirty"></param>
        public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true)
        {
            // After the base update, each child embedded in this location gets
            // UpdateTopLevelReferences with the same lookup helper and clearDirty flag.
            base.UpdateReferences(data, clearDirty);

            // Update references in all child locations
            foreach (var loc in Locations)
            {
                WorkingDataSet.UpdateTopLevelReferences(loc, data, clearDirty);
            }

            foreach (var channel in Channels)
            {
                WorkingDataSet.UpdateTopLevelReferences(channel, data, clearDirty);
            }
            foreach (var machine in Machines)
            {
                WorkingDataSet.UpdateTopLevelReferences(machine, data, clearDirty);
            }
            foreach (var machine in Playlists)
            {
                WorkingDataSet.UpdateTopLevelReferences(machine, data, clearDirty);
            }
        }


        /// <summary>
        /// Assign "source" to this.
        /// </summary>
        /// <param name="source"></param>
        public override void Assign(object source)
        {
            // Assigning a location to itself changes nothing.
            if (this == source)
                return;

            base.Assign(source);
            // The cast throws if source is not a Location, after base.Assign has already run.
            var f = (Location) source;

            // The CompanyId setter pushes the id to the children present now, before the child
            // lists are replaced below. Children arriving through those setters are not reached by
            // this call.
            CompanyId = f.CompanyId;
            AssignAddressInfo(f);

            // When Cloning is set, connection properties and each collection are first copied
            // through the Clone helpers; otherwise the source's own objects are passed to the
            // setters. Either way, connection properties still pass the IsValid filter.
            SftpConnectionProperties = Cloning ? this.Clone(f.SftpConnectionProperties) : f.SftpConnectionProperties;
            ZalvatroServicesConnectionProperties = Cloning ? this.Clone(f.ZalvatroServicesConnectionProperties) : f.ZalvatroServicesConnectionProperties;

            Channels = Cloning ? this.CloneEnumerable(f.Channels) : f.Channels;
            Locations = Cloning ? this.CloneEnumerable(f.Locations) : f.Locations;
            Machines = Cloning ? this.CloneEnumerable(f.Machines) : f.Machines;
            Playlists = Cloning ? this.CloneEnumerable(f.Playlists) : f.Playlists;
            Variables = Cloning ? this.CloneDictionary(f.Variables) : f.Variables;
            Resources = Cloning ? this.CloneEnumerable(f.Resources) : f.Resources;
            Fonts = Cloning ? this.CloneEnumerable(f.Fonts) : f.Fonts;
        }


        /// <summary>
        /// Compile a list of all items that should be persisted when this location
        /// is saved in the database.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Lists base items, non-null connection properties and every direct child
                // collection. Deeper descendants are not added here.
                var list = new List<ILevel>(base.DependentPersistentItems);
                if (SftpConnectionProperties != null)
                    list.Add(SftpConnectionProperties);
                if (ZalvatroServicesConnectionProperties != null)
                    list.Add(ZalvatroServicesConnectionProperties);
                list.AddRange(Channels);
                list.AddRange(Playlists);
                list.AddRange(Locations);
                list.AddRange(Machines);
                list.AddRange(Resources);
                list.AddRange(Fonts);
                return list;
            }
        }
        #region ICompanyItem implementation

        [XmlIgnore]
        public virtual Guid? CompanyId
        {
            get { return _companyId; }
            set
            {
                // Stores the id, then pushes it to each direct child that is an ICompanyItem. A
                // child Location repeats this for its own children.
                _companyId = value;
                foreach (var item in Nodes)
                {
                    var nestedItem = item as ICompanyItem;
                    if (nestedItem != null)
                        nestedItem.CompanyId = value;
                }
            }
        }

        [XmlIgnore]
        public virtual bool IsCompanyItem
        {
            // Always true; the setter discards whatever value it is given.
            get { return true; }
            set { }
        }

        #endregion
    }
}
