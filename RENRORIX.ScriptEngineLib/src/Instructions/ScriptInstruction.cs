/*
 * Base for script instructions, holding a concurrent attribute dictionary keyed by name and
 * optional variables and qualifications. It also provides text dumps of the instruction and a
 * check of whether it qualifies. Subclasses override the virtual attribute, attach and print
 * hooks, and QualifiedCmd evaluates Qualifications against a supplied variable container.
 */
using RENRORIX.Contracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace RENRORIX.ScriptEngineLib.Instructions
{
    public abstract class ScriptInstruction
    {
        /// <summary>
        /// Static and shared by all instructions; the parameterless PrintInstruction uses it as the
        /// starting indent.
        /// </summary>
        public static string IndentString = "  ";
        /// <summary>
        /// SetLineNumber overwrites this initial value.
        /// </summary>
        public int LineNumber { get; protected set; } = 987654;
        public string QualificationName { get; protected set; }
        public IVariableContainer Variables;
        public IContentQualification Qualifications;

        protected ConcurrentDictionary<string, IScriptAttribute> _AttributeList;

        protected ScriptInstruction()
        {
            _AttributeList = new ConcurrentDictionary<string, IScriptAttribute>();
        }

        public ConcurrentDictionary<string, IScriptAttribute> Attributes => _AttributeList;

        /// <summary>
        /// Never overwrites: a second add with the same key returns false and keeps the first
        /// value.
        /// </summary>
        public virtual bool TryAddAttribute(string key, IScriptAttribute attr)
        {
            return _AttributeList.TryAdd(key, attr);
        }

        /// <summary>
        /// Empty hook that subclasses can override to run after their attributes are added.
        /// </summary>
        public virtual void AddAttributesDone()
        {
            
        }

        public virtual bool TryRemoveAttribute(string key, out IScriptAttribute attr)
        {
            return _AttributeList.TryRemove(key, out attr);
        }

        public virtual bool TryGetAttribute(string key, out IScriptAttribute attr)
        {
            return _AttributeList.TryGetValue(key, out attr);
        }

        public virtual bool CanAttachSubElementAttributes()
        {
            return false;
        }

        public virtual bool CanAttachSubInstructions()
        {
            return false;
        }

        /// <summary>
        /// A single line without variables, unlike Description.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + ":  " + AttributesString();
        }

        public virtual string PrintInstruction()
        {
            StringBuilder builder = new StringBuilder();
            PrintInstruction(builder, IndentString);
            return builder.ToString();
        }

        public virtual void PrintInstruction(StringBuilder builder, string lineStart)
        {
            Description(builder, lineStart);
        }

        /// <summary>
        /// Writes the indent, type name and attributes, then, only when Variables is set, the
        /// indent plus two spaces and the variable text; no line breaks are added here.
        /// </summary>
        public virtual void Description(StringBuilder builder, string lineStart)
        {
            builder.Append(lineStart);
            builder.Append(GetType().Name + ":  ");
            AttributesString(builder);
            if (Variables != null)
            {
                builder.Append(lineStart + "  ");
                VariablesString(builder);
            }
        }

        protected virtual string AttributesString()
        {
            StringBuilder local_builder = new StringBuilder();
      
            // Each entry renders as KEY="value" followed by two spaces, for example NAME="Main"
            // DEPTH="0.4"  , in the dictionary's unsorted enumeration order.
            foreach (KeyValuePair<string, IScriptAttribute> local_attributeEntry in Attributes)
            {
                local_builder.AppendFormat("{0}=\"{1}\"  ", local_attributeEntry.Key, local_attributeEntry.Value.Value);
            }

            return local_builder.ToString();
        }

        protected virtual void AttributesString(StringBuilder builder)
        {
            if (builder != null)
            {
                foreach (KeyValuePair<string, IScriptAttribute> local_attributeEntry in Attributes)
                {
                    builder.AppendFormat("{0}=\"{1}\"  ", local_attributeEntry.Key, local_attributeEntry.Value.Value);
                }
            }
        }

        protected virtual void VariablesString(StringBuilder builder)
        {
            if (Variables != null && builder != null)
            {
                builder.Append(Variables.PrintVariables());
            }
        }

        /// <summary>
        /// No Qualifications means qualified; an exception thrown while validating counts as not
        /// qualified.
        /// </summary>
        public bool QualifiedCmd(IVariableContainer variables)
        {
            bool local_QualifiedCmd = true;

            try
            {
                if (Qualifications != null)
                {
                    local_QualifiedCmd = Qualifications.Valid(variables);
                }
            }
            catch (Exception)
            {
                local_QualifiedCmd = false;
            }

            return local_QualifiedCmd;
        }

        public void SetLineNumber(int lineNumber)
        {
            LineNumber = lineNumber;
        }
    }
    
}
