/*
 * Holds the last reported state of one profile's player: running flag, update time, last error,
 * last content played, active channel, screen bounds and per-deployment persisted variables. Every
 * field is read and written under one private lock. Each setter compares the new value with the
 * old and calls MarkDirty only on a real change, so the dirty flag tells a caller whether anything
 * changed since MarkClean. Times are converted to UTC before comparing. Assign copies another
 * status through these setters, and AssignAndInheritDirty then overrides the resulting flag.
 */
using System;
using System.Xml.Serialization;
using ContentManager.Util;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Player status for each profile's player - how it is doing
    /// </summary>
    [Serializable]
    public class ProfileStatus
    {
        public ProfileStatus()
        {
        }

        #region IsStatusChanged, MarkStatusChanged

        /// <summary>
        /// Set by every setter that changes a value; cleared only by MarkClean or
        /// AssignAndInheritDirty.
        /// </summary>
        private bool _isDirty = false;

        [XmlIgnore]
        public bool IsDirty
        {
            get
            {
                lock (_lock)
                    return _isDirty;
            }
        }

        public void MarkDirty()
        {
            // Setters call this while already holding _lock; the monitor behind lock is reentrant
            // for the same thread, so this does not block.
            lock (_lock)
                _isDirty = true;
        }

        public void MarkClean()
        {
            lock (_lock)
                _isDirty = false;
        }


        #endregion

        #region PlayerRunning

        bool _isRunning = false;
        public bool IsRunning
        {
            get
            {
                lock (_lock)
                    return _isRunning;
            }
            set
            {
                lock (_lock)
                    if (_isRunning != value)
                    {
                        _isRunning = value;
                        MarkDirty();
                    }
            }
        }
        #endregion

        #region WhenUpdated

        /// <summary>
        /// Starts at construction time, so a new status counts as updated now.
        /// </summary>
        private DateTime _whenUpdated = DateTime.UtcNow; // UTC

        public DateTime WhenUpdated
        {
            get
            {
                lock (_lock)
                    return _whenUpdated;
            }
            set
            {
                // Converted before comparing, so the same instant given as local time and as UTC
                // is not seen as a change. A DateTimeKind.Unspecified value is treated as local by
                // ToUniversalTime.
                value = value.ToUniversalTime();
                lock (_lock)
                    if (_whenUpdated != value)
                    {
                        _whenUpdated = value;
                        MarkDirty();
                    }
            }
        }

        #endregion

        #region LastErrorMessage, LastErrorTime

        string _lastErrorMessage;

        /// <summary>
        /// Stays at DateTime.MinValue until an error time is set.
        /// </summary>
        DateTime _lastErrorTime = DateTime.MinValue; // UTC

        public string LastErrorMessage
        {
            get
            {
                lock (_lock)
                    return _lastErrorMessage;
            }
            set
            {
                lock (_lock)
                    if (_lastErrorMessage != value)
                    {
                        _lastErrorMessage = value;
                        MarkDirty();
                    }
            }
        }

        public DateTime LastErrorTime
        {
            get
            {
                lock (_lock)
                    return _lastErrorTime;
            }
            set
            {
                value = value.ToUniversalTime();
                lock (_lock)
                    if (_lastErrorTime != value)
                    {
                        _lastErrorTime = value;
                        MarkDirty();
                    }
            }
        }

        #endregion

        #region LastContentPlayed

        private PlayedContent _lastContentPlayed;
        public PlayedContent LastContentPlayed
        {
            get
            {
                lock (_lock)
                    return _lastContentPlayed;
            }
            set
            {
                lock (_lock)
                    if (!PlayedContent.Equals(_lastContentPlayed, value))
                    {
                        _lastContentPlayed = value;
                        MarkDirty();
                    }
            }
        }

        #endregion

        #region ActiveChannel, WhenActiveChannelChanged

        private string _activeChannelId;
        public string ActiveChannelId
        {
            get
            {
                lock (_lock)
                    return _activeChannelId;
            }
            set
            {
                lock (_lock)
                    if (_activeChannelId != value)
                    {
                        _activeChannelId = value;
                        MarkDirty();
                    }
            }
        }

        private DateTime _whenActiveChannelChanged = DateTime.MinValue;
        public DateTime WhenActiveChannelChanged
        {
            get
            {
                lock (_lock)
                    return _whenActiveChannelChanged;
            }
            set
            {
                lock (_lock)
                {
                    value = value.ToUniversalTime();
                    if (_whenActiveChannelChanged != value)
                    {
                        _whenActiveChannelChanged = value;
                        MarkDirty();
                    }
                }
            }
        }

        #endregion

        #region ScreenSize

        private Rectangle _screenBounds;
        public Rectangle ScreenBounds
        {
            get
            {
                lock (_lock)
                    return _screenBounds;
            }
            set
            {
                // Rectangle equality covers position and size, so a move with the same size still
                // marks dirty.
                lock (_lock)
                    if (_screenBounds != value)
                    {
                        _screenBounds = value;
                        MarkDirty();
                    }
            }
        }

        #endregion

        #region PersistedVariables

        /// <summary>
        /// Readonly, so this instance is never replaced, only refilled. Outer keys ignore case, and
        /// so does every inner dictionary created in this class, so "Dep1" and "dep1" name the same
        /// entry.
        /// </summary>
        private readonly SerializableDictionary<string, SerializableDictionary<string, object>> _persistedVariables = new SerializableDictionary<string, SerializableDictionary<string, object>>(System.StringComparer.InvariantCultureIgnoreCase);

        public SerializableDictionary<string, SerializableDictionary<string, object>> PersistedVariables
        {
            get
            {
                // Returns the live dictionary; the lock covers only fetching the reference.
                lock (_lock)
                    return _persistedVariables;
            }
            set
            {
                lock (_lock)
                {
                    // Assigning the same instance does nothing. Otherwise the contents are
                    // replaced with new case-insensitive inner dictionaries and the status is
                    // marked dirty, even if the contents were equal.
                    if (!ReferenceEquals(_persistedVariables, value))
                    {
                        _persistedVariables.Clear();
                        foreach (var tuple in value)
                        {
                            _persistedVariables.Add(tuple.Key, new SerializableDictionary<string, object>(tuple.Value, System.StringComparer.InvariantCultureIgnoreCase));
                        }
                        MarkDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Reference comparison: an equal but separate boxed value, e.g. a new boxed 5 replacing 5,
        /// still counts as a change and marks the status dirty. This method takes _lock.
        /// </summary>
        public bool SetPersistedVariable(string deploymentId, string key, object value)
        {
            bool changed = false;
            // Locks only the if/else that follows; MarkDirty below takes the lock itself.
            lock (_lock)
            if (!_persistedVariables.ContainsKey(deploymentId))
            {
                // A deployment not seen before gets its own case-insensitive inner dictionary.
                var dict = new SerializableDictionary<string, object>(System.StringComparer.InvariantCultureIgnoreCase);
                dict[key] = value;
                _persistedVariables[deploymentId] = dict;
                changed = true;
            }
            else if (!_persistedVariables[deploymentId].ContainsKey(key)
                || (_persistedVariables[deploymentId].ContainsKey(key) && !ReferenceEquals(_persistedVariables[deploymentId][key], value))
                )
            {
                // An existing deployment is updated when the key is missing or holds a different
                // object.
                _persistedVariables[deploymentId][key] = value;
                changed = true;
            }
            if (changed)
                MarkDirty();
            return changed;
        }

        public bool ClearPersistedVariable(string deploymentId, string key)
        {
            bool changed = false;
            lock (_lock)
            if (_persistedVariables.ContainsKey(deploymentId) &&  _persistedVariables[deploymentId].ContainsKey(key))
            {
                // Removing the last key leaves an empty inner dictionary for that deployment.
                _persistedVariables[deploymentId].Remove(key);
                changed = true;
            }
            if (changed)
                MarkDirty();
            return changed;
        }

        #endregion

        #region Assign

        public virtual void Assign(ProfileStatus source)
        {
            if (this == source)
                return;
            // Each setter marks this status dirty only for values that differ.
            this.ActiveChannelId = source.ActiveChannelId;
            this.IsRunning = source.IsRunning;
            this.LastContentPlayed = source.LastContentPlayed;
            this.LastErrorMessage = source.LastErrorMessage;
            this.LastErrorTime = source.LastErrorTime;
            this.ScreenBounds = source.ScreenBounds;
            this.WhenActiveChannelChanged = source.WhenActiveChannelChanged;
            this.WhenUpdated = source.WhenUpdated;
            // The rebuilt dictionary is always a different instance, so the setter replaces the
            // contents and marks dirty.
            this.PersistedVariables = ClonePersistedVariables(source.PersistedVariables);
        }

        private SerializableDictionary<string, SerializableDictionary<string, object>> ClonePersistedVariables(SerializableDictionary<string, SerializableDictionary<string, object>> sourceVars)
        {
            var result = new SerializableDictionary<string, SerializableDictionary<string, object>>(System.StringComparer.InvariantCultureIgnoreCase);
            foreach (var tuple in sourceVars)
            {
                result[tuple.Key] = new SerializableDictionary<string, object>(tuple.Value, System.StringComparer.InvariantCultureIgnoreCase);
            }
            return result;
        }


        public void AssignAndInheritDirty(ProfileStatus source)
        {
            // Assign may have set the dirty flag; it is then forced to match source, so copying
            // from a clean source leaves this clean even if values changed.
            this.Assign(source);
            if (source.IsDirty)
                this.MarkDirty();
            else
                this.MarkClean();
        }

        public virtual void Assign(SignageStatus source)
        {
            this.ActiveChannelId = source.ActiveConfiguration;
            this.IsRunning = source.PlayerRunning;
            this.LastContentPlayed = source.LastContentPlayed;
            this.LastErrorMessage = source.LastErrorMessage;
            this.LastErrorTime = source.LastErrorTime;
            // SignageStatus carries only a size, so the bounds are placed at the origin: a
            // 1920x1080 screen becomes (0,0,1920,1080). Persisted variables are left unchanged by
            // this overload.
            this.ScreenBounds = new Rectangle(new Point(0, 0), source.ScreenSize);
            this.WhenActiveChannelChanged = source.ActiveConfigurationChanged;
            this.WhenUpdated = source.WhenUpdated;
        }

        #endregion

        #region Data members

        /// <summary>
        /// Guards every field of this status; all getters and setters take it.
        /// </summary>
        private readonly System.Object _lock = new System.Object();

        #endregion
    }
}
