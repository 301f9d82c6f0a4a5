/*
 * Carries the play state, the override flag and a set of named string variables for a deployment.
 * The variables live in a dictionary that XmlSerializer cannot write directly. SerializedVariables
 * turns them into name-value pairs for XML and rebuilds the dictionary from those pairs on load.
 * VariableValue and TryGetVariableValue read the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class DeploymentAttributes
    {
        /// <summary>
        /// By default a deployment is not playing and can be used as an override.
        /// </summary>
        private bool _isPlaying = false;
        private bool _canUseAsOverride = true;
        /// <summary>
        /// Event.Comparer decides which variable names count as the same key.
        /// </summary>
        private IDictionary<string, string> _variables = new Dictionary<string, string>(Event.Comparer);

        public DeploymentAttributes()
        {
        }

        public virtual bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                _isPlaying = value;
            }
        }

        public virtual bool CanUseAsOverride
        {
            get
            {
                return _canUseAsOverride;
            }
            set
            {
                _canUseAsOverride = value;
            }
        }

        [XmlIgnore]
        public virtual IDictionary<string, string> Variables
        {
            get
            {
                return _variables;
            }
            // Replaces the dictionary as given, together with its own comparer; later reads and
            // SerializedVariables use that replacement.
            set
            {
                _variables = value;
            }
        }

        /// <summary>
        /// Each variable becomes a two-element array of name and value; for example, a variable a
        /// with value 1 is written as the pair a, 1.
        /// </summary>
        [XmlArray("Variables")]
        public virtual string[][] SerializedVariables
        {
            get
            {
                var variables = new string[_variables.Keys.Count][];
                var index = 0;
                foreach (var key in _variables.Keys)
                {
                    var value = _variables[key];
                    variables[index] = new String[] { key, value };
                    index++;
                }

                return variables;
            }
            set
            {
                // Loading clears the current variables first, so a null array leaves none. Each
                // inner array needs at least two items, and a repeated name keeps its last value.
                _variables.Clear();
                if (value != null)
                {
                    foreach (var variable in value)
                    {
                        var name = variable[0];
                        var val = variable[1];
                        _variables[name] = val;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the name is absent, so a null value cannot be told apart from a
        /// missing name; TryGetVariableValue reports which case applies.
        /// </summary>
        public virtual string VariableValue(string name)
        {
            string result;
            _variables.TryGetValue(name, out result);
            return result;
        }

        public virtual bool TryGetVariableValue(string name, out string value)
        {
            return _variables.TryGetValue(name, out value);
        }
    }
}
