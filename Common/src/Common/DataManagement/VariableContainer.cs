/*
 * Resolves %NAME% placeholders and $NAME$ asset records against a chain of containers linked
 * through Parent, with shared preferences and environment variables as fallbacks. Lookups
 * upper-case the name and search runtime variables up the whole chain first. Regular variables up
 * the chain come next, then the root's system-variable hook, then shared preferences.
 * ExpandedValue walks a string character by character, replaces each closed variable with its
 * value and collects the change events of the names it touched. Writes fire events through one
 * static notifier. Helpers also parse and flip textual flags while keeping their letter case, and
 * turn expanded text into milliseconds.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.OS;
using Common.Engine;
using log4net;
using RENRORIX;
using RENRORIX.Contracts;

#endregion


namespace Common.DataManagement
{
    public class VariableContainer : IVariableContainer
    {
        #region Private Constants

        /// <summary>
        /// A value starting with this prefix, compared ignoring case, is always scanned by
        /// ExpandedValue, even when the variable pattern does not match it.
        /// </summary>
        private const string ContentIndicatorString = "content://";
        /// <summary>
        /// Group numbers in the duration pattern: 1, 3 and 5 capture hours, minutes and seconds
        /// including any fraction, while 2, 4 and 6 capture only the fractional parts; with group 0
        /// that makes seven.
        /// </summary>
        private const int _regDurationGroupHours = 1;
        private const int _regDurationGroupMin = 3;
        private const int _regDurationGroupSec = 5;
        private const string _RegExDurationString = @"(\d+(\.\d+)?):(\d+(\.\d+)?):(\d+(\.\d+)?)";
        private const int _RegExDurationGroups = 7;
        /// <summary>
        /// Guards the dictionaries and the two reusable string builders. Monitor locks are
        /// re-entrant, which lets ExpandedValue call TryGet while already holding it.
        /// </summary>
        private readonly object _VariableLock;
        #endregion
        #region Protected Instance Fields

        /// <summary>
        /// Regular variables keyed by upper-cased name; null until the first write.
        /// </summary>
        protected Dictionary<string, string> _VariableList;
        /// <summary>
        /// Runtime variables, also upper-cased. During lookup these shadow regular variables
        /// anywhere in the chain, so a runtime value on the root wins over a regular value on a
        /// child.
        /// </summary>
        protected Dictionary<string, string> _VariableRuntimeList;
        /// <summary>
        /// Asset records keyed by the upper-cased $Name$ form; Clone hands this same dictionary
        /// object to the copy.
        /// </summary>
        protected Dictionary<string, IAssetUrl> _AssetList;
        private IMCPServiceContainer _GlobalServiceContainer;
        /// <summary>
        /// Static, so once any container loads the preferences they serve every container.
        /// </summary>
        protected static ISharedPreferences _Preferences;
        protected static ISharedPreferencesEditor _PreferencesEditor;
        protected VariableContainer _Parent;

        #endregion

        /// <summary>
        /// Uses the static lock, so all default-constructed containers, including those made by
        /// Clone, serialize on one object.
        /// </summary>
        public VariableContainer()
        {
            _VariableLock = _SystemVariableLock;
        }

        /// <summary>
        /// Lets a caller give this container its own lock object, or share one with a chosen group
        /// of containers.
        /// </summary>
        public VariableContainer(object variableLock)
        {
            _VariableLock = variableLock;
        }

        #region IVariableContainer

        public bool HasServiceContainer()
        {
            return _GlobalServiceContainer != null;
        }
        public void SetServiceContainer(IMCPServiceContainer serviceContainer)
        {
            _GlobalServiceContainer = serviceContainer;
        }
        private ISharedPreferences Preferences
	    {
	        get
	        {
	            if (_Preferences == null)
	            {
	                // Stays null while no service container has been set or inherited from a
	                // parent.
	                _Preferences = _GlobalServiceContainer?.GetService<ISharedPreferences>();
	            }
	            return _Preferences;
	        }
       
	    }

        /// <summary>
        /// Created lazily from Preferences and cached statically, so every container commits
        /// through one editor; stays null while Preferences is null.
        /// </summary>
        private ISharedPreferencesEditor PreferencesEditor
        {
            get
            {
                if (_PreferencesEditor == null)
                    _PreferencesEditor = Preferences?.Edit();
                return _PreferencesEditor;
            }
        }

        public IVariableContainer Parent
	    {
            get
            {
                return _Parent;
            }

            // Any value that is not a VariableContainer clears the parent. The service container
            // is copied from the parent only when this container has none, and only at assignment
            // time, so one set on the parent later is not picked up.
            set
            {
                lock (_VariableLock)
                {
                    _Parent = value as VariableContainer;
                    if (_Parent != null && _GlobalServiceContainer == null)
                    {
                        _GlobalServiceContainer = _Parent._GlobalServiceContainer;
                    }
                }
            }
	    }

        #region Asset (URL) Handling

        /// <summary>
        ///   Add (or overwrite) a new asset URL record.
        /// </summary>
        /// <remarks>
        ///   URL Records are distinguished by their Name property.
        /// </remarks>
        /// <param name = "url">The URL of the object data.</param>
        public void AddAsset(IAssetUrl url)
        {
            // Records with a null or empty Name are ignored. Example: a record named Logo is
            // stored under the key $LOGO$.
            if (!string.IsNullOrEmpty(url.Name))
            {
                lock (_VariableLock)
                {
                    if (_AssetList == null)
                        _AssetList = new Dictionary<string, IAssetUrl>();
                    string assetName = AssetIndicator.ToString() + url.Name + AssetIndicator;
                    _AssetList[assetName.ToUpper()] = url;
                }
            }
        }

        /// <summary>
        /// Looks up the key as given after upper-casing, so callers pass the $Name$ form that
        /// AddAsset stores. On success the result is a clone whose PathTotal has its variables
        /// expanded, leaving the stored record untouched. evtCollection receives the events from
        /// that expansion and stays null when nothing is found.
        /// </summary>
        public bool TryGetAsset(string name, out IAssetUrl url, out IMCPSystemEventCollection evtCollection)
        {
            evtCollection = null;
            var result = !string.IsNullOrEmpty(name);
            if (result)
            {
                lock (_VariableLock)
                {
                IAssetUrl castUrl;
                result = GetAsset(name.ToUpper(), out castUrl);
                if (result)
                {
                    url = castUrl.Clone();
                    url.PathTotal = ExpandedValue(castUrl.PathTotal, out evtCollection);
                }

                    else
                {
                    url = null;
                }

            }

            }
            else
            {
                url = null;
            }

            return result;
        }

        public bool TryGetAsset(string name, out IAssetUrl url)
        {
            IMCPSystemEventCollection evtCollection;
            return TryGetAsset(name, out url, out evtCollection);
        }


        /// <summary>
        /// Expands PathTotal in place on the given record and reports success whatever the outcome.
        /// </summary>
        public bool ResolveAsset(IAssetUrl url)
        {
            lock (_VariableLock)
            {
                url.PathTotal = ExpandedValue(url.PathTotal);
            }

            return true;
        }

        // Check that the passed in content has no ignored %variables% before returning it to the pool
        public bool AssetContainsNoVariables(IAssetUrl url)
        {
            // DynamicUrlString is checked only when PathTotal passes; both must be free of
            // possible variables for true.
            var result = ContainsNoPossibleVariables(url.PathTotal);
            if (result)
            {
                result = ContainsNoPossibleVariables(url.DynamicUrlString);
            }
            return result;
        }

        /// <summary>
        ///   Find the replacement value for the specified variable name.
        /// </summary>
        /// <param name = "name">The name of the variable to find the replacement value for.</param>
        /// <param name = "url">The replacement value if found, null otherwise.</param>
        /// <returns>True if the replacement value is found, false otherwise.</returns>
        private bool GetAsset(string name, out IAssetUrl url)
        {
            var result = false;
            url = null;

            // Searches this container, then each ancestor in turn. The first match wins, so a
            // child record hides a parent record with the same key.
            if (_AssetList != null)
                result = _AssetList.TryGetValue(name, out url);


            // Check to see if we have a parent for additional variable checks
            if (!result && Parent != null)
            {
                var varHandlerParent = Parent as VariableContainer;
                if (varHandlerParent != null)
                {
                    result = varHandlerParent.GetAsset(name, out url);
                }
                else
                {
                    result = Parent.TryGetAsset(name, out url);
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        ///   Add (or overwrite) a new variable/replacement value pair.
        /// </summary>
        /// <remarks>
        ///   Variables are distinguished by their Name property.
        /// </remarks>
        /// <param name = "name">The name of the variable to find.</param>
        /// <param name = "value">The value to use to replace the variable.</param>
        public void AddorUpdateVariable(string name, string value)
        {
            // Upper-casing happens before the emptiness test, so name must not be null; an empty
            // name is ignored and fires no event.
            name = name.ToUpper();
            if (!string.IsNullOrEmpty(name))
            {
                lock (_VariableLock)
                {
                    if (_VariableList == null)
                        _VariableList = new Dictionary<string, string>();
                    // A null value deletes the variable instead of storing null.
                    if (value != null)
                        _VariableList[name] = value;
                    else
                        _VariableList.Remove(name);
                }
                // Fired after the lock is released, both when the value was set and when it was
                // removed.
                _VariablEventNotify.TriggerEvent(name);
            }
            // Ignore all others non-none empty variable names
        }

        /// <summary>
        ///   Add (or overwrite) a new runtime variable/replacement value pair.
        /// </summary>
        /// <remarks>
        ///   Variables are distinguished by their Name property.
        /// </remarks>
        /// <param name = "name">The name of the variable to find.</param>
        /// <param name = "value">The value to use to replace the variable.</param>
        public void AddorUpdateRuntimeVariable(string name, string value)
        {
            AddorUpdateRuntimeVariable(name, value, false);
        }

        public void AddorUpdateRuntimeVariable(string name, string value, bool persistent)
        {
            // Persistent writes fall back to the in-memory runtime list when no preferences editor
            // can be obtained.
            if (persistent && PreferencesEditor == null)
            {
                persistent = false;
            }
            name = name.ToUpper();
            if (!string.IsNullOrEmpty(name))
            {
                // Persistent values go to shared preferences and are committed at once. They
                // bypass the lock and the runtime dictionary, so TryGet finds them only after the
                // runtime and regular lists both miss.
                if (persistent)
                {
                    if (value == null)
                        PreferencesEditor?.Remove(name);
                    else
                        PreferencesEditor?.PutString(name, value);
                    PreferencesEditor?.Commit();
                }
                else
                {
                    lock (_VariableLock)
                    {
                        if (_VariableRuntimeList == null)
                            _VariableRuntimeList = new Dictionary<string, string>();
                        if (value != null)
                            _VariableRuntimeList[name] = value;
                        else
                            _VariableRuntimeList.Remove(name);
                    }
                }
                _VariablEventNotify.TriggerEvent(name);
            }
            // Ignore all others non-none empty variable names
        }

        /// <summary>
        ///   Find the replacement value for the specified variable name.
        /// </summary>
        /// <param name = "name">The name of the variable to find the replacement value for.</param>
        /// <param name = "value">The replacement value if found, null otherwise.</param>
        /// <returns>True if the replacement value is found, false otherwise.</returns>
        public bool TryGet(string name, out string value)
        {
            // A null or empty name gives false with an empty value.
            var result = !string.IsNullOrEmpty(name);
            if (result)
            {
                name = name.ToUpper();

                // Both in-memory searches walk the whole parent chain under this container's lock,
                // and the runtime search finishes before regular variables are tried.
                lock (_VariableLock)
                {
                    result = GetRuntimeReplacement(name, out value);
                    if (!result)
                    {
                        result = GetReplacement(name, out value);
                    }
                }

                if (!result)
                {
                    // This fallback reads the service container from GlobalServicesHelper rather
                    // than from this container, and caches the result in the same static field the
                    // Preferences property uses.
                    if (_Preferences == null)
                        _Preferences = GlobalServicesHelper.GlobalServiceContainer.GetService<ISharedPreferences>();

                    if (_Preferences != null && _Preferences.Contains(name))
                    {
                        // Any exception from the read is swallowed: result stays false and value
                        // stays null.
                        try
                        {
                            value = _Preferences.GetString(name, "");
                            result = true;
                        }
                        catch (Exception)
                        {

                        }

                    }
                }

            }
            else
            {
                value = string.Empty;
            }
            return result;
        }

        public void PrintCollection(ILog log)
        {
            // Writes the notifier's own listing through log.Error.
            log.Error(_VariablEventNotify.PrintCollection());

        }

        /// <summary>
        ///   Find the replacement value for the specified variable name.
        /// </summary>
        public bool TryGet(string name, out string value, out IMCPSystemEvent varEvent)
        {
            var result = !string.IsNullOrEmpty(name);
            if (result)
            {
                result = TryGet(name, out value);
                // The change event is requested even when no value was found, so varEvent can be
                // set for a name that is not defined yet.
                _VariablEventNotify.Subscribe(name.ToUpper(), out varEvent);
            }
            else
            {
                value = string.Empty;
                varEvent = null;
            }
            return result;
        }

        // flips a persistent boolean variables setting
        public bool TogglePersistentVariable(string key)
        {
            // Acts only when the static preferences are already loaded; otherwise nothing is
            // written and false is returned. A missing key is created as "0". An existing value is
            // flipped with TryToggleBoolean, e.g. "Yes" becomes "No". An unrecognized value is
            // left as is and gives false. Once preferences are present, the key's change event
            // fires in every case.
            var result = false;
            if (_Preferences != null)
            {
                key = key.ToUpper();
                if (_Preferences.Contains(key))
                {
                    var value = _Preferences.GetString(key, "0");
                    var flippedValue = "0";

                    if (TryToggleBoolean(value, out flippedValue))
                    {
                        result = true;
                        PreferencesEditor?.PutString(key, flippedValue);
                        PreferencesEditor?.Commit();

                    }
                }
                else
                {
                    PreferencesEditor?.PutString(key, "0");
                    PreferencesEditor?.Commit();
                    result = true;
                }
                IMCPSystemEvent varEvent;
                _VariablEventNotify.Subscribe(key.ToUpper(), out varEvent);
                varEvent.TriggerEvent();
            }

            return result;
        }

        /// <summary>
        /// Matches the lower-cased text exactly against the fixed true and false lists. The return
        /// value says whether the text was recognized and result carries the flag: "ON" gives true
        /// and true, "maybe" gives false and false.
        /// </summary>
        public static bool TryGetBoolean(string value, out bool result)
        {
            if (value == null)
            {
                result = false;
                return false;
            }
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

        /// <summary>
        /// Matches ignoring case and maps by position, since TrueValues[i] and FalseValues[i] are
        /// opposites, so the arrays must stay the same length and aligned. The replacement takes
        /// the input's letter case: "TRUE" becomes "FALSE", "Yes" becomes "No". Blank or unknown
        /// input returns false with a null result.
        /// </summary>
        public static bool TryToggleBoolean(string value, out string result)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                int index = Array.FindIndex(TrueValues, (t => string.Equals(t, value, StringComparison.CurrentCultureIgnoreCase)));
                if (index >= 0)
                {
                    var caseState = WordCaseState(value);

                    result = ApplyCaseState(FalseValues[index], caseState);
                    return true;
                }


                index = Array.FindIndex(FalseValues, f => string.Equals(f, value, StringComparison.CurrentCultureIgnoreCase));
                if (index >= 0)
                {
                    var caseState = WordCaseState(value);
                    result = ApplyCaseState(TrueValues[index], caseState);
                    return true;
                }
            }

            result = null;
            return false;
        }

        public enum CaseState
        {
            Mixed = 0,
            AllLower = 1,
            AllUpper = 2,
            FirstUpper = 3
        }

        /// <summary>
        /// Classifies by the first letter, then by whether every later letter shares one case,
        /// skipping non-letters and surrounding whitespace. Examples: "Yes" gives FirstUpper, "yes"
        /// AllLower, "YES" AllUpper, "yES" or "YeS" Mixed. A single letter such as "L" gives
        /// AllUpper, and null or text with no letters gives Mixed.
        /// </summary>
        public static CaseState WordCaseState(string word)
        {
            var result = CaseState.Mixed;
            if (word != null)
            {
                var letters = word.Trim().ToCharArray();

                bool? isFirstLetterUpper = null; // no letters found

                var i = 0;
                // check state of just first letter: uppercase/lowercase/not-available
                while (i < letters.Length)
                {
                    var letter = letters[i++];

                    if (char.IsLetter(letter))
                    {
                        // letter can be only uppercase or lowercase                  
                        isFirstLetterUpper = char.IsUpper(letter);
                        break; // we found the letter - no need to proceed further
                    }
                }

                if (isFirstLetterUpper != null)
                {
                    CaseState? subsequentLettersState = null;

                    // do similar for the rest of the word
                    while (i < letters.Length)
                    {
                        var letter = letters[i++];

                        if (char.IsLetter(letter))
                        {
                            var isUpper = char.IsUpper(letter);

                            if (subsequentLettersState == null)
                            {
                                subsequentLettersState = isUpper
                                    ? CaseState.AllUpper
                                    : CaseState.AllLower;
                            }
                            else if ((subsequentLettersState == CaseState.AllUpper && !isUpper)
                                || (subsequentLettersState == CaseState.AllLower && isUpper))
                            {
                                subsequentLettersState = CaseState.Mixed;

                                // we found that word is mixed anyway (non-consistent) 
                                // - no need to proceed further
                                break;
                            }
                        } // if letter
                    } // while

                    // left subsequent case state or assume it's like the first letter 
                    // if the rest of letters are not available (like in "L" or "i")
                    var caseState = subsequentLettersState ?? (isFirstLetterUpper.Value ? CaseState.AllUpper : CaseState.AllLower);

                    switch (caseState)
                    {
                        case CaseState.Mixed:
                            result = CaseState.Mixed;
                            break;
                        case CaseState.AllLower: // subsequent letters are lowercase
                            result = isFirstLetterUpper.Value ? CaseState.FirstUpper : CaseState.AllLower;
                            break;
                        case CaseState.AllUpper: // subsequent letters are uppercase
                            result = isFirstLetterUpper.Value ? CaseState.AllUpper : CaseState.Mixed;
                            break;
                        default:
                            result = isFirstLetterUpper.Value ? CaseState.AllUpper : CaseState.AllLower;
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Mixed returns the text unchanged. FirstUpper upper-cases the first letter, lower-cases
        /// every later letter and leaves non-letters alone, e.g. "false" becomes "False".
        /// </summary>
        public static string ApplyCaseState(string s, CaseState caseState)
        {
            if (s == null)
                return null;

            switch (caseState)
            {
                case CaseState.Mixed:
                    return s;

                case CaseState.AllLower:
                    return s.ToLower();

                case CaseState.AllUpper:
                    return s.ToUpper();

                default:
                    var toUpper = false;
                    var chars = s.ToCharArray();

                    for (var i = 0; i < chars.Length; i++)
                    {
                        var c = chars[i];

                        if (char.IsLetter(c))
                        {
                            if (toUpper)
                            {
                                chars[i] = char.ToLower(c);
                            }
                            else
                            {
                                toUpper = true;
                                chars[i] = char.ToUpper(c);
                            }
                        }
                    }

                    return new string(chars);
            }
        }

        /// <summary>
        ///   Find the replacement value for the specified variable name.
        /// </summary>
        /// <param name = "name">The name of the variable to find the replacement value for.</param>
        /// <param name = "value">The replacement value if found, null otherwise.</param>
        /// <returns>True if the replacement value is found, false otherwise.</returns>
        private bool GetReplacement(string name, out string value)
        {
            // Walks up the parent chain through regular variables only. The system-variable hook
            // is consulted only by the root container, after the whole chain has missed.
            var result = false;
            value = null;

            if (_VariableList != null)
                result = _VariableList.TryGetValue(name, out value);

            if (!result)
            {
                // Check to see if we have a parent for additional variable checks
                if (Parent != null)
                {
                    var varHandlerParent = Parent as VariableContainer;
                    if (varHandlerParent != null)
                    {
                        result = varHandlerParent.GetReplacement(name, out value);
                    }
                    else
                    {
                        result = Parent.TryGet(name, out value);
                    }
                }
                else
                {
                    result = GetSystemVariable(name, out value);
                }
            }
            return result;
        }

        /// <summary>
        ///   Find the replacement value for the specified variable name.
        /// </summary>
        /// <param name = "name">The name of the variable to find the replacement value for.</param>
        /// <param name = "value">The replacement value if found, null otherwise.</param>
        /// <returns>True if the replacement value is found, false otherwise.</returns>
        private bool GetRuntimeReplacement(string name, out string value)
        {
            // Walks up the chain through runtime variables only; it never reaches system variables
            // or preferences.
            var result = false;
            value = null;

            if (_VariableRuntimeList != null)
                result = _VariableRuntimeList.TryGetValue(name, out value);

            if (!result && Parent != null)
            {
                var varHandlerParent = Parent as VariableContainer;
                if (varHandlerParent != null)
                {
                    result = varHandlerParent.GetRuntimeReplacement(name, out value);
                }
                else
                {
                    result = Parent.TryGet(name, out value);
                }
            }

            return result;
        }

        /// <summary>
        /// Base hook for the root container that finds nothing; derived containers can override it
        /// to supply built-in names.
        /// </summary>
        protected virtual bool GetSystemVariable(string name, out string value)
        {
            value = null;
            return false;
        }

        /// <summary>
        /// Same hook returning a value together with its change event; the base finds nothing.
        /// </summary>
        protected virtual bool GetSystemVariable(string name, out Tuple<string, IMCPSystemEvent>  value)
        {
            value = null;
            return false;
        }

        /// <summary>
        /// Opens and closes a variable name in text passed to ExpandedValue.
        /// </summary>
        public static readonly char VariableIndicator = '%';
        public static readonly string VariableIndicatorString = VariableIndicator.ToString(CultureInfo.InvariantCulture);

        // Must match: Doesn't match %%Escaped;% but matches %Escaped% and %25Escaped% and %Escaped%25
        public static readonly string VariableRegMatch = @"(([%][^0-9%])|([%][0-9][^0-9a-fA-F-_=])|([%]25)).*([%]|([%]25)|([%]$)|([%].$))";
        public static readonly char AssetIndicator = '$';
        /// <summary>
        /// Stripped from both ends of names given to GetVariableTicket.
        /// </summary>
        private static readonly char[] TrimNameChars = new[] { '\\', '/' };
        static readonly Regex SpecialCharacterMatcher = new Regex(VariableRegMatch, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly object _SystemVariableLock = new object();
        /// <summary>
        /// Paired by index with FalseValues; TryToggleBoolean swaps an entry for the one at the
        /// same position in the other list.
        /// </summary>
        private static readonly string[] TrueValues = new[] { "1", "true", "yes", "y", "on", "aww yeah", "yeah buddy" };
        private static readonly string[] FalseValues = new[] { "0", "false", "no", "n", "off", "oh heck no", "naw dawg" };
        public string ExpandedValue(string originalValue)
        {
            IMCPSystemEventCollection evtCollection;
            return ExpandedValue(originalValue, out evtCollection);
        }


        /// <summary>
        ///   Replace the variables in the specified string value with the replacement values.
        /// </summary>
        /// <param name = "originalValue">A string that might contain variables.</param>
        /// <returns>The updated string, with any variables replaced with their respective values.</returns>
        /// <remarks>
        ///   If no variables are found then a reference to the original string is returned.  
        ///   Otherwise the string is separated by the special character (by default '%')
        ///   and variables replaced with their replacement values.
        /// </remarks>
        public string ExpandedValue(string originalValue, out IMCPSystemEventCollection evtCollection)
        {
            evtCollection = null;

            lock (_VariableLock)
            {
                // Null, empty, or text that cannot hold a variable comes back as the very same
                // reference.
                if (ContainsNoPossibleVariables(originalValue))
                    return originalValue;

                // These builders are per-instance fields reused by every call, which only works
                // while the lock is held.
                _ExpandedValueBuilder.Clear();
                _VariableBuilder.Clear();

                // URL-encoded input is decoded first, so %25NAME%25 is scanned as %NAME%. If
                // decoding changed anything (ignoring case), the result is encoded again with
                // Uri.EscapeUriString at the end.
                var unescapedValue = Uri.UnescapeDataString(originalValue);
                var needsEscape = !string.Equals(originalValue,unescapedValue, StringComparison.InvariantCultureIgnoreCase);
                originalValue = unescapedValue; 
                // True between an opening % and its closing %; characters seen in that state go to
                // _VariableBuilder instead of the output.
                var insideVariable = false;

                var originalLength = originalValue.Length;
                for (var i = 0; i < originalLength; i++)
                {
                    var c = originalValue[i];
                    if (c == VariableIndicator)
                    {
                        if (!insideVariable)
                        {
                            insideVariable = true;
                        }
                        else if (_VariableBuilder.Length == 0) // If we have something like this: %\%\% then the second % starts a new var.  So we have a lost %.
                        {
                            _ExpandedValueBuilder.Append(VariableIndicator);
                        }
                        else // inside variable AKA second % indicator.
                        {
                            // Closing %: resolve the collected name. Example with NAME set to x:
                            // "a%NAME%b" becomes "axb".
                            insideVariable = false;
                            var builtString = _VariableBuilder.ToString();
                            string value;
                            bool foundValue;
                            IMCPSystemEvent variableChangeEvent = null; 

                            if (string.IsNullOrEmpty(builtString))
                            {
                                value = string.Empty;
                                foundValue = false;
                            }
                            else if (TryGet(builtString, out value, out variableChangeEvent))
                            {
                                foundValue = true;

                                if (value == null)
                                    value = string.Empty;
                            }
                            else
                            {
                                // Names unknown to the container chain and to preferences are
                                // tried as process environment variables, using the name's
                                // original case; an empty environment value counts as not found.
                                value = System.Environment.GetEnvironmentVariable(builtString);
                                foundValue = !string.IsNullOrEmpty(value);
                            }

                            // The event from TryGet is gathered even when the name did not
                            // resolve. The collection is created only when the first event
                            // arrives, so evtCollection stays null if none came.
                            if (variableChangeEvent != null)
                            {
                                
                                if (evtCollection != null)
                                {
                                    evtCollection.Add(variableChangeEvent);
                                }
                                else
                                {
                                    evtCollection = new RENRORIXSystemEventCollection();
                                    evtCollection.Add(variableChangeEvent);
                                }
                            }

                            // An unresolved name is dropped along with its % marks, e.g.
                            // "a%MISSING%b" becomes "ab".
                            if (foundValue)
                            {
                                if (!string.IsNullOrEmpty(value))
                                {
                                    _ExpandedValueBuilder.Append(value);
                                }
                            }

                            _VariableBuilder.Clear();
                        }
                    }
                    else if (!insideVariable)
                    {
                        _ExpandedValueBuilder.Append(c);
                    }
                    else
                    {
                        _VariableBuilder.Append(c);
                    }
                }

                // If the variable was started but not cleared (after we found no more variable indicator), then append it to the final like normal characters
                if (_VariableBuilder.Length > 0)
                {
                    _ExpandedValueBuilder.Append(VariableIndicator + _VariableBuilder.ToString());
                }

                var expandedValue = _ExpandedValueBuilder.ToString();
                if (needsEscape)
                {
                    expandedValue = Uri.EscapeUriString(expandedValue);
                }
                return expandedValue;
            }

        }

        /// <summary>
        /// Scratch buffer for the output of ExpandedValue, reused across calls under the lock.
        /// </summary>
        private StringBuilder _ExpandedValueBuilder = new StringBuilder();

        /// <summary>
        /// Scratch buffer for the name between two % marks; cleared after each closing %.
        /// </summary>
        private StringBuilder _VariableBuilder = new StringBuilder();

        /// <summary>
        /// One notifier shared by every container, so change events are not kept separate per
        /// container.
        /// </summary>
        protected static RENRORIXSystemEventNotify _VariablEventNotify = new RENRORIXSystemEventNotify(); 

        #endregion

        #region EscapedVariable handling functions

        public bool ContainsNoPossibleVariables(string originalValue)
        {
            return string.IsNullOrEmpty(originalValue) || (!StartsWithContent(originalValue) && !SpecialCharacterMatcher.IsMatch(originalValue));
        }
        // use TestVariableRegExpression() to call this function to test logic.
        // Note that %%Escaped;% is not detected.
        private void TestVariableRegExpression()
        {
            TestStringForVariable("%20blah", false);
            TestStringForVariable("%%Don't find me;%", true);
            TestStringForVariable("%25ReplaceWith%25", true);

            TestStringForVariable("%Find Me%", true);
            TestStringForVariable("%Find Me% ", true);
            TestStringForVariable("%Find Me%w", true);
            TestStringForVariable("%Find Me%1", true);
            TestStringForVariable("%Find Me%1x", true);
            TestStringForVariable("%Find Me%a help", true);

            TestStringForVariable("%25Find Me%", true);
            TestStringForVariable("%25Find Me% ", true);
            TestStringForVariable("%25Find Me%w", true);
            TestStringForVariable("%25Find Me%1", true);
            TestStringForVariable("%25Find Me%1x", true);
            TestStringForVariable("%25Find Me%a help", true);

            TestStringForVariable("%Find Me%25", true);
            TestStringForVariable("%Find Me not%27", false);
            TestStringForVariable("%Find %54Me%", true);
            TestStringForVariable("%23Don't find me%34", false);

            TestStringForVariable("%Replace Me%", true);
            TestStringForVariable("%25Replace Me%25", true);
            TestStringForVariable("%3FDontReplace%3F", false);
            TestStringForVariable("%3GDontReplace%3F", false);
            TestStringForVariable("%3GReplace%3G", true);

            // added for the new '-' escape and opacity control
            TestStringForVariable("%backgroundImage_1%", true);
        }

        private static void TestStringForVariable(string testString, bool expectedResult)
        {
            SpecialCharacterMatcher.IsMatch(testString);
        }

        /// <summary>
        /// Drops only this container's regular variables. Runtime variables, assets and the parent
        /// are kept, and the list is recreated on the next AddorUpdateVariable.
        /// </summary>
        public void ClearLocalVariables()
        {
            lock (_VariableLock)
            {
                if (_VariableList != null)
                {
                    _VariableList.Clear();
                    _VariableList = null;
                }
            }
        }

        /// <summary>
        /// Copies the regular variables into a fresh dictionary but hands over the asset dictionary
        /// itself, so when it exists, AddAsset on either container is seen by both. Runtime
        /// variables, the parent and the service container are not carried over.
        /// </summary>
        public IVariableContainer Clone()
        {
            var result = new VariableContainer();
            lock (_VariableLock)
            {
                result._VariableList = new Dictionary<string, string>();
                if (_VariableList != null && _VariableList.Any())
                {
                    foreach (var variable in _VariableList)
                    {
                        result._VariableList[variable.Key] = variable.Value;
                    }
                }
                result._AssetList = _AssetList;
            }

            return result;
        }

        #endregion

        #region Utility functions

        public bool TryParseDuration(string durationString, out int duration)
        {
            // Expands variables first, then parses; this overload discards the events from the
            // expansion.
            return TryParseExpandedDuration(ExpandedValue(durationString), out duration);
        }

        public bool TryParseDuration(string durationString, out int duration,
                                     out IMCPSystemEventCollection eventVarList)
        {
            return TryParseExpandedDuration(ExpandedValue(durationString, out eventVarList), out duration);
        }

        /// <summary>
        /// Treats the whole argument as one variable name and parses the argument itself when that
        /// name is not defined. So "1500" and a name holding "0:0:1.5" both give 1500.
        /// </summary>
        public bool TryParseDurationVariable(string durationVariable, out int duration,
                                             out IMCPSystemEventCollection eventVarList)
        {
            eventVarList = null;
            string status;
            IMCPSystemEvent variableChangeEvent;
            if (!TryGet(durationVariable, out status, out variableChangeEvent))
            {
                status = durationVariable;
            }

            if (variableChangeEvent != null )
            {
                eventVarList = new RENRORIXSystemEventCollection();
                eventVarList.Add(variableChangeEvent);
            }
            return TryParseExpandedDuration(status, out duration);
        }

        // Parses out a duration string into milliseconds
        // supports formats
        //  plain integer milliseconds
        //  Hours:Min:Seconds.decimals
        public static bool TryParseExpandedDuration(string durationString, out int duration)
        {
            var result = false;
            // Plain integers are taken as milliseconds. Otherwise the first H:M:S match anywhere
            // in the text is used, each part may have a fraction, and parsing uses invariant
            // culture. Example: "1:30:15.5" gives ((1*60+30)*60+15.5)*1000 = 5415500. The total is
            // truncated to int.
            if (int.TryParse(durationString, out duration))
            {
                result = true;
            }
            else
            {
                result = false;

                try
                {
                    // Regex.Match throws on null input, which the catch turns into false; with no
                    // match the groups are empty and the number parses fail.
                    var match = _DurationMatcher.Match(durationString);
                    double hours;
                    double minutes;
                    double seconds;
                    if (match.Groups.Count == _RegExDurationGroups && double.TryParse(match.Groups[_regDurationGroupHours].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out hours) &&
                        double.TryParse(match.Groups[_regDurationGroupMin].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out minutes) &&
                        double.TryParse(match.Groups[_regDurationGroupSec].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    {
                        duration = (int)((((hours * 60.0 + minutes) * 60.0) + seconds) * 1000.0);
                        result = true;
                    }
                }
                catch (Exception)
                {
                    result = false;
                }

            }
            return result;
        }
        
        private static readonly Regex _DurationMatcher =
            new Regex(_RegExDurationString, RegexOptions.Compiled);
#region Focus on named variable changed

        /// <summary>
        /// Subscribes to the named change event and returns its wait handle, or null when the
        /// notifier yields no event; the name is passed as given, not upper-cased.
        /// </summary>
        protected ManualResetEvent GetVariableChangeEvent(string varName)
        {
            ManualResetEvent result = null;
            IMCPSystemEvent evt = null;
            _VariablEventNotify.Subscribe(varName, out evt);
            if (evt != null)
            {
                result = evt.Event;
            }
            return result;
        }

#endregion
        public IAssetTicket GetVariableTicket(string name, IMCPSystemEventCollection evtCollection)
        {
            IAssetTicket result = null;
            // Leading and trailing slashes and backslashes are removed, so "/NAME/" is looked up
            // as NAME.
            name = name.Trim(TrimNameChars);
            string data;
            IMCPSystemEvent updateEvent;
            if (TryGet(name, out data, out updateEvent ))
            {
                // A ticket is made only for a defined variable. It keeps this container so its
                // storage can read the live value later, with the value found now as fallback.
                result = new VariableTicket(this, name, updateEvent, data, AssetStorageMedium.Variable);
            }

            // The change event is still added when the variable is undefined and no ticket was
            // made.
            if (updateEvent != null && evtCollection != null)
            {
                evtCollection.Add(updateEvent);
            }

            return result;
        }

        public string PrintVariables()
        {
            // Lists only this container's regular variables, sorted by name ignoring case.
            var result = new System.Text.StringBuilder();
            if (_VariableList != null && _VariableList.Any())
            {
                var sortedVars = _VariableList.ToList();
                sortedVars.Sort(CompareVars);
                foreach (var variable in sortedVars)
                {
                    result.AppendFormat("  {0}: {1}", variable.Key, variable.Value);
                }               
            }

            return result.ToString();
        }

        /// <summary>
        /// Prints from this container up to the root. Level starts at the number of ancestors and
        /// falls to 0 at the root, e.g. a child with two ancestors prints Level 2, 1, 0.
        /// </summary>
        public string DebugPrintVariablesTree()
        {
            var builder = new System.Text.StringBuilder();
            InternalPrintParentVariablesTree(builder, ParentCount());

            return builder.ToString();
        }

        private void InternalPrintParentVariablesTree(System.Text.StringBuilder builder, int level)
        {
            builder.AppendFormat("Level {0}\n", level);

            if (_VariableList != null && _VariableList.Any())
            {
                foreach (var variable in _VariableList)
                {
                    builder.AppendFormat("  \"{0}\": {1}\n", variable.Key, variable.Value);
                }

            }

            var parent = Parent as VariableContainer;
            if (parent != null)
            {
                parent.InternalPrintParentVariablesTree(builder, level - 1);
            }
        }

        private int CompareVars(KeyValuePair<string, string> x, KeyValuePair<string, string> y)
        {
            // Orders by key ignoring case with invariant culture; keys are already upper-cased on
            // insert.
            return string.Compare(x.Key, y.Key, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        ///   Display the variables available to the caller to the log.
        /// </summary>
        public void DebugPrintVariables()
        {
            InternalPrintParentVariables(ParentCount());
        }

        private void InternalPrintParentVariables(int level)
        {
            if (_VariableList != null && _VariableList.Any())
            {
                foreach (var variable in _VariableList)
                {
                }

            }

            var parent = Parent as VariableContainer;
            if (parent != null)
            {
                parent.InternalPrintParentVariables(level - 1);
            }
        }

        #endregion

        #region Asset Helper Functions

        /// <summary>
        /// A top-level call starts at level 1, and the number rises by one for each ancestor, the
        /// reverse of DebugPrintVariablesTree. Keys are read from a snapshot array.
        /// </summary>
        public string PrintAssets(StringBuilder builder = null, int level = 0)
        {
            if (builder == null)
            {
                level = 1;
                builder = new StringBuilder();
            }

            builder.Append(string.Format("\n{0}   ***********\n", level));

            if (_AssetList != null && _AssetList.Any())
            {
                foreach (var asset in _AssetList.ToArray())
                {
                    builder.Append(asset.Key + "\n");
                }
            }

            var container = Parent as VariableContainer;
            container?.PrintAssets(builder, ++level);


            return builder.ToString();
        }

        /// <summary>
        /// Counts ancestors recursively: 0 for a root, 1 for its child, and so on.
        /// </summary>
        int ParentCount()
        {
            var result = 0;
            var parent = Parent as VariableContainer;
            if (parent != null)
            {
                result = 1 + parent.ParentCount();
            }

            return result;
        }

        bool StartsWithContent(string originalValue)
        {
            return string.IsNullOrEmpty(originalValue) ||
                   string.Compare(originalValue, 0, ContentIndicatorString, 0, ContentIndicatorString.Length, StringComparison.InvariantCultureIgnoreCase) == 0;
        }
        #endregion
        public void TriggerVariableChange(string variableName, string deploymentID)
        {
            // Fires the change event for the name exactly as given, without upper-casing it.
            _VariablEventNotify.TriggerEvent(variableName);
        }
    }
}
