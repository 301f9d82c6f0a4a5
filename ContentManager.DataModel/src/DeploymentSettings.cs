using System;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Provides settings that affect various aspects of deployment-related functionality
    /// security, scheduling, connectivity to servers, etc
    /// </summary>
    [Serializable]
    public class DeploymentSettings
    {
        /// <summary>
        /// A single lock guards every field and the dirty flag, so a value change and its MarkDirty
        /// happen together.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Set by any property setter whose value actually changes; cleared only by MarkClean or by
        /// inheriting a clean source.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Specifies whether this deployment settings objects has changed since the last time it was loaded and will need to be pushed again to the player
        /// </summary>
        [XmlIgnore]
        public bool IsDirty
        {
            get
            {
                lock (_lock)
                {
                    // Setters call MarkDirty while already holding _lock; C# Monitor locks are
                    // re-entrant, so this does not deadlock.
                    return _isDirty;
                }
            }
        }

        /// <summary>
        /// Mark state as dirty
        /// </summary>
        public void MarkDirty()
        {
            lock (_lock)
            {
                _isDirty = true;
            }
        }

        public void MarkClean()
        {
            lock (_lock)
            {
                _isDirty = false;
            }
        }

        private Recurrence[] _pollingSchedule;
        /// <summary>
        /// Specifies the schedule according to which unit should poll for updates
        /// </summary>
        public Recurrence[] PollingSchedule
        {
            get
            {
                lock(_lock)
                {
                    return _pollingSchedule;
                }
            }
            set
            {
                // A null or empty array both mean "no schedule" and are stored as null, so readers
                // never see an empty array.
                if (value != null && value.Length > 0)
                {
                    lock (_lock)
                    {
                        // Element-wise comparison, so assigning an equal copy of the schedule does
                        // not mark the settings dirty.
                        if (_pollingSchedule == null || !_pollingSchedule.SequenceEqual(value))
                        {
                            // The caller's array is kept by reference, not copied; changing its
                            // elements later bypasses the dirty tracking.
                            _pollingSchedule = value;
                            MarkDirty();
                        }
                    }
                }
                else
                {
                    lock (_lock)
                    {
                        if (_pollingSchedule != null)
                        {
                            _pollingSchedule = null;
                            MarkDirty();
                        }
                    }
                }
            }
        }
        
        private bool _isRemote;
        /// <summary>
        /// Specifies whether unit is allowed to ping server on its own initiative or the server should wait for unit to start connection
        /// </summary>
        public bool IsRemote
        {
            get
            {
                lock (_lock)
                {
                    return _isRemote;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_isRemote != value)
                    {
                        _isRemote = value;
                        MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Default poll every 60 minutes when no value is loaded.
        /// </summary>
        private TimeSpan _pollingInterval = TimeSpan.FromMinutes(60);
        /// <summary>
        /// Specifies how often unit should poll for "Where is content" when IsRemote is set to true
        /// </summary>
        [XmlIgnore]
        public TimeSpan PollingInterval
        {
            get
            {
                lock (_lock)
                {
                    return _pollingInterval;
                }
            }
            set
            {
                lock (_lock)
                {
                    // Only a real change marks dirty, so reassigning the current value keeps a
                    // clean object clean.
                    if (_pollingInterval != value)
                    {
                        _pollingInterval = value;
                        MarkDirty();
                    }
                }
            }
        }
        /// <summary>
        /// Specifies how often unit should poll for "Where is content" when IsRemote is set to true (persisted in ticks)
        /// </summary>
        public long PollingIntervalTicks
        {
            // TimeSpan is ignored by XmlSerializer; the interval is persisted through this tick
            // count instead (1 minute = 600,000,000 ticks).
            get { return PollingInterval.Ticks; }
            set { PollingInterval = TimeSpan.FromTicks(value); }
        }

        /// <summary>
        /// Zero is the default; by the summary, a zero interval defers command polling to
        /// PollingSchedule when IsRemote is true.
        /// </summary>
        private TimeSpan _commandPollingInterval = TimeSpan.FromMinutes(0);
        /// <summary>
        /// Specifies how often unit should poll for "What command". '0' value means that update interval will be driven by PollingSchedule if IsRemote is true
        /// </summary>
        [XmlIgnore]
        public TimeSpan CommandPollingInterval
        {
            get
            {
                lock (_lock)
                {
                    return _commandPollingInterval;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_commandPollingInterval != value)
                    {
                        _commandPollingInterval = value;
                        MarkDirty();
                    }
                }
            }
        }
        /// <summary>
        /// Specifies how often unit should poll for "What command". '0' value means that update interval will be driven by PollingSchedule if IsRemote is true (persisted in ticks)
        /// </summary>
        public long CommandPollingIntervalTicks
        {
            get { return CommandPollingInterval.Ticks; }
            set { CommandPollingInterval = TimeSpan.FromTicks(value); }
        }

        /// <summary>
        /// Default status interval is 15 minutes, that is 9,000,000,000 ticks when persisted.
        /// </summary>
        private TimeSpan _statusPollingInterval = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Specifies how often statuses of the instances must be sent to the issuer.
        /// </summary>
        [XmlIgnore]
        public TimeSpan StatusPollingInterval
        {
            get
            {
                lock (_lock)
                {
                    return _statusPollingInterval;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_statusPollingInterval != value)
                    {
                        _statusPollingInterval = value;
                        MarkDirty();
                    }
                }
            }
        }
        /// <summary>
        /// Specifies how often statuses of the instances must be sent to the issuer. (persisted in ticks).
        /// </summary>
        public long StatusPollingIntervalTicks
        {
            get { return StatusPollingInterval.Ticks; }
            set { StatusPollingInterval = TimeSpan.FromTicks(value); }
        }

        private bool _wantUsePollingScheduleForCommands;
        /// <summary>
        /// Specifies whether commands check adhere to CommandPollingInterval value or to PollingSchedule value (when IsRemote is true)
        /// </summary>
        public bool WantUsePollingScheduleForCommands
        {
            get
            {
                lock (_lock)
                {
                    return _wantUsePollingScheduleForCommands;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_wantUsePollingScheduleForCommands != value)
                    {
                        _wantUsePollingScheduleForCommands = value;
                        MarkDirty();
                    }
                }
            }
        }


        private bool _isCommandPollingEnabled;
        /// <summary>
        /// Specifies whether unit can get commands (like Shutdown, Swap code, etc) or not. True if yes.
        /// </summary>
        public bool IsCommandPollingEnabled
        {
            get
            {
                lock (_lock)
                {
                    return _isCommandPollingEnabled;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_isCommandPollingEnabled != value)
                    {
                        _isCommandPollingEnabled = value;
                        MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Status, screenshot and log uploads default to enabled, unlike command polling, which
        /// defaults to off.
        /// </summary>
        private bool _isStatusUploadEnabled = true;
        /// <summary>
        /// Specifies whether unit will send status.
        /// </summary>
        public bool IsStatusUploadEnabled
        {
            get
            {
                lock (_lock)
                {
                    return _isStatusUploadEnabled;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_isStatusUploadEnabled != value)
                    {
                        _isStatusUploadEnabled = value;
                        MarkDirty();
                    }
                }
            }
        }

        private bool _isScreenshotUploadEnabled = true;
        /// <summary>
        /// Specifies whether unit will send screenshot.
        /// </summary>
        public bool IsScreenshotUploadEnabled
        {
            get
            {
                lock (_lock)
                {
                    return _isScreenshotUploadEnabled;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_isScreenshotUploadEnabled != value)
                    {
                        _isScreenshotUploadEnabled = value;
                        MarkDirty();
                    }
                }
            }
        }

        private bool _isLogUploadEnabled = true;
        /// <summary>
        /// Specifies whether unit will send logs.
        /// </summary>
        public bool IsLogUploadEnabled
        {
            get
            {
                lock (_lock)
                {
                    return _isLogUploadEnabled;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_isLogUploadEnabled != value)
                    {
                        _isLogUploadEnabled = value;
                        MarkDirty();
                    }
                }
            }
        }

        private string _idRaw;

        /// <summary>
        /// Mapped unit identifier.
        /// This is a designator for an unambiguous device mapped to this unit
        /// </summary>
        public string IdRaw
        {
            get
            {
                lock (_lock)
                {
                    return _idRaw;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_idRaw != value)
                    {
                        _idRaw = value;
                        MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets the expanded mapped unit identifier
        /// </summary>
        public string IdExpanded
        {
            get
            {
                // IdRaw is read once under its lock so the null check and expansion see the same
                // value.
                var idRawLocal = IdRaw;
                if (idRawLocal != null && idRawLocal.Contains("%"))
                {
                    // Expansion runs only when the raw id has a percent sign, so a plain id is
                    // returned unchanged.
                    return Environment.ExpandEnvironmentVariables(idRawLocal);
                }

                return idRawLocal;
            }

            // The setter exists only so the serializer round-trips the property; the expanded
            // value is always derived from IdRaw.
            set
            {
                // ignore, no-op
            }
        }

        private SftpConnectionProperties _connectionProperties;
        /// <summary>
        /// Gets/sets properties about establishing a connection with the remote server
        /// </summary>
        public SftpConnectionProperties ConnectionProperties
        {
            get
            {
                lock(_lock)
                {
                    return _connectionProperties;
                }
            }
            set
            {
                // The compare and assignment here run outside _lock, unlike every other setter in
                // this class.
                if (!SftpConnectionPropertiesComparer.Default.Equals(_connectionProperties, value))
                {
                    _connectionProperties = value;
                    MarkDirty();
                }
            }
        }

        private bool _isHighPriority;
        /// <summary>
        /// Gets/Sets whether this unit is to be treated as a top-priority entity, typically
        /// resulting in much-shorter polling interval (needed for CMS type of applications
        /// where the system looks for vIM devices at least 1/min.)
        /// </summary>
        public bool IsHighPriority
        {
            get
            {
                lock (_lock)
                {
                    return _isHighPriority;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_isHighPriority != value)
                    {
                        _isHighPriority = value;
                        MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets whether or not we want to age off old content from the unit.
        /// </summary>
        private bool _wantPurgeContent;
        public bool WantPurgeContent
        {
            get
            {
                lock (_lock)
                {
                    return _wantPurgeContent;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_wantPurgeContent != value)
                    {
                        _wantPurgeContent = value;
                        MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets the age threshold for content aging off.
        /// </summary>
        private TimeSpan _contentAgeThreshold = TimeSpan.FromDays(60);
        /// <summary>
        /// Persisted through ContentAgeThresholdTicks; default 60 days is 51,840,000,000,000 ticks.
        /// </summary>
        [XmlIgnore]
        public TimeSpan ContentAgeThreshold
        {
            get
            {
                lock (_lock)
                {
                    return _contentAgeThreshold;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_contentAgeThreshold != value)
                    {
                        _contentAgeThreshold = value;
                        MarkDirty();
                    }
                }
            }
        }
        /// <summary>
        /// Gets/sets the age threshold for content aging off in ticks.
        /// </summary>
        public long ContentAgeThresholdTicks
        {
            get
            {
                lock (_lock)
                {
                    // Takes _lock and then the property takes it again; re-entrancy makes the
                    // nested lock harmless.
                    return ContentAgeThreshold.Ticks;
                }
            }
            set
            {
                lock (_lock)
                {
                    ContentAgeThreshold = TimeSpan.FromTicks(value);
                }
            }
        }

        /// <summary>
        /// How content should be disposed of when it reaches ContentAgeThreshold time since being last played, as
        /// indicated by the log file
        /// </summary>
        private PurgeAction _purgeContentAction;
        public PurgeAction PurgeContentAction
        {
            get
            {
                lock (_lock)
                {
                    return _purgeContentAction;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_purgeContentAction != value)
                    {
                        _purgeContentAction = value;
                        MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Folder to use with PurgeAction.MoveContent, ignored with other actions.
        /// </summary>
        private string _purgeContentFolder;
        public string PurgeContentFolder
        {
            get
            {
                lock (_lock)
                {
                    return _purgeContentFolder;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_purgeContentFolder != value)
                    {
                        _purgeContentFolder = value;
                        MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Copies all values from source into this
        /// </summary>
        /// <param name="source"></param>
        public virtual void Assign(DeploymentSettings source)
        {
            // Copying from itself would change nothing, so it returns early.
            if (this == source)
            {
                return;
            }

            this.ContentAgeThreshold = source.ContentAgeThreshold;
            this.IsHighPriority = source.IsHighPriority;
            this.IsRemote = source.IsRemote;
            // Connection properties are cloned so the two settings objects never share one mutable
            // instance.
            this.ConnectionProperties = source.ConnectionProperties == null ? null : (SftpConnectionProperties) source.ConnectionProperties.Clone();
            this.IdRaw = source.IdRaw;
            this.PollingInterval = source.PollingInterval;
            // The schedule array is shared by reference with the source, unlike the connection
            // properties.
            this.PollingSchedule = source.PollingSchedule;
            this.PurgeContentAction = source.PurgeContentAction;
            this.PurgeContentFolder = source.PurgeContentFolder;
            this.WantPurgeContent = source.WantPurgeContent;
            this.CommandPollingInterval = source.CommandPollingInterval;
            this.WantUsePollingScheduleForCommands = source.WantUsePollingScheduleForCommands;
            this.IsCommandPollingEnabled = source.IsCommandPollingEnabled;
            this.StatusPollingInterval = source.StatusPollingInterval;

            this.IsScreenshotUploadEnabled = source.IsScreenshotUploadEnabled;
            this.IsLogUploadEnabled = source.IsLogUploadEnabled;
            this.IsStatusUploadEnabled = source.IsStatusUploadEnabled;

            //Dirty flag: Current settings should inherit the source's dirty status (this makes the most sense
            //when the destination needs to update itself to a set of unknown changes made in the source)
            //This also has the nice feature of leaving the dirty flag alone when the source sets the same value
            //(there is no need to set dirty in such cases)
        }

        /// <summary>
        /// Plain Assign only marks this object dirty for changed values; this one then forces the
        /// dirty state to match the source.
        /// </summary>
        public void AssignAndInheritDirty(DeploymentSettings source)
        {
            this.Assign(source);

            // Checked after Assign, because the setters inside it may already have marked this
            // object dirty.
            if (source.IsDirty)
            {
                MarkDirty();
            }
            else
            {
                MarkClean();
            }
        }
    }
}
