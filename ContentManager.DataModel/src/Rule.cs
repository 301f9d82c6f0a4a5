/*
 * An abstract base for rules whose only state is an Arguments query container. Its setter puts an
 * empty container in place of null, and Assign copies the arguments by reference or clones them
 * depending on Cloning. Equality needs the same runtime type and equal arguments. The arguments
 * are listed as a dependent persistent item. ProgressiveRules holds an ordered list of wrappers,
 * each pairing a trigger name with a rule.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// A rule to be used by the TriggerEventQualifier class.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SlotTopperRule))]
    public abstract class Rule : BaseLevel
    {
        private QueryContainer _arguments = new QueryContainer();
        public virtual QueryContainer Arguments
        {
            get
            {
                return _arguments;
            }
            set
            {
                QueryContainer newValue = (value == null ? new QueryContainer() : value);
                // Null becomes a fresh empty container. The change is reported under the name
                // "Parameters", not "Arguments".
                ProcessChange(ref _arguments, newValue, "Parameters");
            }
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                Rule typedSource = (Rule)source;
                Arguments = Cloning ? this.Clone(typedSource.Arguments) : typedSource.Arguments;
            }
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a rule never equals an instance of a
            // subclass or a sibling rule type, even with equal arguments.
            if (!(obj is BaseLevel) || ((BaseLevel)obj).GetType() != this.GetType())
            {
                return false;
            }

            if (Arguments == null)
            {
               return ((Rule)obj).Arguments == null;
            }

            return Arguments.Equals(((Rule)obj).Arguments);
        }

        public override int GetHashCode()
        {
            // A null Arguments adds 4 to the 1973 base, giving 1977. Otherwise the arguments' own
            // hash is used, so rules equal by Equals hash alike.
            return 1973 + (Arguments == null ? 4 : Arguments.GetHashCode());
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> items = new List<ILevel>(base.DependentPersistentItems);
                if (Arguments != null)
                {
                    items.Add(Arguments);
                }

                return items;
            }
        }
    }

    public class ProgressiveRules
    {
        /// <summary>
        /// This is a public field, so callers may replace the list or edit it directly.
        /// </summary>
        public List<RuleWrapper> Rules = new List<RuleWrapper>();
    }

    public class RuleWrapper
    {
        public String TriggerName { get; set; }

        public Rule Rule { get; set; }
    }
}
