/*
 * Provides a minimal player context that holds an optional channel, data helper and time source.
 * Variable lookups go to the channel or to a scheduled item, and with no channel they report
 * nothing found. Runtime variables are not stored here (set and unset do nothing, get returns
 * false), so ToggleRuntimeVariable reads the channel's value, flips it through the paired
 * true/false word lists and hands the result to SetRuntimeVariable for a derived class to keep.
 * The static TryGetBoolean and TryToggleBoolean helpers parse and flip those words. Events are
 * raised only through the protected On methods.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using RENRORIX.Contracts;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This class provides a bare-minimum implementation of a playback context
    /// </summary>
    /// <remarks>
    /// This is intended for playback scenarios which don't require or provide any
    /// variable data and for passthrough in variable resolution scenarios
    /// </remarks>
    public class BasicContext : IPlayerContext
    {
        /// <summary>
        /// The two arrays are paired by index: toggling maps the word at index i of one array to
        /// index i of the other, for example "yes" at index 2 to "no" at index 2. Both arrays must
        /// keep the same length and order.
        /// </summary>
        private static readonly string[] TrueValues = { "1", "true", "yes", "y", "on", "aww yeah", "yeah buddy" };
        private static readonly string[] FalseValues = { "0", "false", "no", "n", "off", "oh heck no", "naw dawg" };

        private Channel _channel;
        private IDataLookupHelper _dataHelper;
        private TimeSource _timeSource;
        private IDictionary<string, object> _objects;

        /// <summary>
        /// Constructor for a null context
        /// </summary>
        public BasicContext() : this(null, null) {}

        /// <summary>
        /// Constructor for a context with data
        /// </summary>
        /// <remarks>
        /// Data is optional.  Any unresolved data will remain unresolved during rendering
        /// </remarks>
        public BasicContext(Channel channel, IDataLookupHelper dataHelper)
        {
            // This constructor leaves the time source null, so the TimeSource property falls back
            // to TimeSource.Time.
            _channel = channel;
            _dataHelper = dataHelper;
        }

        public BasicContext(Channel channel, IDataLookupHelper dataHelper, TimeSource timeSource)
        {
            _channel = channel;
            _dataHelper = dataHelper;
            _timeSource = timeSource;
        }

        #region IPlayerContext implementation
        /// <inheritdoc />
        public virtual TimeSource TimeSource
        {
            // Returns the supplied time source, or the shared TimeSource.Time when none was given.
            get { return _timeSource ?? TimeSource.Time; }
        }

        /// <inheritdoc />
        public Channel Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        /// <inheritdoc />
        public IDataLookupHelper DataHelper
        {
            get { return _dataHelper; }
            set { _dataHelper = value; }
        }

        /// <inheritdoc />
        public virtual bool TryGetVariableValue(string name, out string value)
        {
            if (_channel == null)
            {
                value = null;
                return false;
            }
            return _channel.TryGetVariableValue(name, DataHelper, out value);
        }

        /// <inheritdoc />
        public virtual bool TryGetVariableValue(string name, out string value, out IMCPSystemEvent varEvent)
        {
            // This overload never produces an event; it always sets varEvent to null and otherwise
            // works like the two-argument lookup.
            varEvent = null;
            if (_channel == null)
            {
                value = null;
                return false;
            }
            return _channel.TryGetVariableValue(name, DataHelper, out value);
        }

        /// <inheritdoc />
        public virtual bool TryGetVariableValue(IScheduled sc, string name, out string value)
        {
            bool retVal = false;
            value = null;
            // A null scheduled item gives false and a null value.
            if (sc != null)
            {
                retVal = sc.TryGetVariableValue(name, true, out value);
            }
            return retVal;
        }

        /// <inheritdoc />
        public virtual void SetRuntimeVariable(string name, string value)
        {
            // no-op
        }

        /// <inheritdoc />
        public virtual bool ToggleRuntimeVariable(string name)
        {
            string oldValue;
            // A missing or blank value is treated as "0", so the first toggle of an unset variable
            // produces "1".
            if (!TryGetVariableValue(name, out oldValue) || string.IsNullOrWhiteSpace(oldValue))
            {
                oldValue = "0";
            }

            string newValue;
            // For example, "Yes" becomes "No" with its letter case carried over by
            // Text.WordCaseState and ApplyCaseState. An unknown value such as "maybe" logs a
            // warning, returns false and sets nothing.
            bool retVal = TryToggleBoolean(oldValue, out newValue);

            if (retVal)
            {
                SetRuntimeVariable(name, newValue);
                return retVal;
            }
            Logging.Logger.Warn("ToggleVariable: could not toggle value \"" + oldValue + "\". Ignoring.");
            
            return retVal;
        }

        /// <inheritdoc />
        public static bool TryGetBoolean(string value, out bool result)
        {
            if (value == null)
            {
                result = false;
                return false;
            }

            // Lowercased with the current culture and then matched exactly, so "TRUE" parses as
            // true while " true" with a leading space does not.
            value = value.ToLower();

            if (Array.IndexOf(TrueValues, value) >= 0)
            {
                result = true;
                return true;
            }

            if (Array.IndexOf(FalseValues, value) >= 0)
            {
                result = false;
                return true;
            }

            result = false;
            return false;
        }

        /// <inheritdoc />
        public static bool TryToggleBoolean(string value, out string result)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Matching ignores case using the current culture, and TrueValues is checked
                // before FalseValues.
                int index = Array.FindIndex(TrueValues, (t => string.Equals(t, value, StringComparison.CurrentCultureIgnoreCase)));
                if (index >= 0)
                {
                    var valueCase = Text.WordCaseState(value);
                    result = Text.ApplyCaseState(FalseValues[index], valueCase);
                    return true;
                }

                index = Array.FindIndex(FalseValues, (f => string.Equals(f, value, StringComparison.CurrentCultureIgnoreCase)));
                if (index >= 0)
                {
                    var valueCase = Text.WordCaseState(value);
                    result = Text.ApplyCaseState(TrueValues[index], valueCase);
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <inheritdoc />
        public virtual void UnsetRuntimeVariable(string name)
        {
            // no-op
        }

        /// <inheritdoc />
        public virtual DeploymentAttributes DeploymentAttributes
        {
            get { return null; }
        }

        /// <inheritdoc />
        public virtual bool TryGetRuntimeVariableValue(string name, out string value)
        {
            value = null;
            return false;
        }

        /// <inheritdoc />
        public virtual bool TryGetResourceValue(string name, out string value)
        {
            value = null;
            return false;
        }

        /// <inheritdoc />
        public virtual IEnumerable<ResourceDataSource> Resources
        {
            get
            {
                if (_channel != null)
                {
                    return _channel.Resources;
                }

                return null;
            }
        }

        /// <inheritdoc />
        public IDictionary<string, object> Objects
        {
            get
            {
                if (_objects == null)
                {
                    // Created on first access and then reused for the life of the context.
                    _objects = new ConcurrentDictionary<string, object>();
                }
                return _objects;
            }
        }

        /// <inheritdoc />
        public virtual void UpdateResources(IList<Event> resources, int sequenceNumber)
        {
            // noop
        }

        /// <inheritdoc />
        public event EventHandler<ResourcesNeededEventArgs> ResourcesNeeded;

        protected void OnResourcesNeeded(ResourcesNeededEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            var handler = ResourcesNeeded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <inheritdoc />
        public event EventHandler<FieldEventArgs<string>> RuntimeVariableChanged;
        protected virtual void OnRuntimeVariableChanged(FieldEventArgs<string> e)
        {
            var handler = RuntimeVariableChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <inheritdoc />
        public event EventHandler ResourcesChanged;
        protected virtual void OnResourcesChanged(EventArgs e)
        {
            var handler = ResourcesChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <inheritdoc />
        public virtual IFormatProvider FormatProvider
        {
            // Always returns null and ignores assignments, so FormatProviderChanged is never
            // raised from here.
            get { return null; }
            set {}
        }

        /// <inheritdoc />
        public event EventHandler FormatProviderChanged;
        protected virtual void OnFormatProviderChanged(EventArgs e)
        {
            var handler = FormatProviderChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }
}
