using System;
using System.ComponentModel;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class MachineVariableBuiltin : FieldDataBuiltin
    {
        public MachineVariableBuiltin()
        {
        }

        public MachineVariableBuiltin(string variableName)
        {
            VariableName = variableName;
        }

        private string _variableName = string.Empty;

        [ExternalProperty("property_variable")]
        public virtual string VariableName
        {
            get { return _variableName; }
            set
            {
                // Null is ignored, so the name is never null and the old value stays.
                if (value == null) return;
                _variableName = value;
            }
        }

        public override bool Equals(Object obj)
        {
            var source = obj as MachineVariableBuiltin;
            if (source == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Equality depends only on VariableName, so it matches GetHashCode.
            return EqualsHelpers.ObjectEquals(VariableName, source.VariableName);
        }

        public override int GetHashCode()
        {
            return EqualsHelpers.ObjectGetHashCode(VariableName);
        }

        /*
         * Copy a ancient version of fields from given object to this object, but only if they are not equal.
         * Triggers Change if deemed necessary.
         * This is only meant to be used by the datamodel implementations, for purposes of "copy constructor", the clone() and equals() methods.
         * The client SHOULD be using setProperties() instead.
         */
        public override void Assign(Object source)
        {
            if (this == source)
            {
                return;
            }
            base.Assign(source);
            MachineVariableBuiltin mvariableSource = (MachineVariableBuiltin)source;
            VariableName = mvariableSource.VariableName;
        }

        [XmlIgnore]
        public override string Description
        {
            get
            {
                // For example, the name "Floor" gives "Machine[Floor]".
                return "Machine[" + VariableName + "]";
            }
        }
    }
}
