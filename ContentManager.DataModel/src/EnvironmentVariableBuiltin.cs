/*
 * A builtin field-data item that names an environment variable. VariableName is its only state,
 * and it drives equality, hashing, copying and the Description text. The setter ignores null, so
 * the name is never null after construction from either constructor.
 */
namespace ContentManager.DataModel
{
    public class EnvironmentVariableBuiltin : FieldDataBuiltin
    {
        #region Serialized fields

        private string _variableName = string.Empty;
        [ExternalProperty("property_variable")]
        public virtual string VariableName
        {
            get { return _variableName; }
            set 
            {
                // Null is ignored, and the previous name is kept.
                if (value != null)
                {
                    _variableName = value;
                }
            }
        }

        #endregion

        #region Constructors

        public EnvironmentVariableBuiltin()
            : base()
        {
        }

        public EnvironmentVariableBuiltin(string variableName)
        {
            VariableName = variableName;
        }

        #endregion

        public override bool Equals (object obj)
        {
            var otherAsNoData = obj as EnvironmentVariableBuiltin;
            if (otherAsNoData == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // ObjectEquals tolerates null, so two unset names compare equal.
            return EqualsHelpers.ObjectEquals(VariableName, otherAsNoData.VariableName);
        }

        public override int GetHashCode ()
        {
            return EqualsHelpers.ObjectGetHashCode(VariableName);
        }


        /// <summary>
        /// Copies the base members, then the variable name. The source must be an
        /// EnvironmentVariableBuiltin, or the cast throws.
        /// </summary>
        public override void Assign (object source)
        {
            if (this != source)
            {
                base.Assign(source);

                var dataAsEnvironmentVariableBuiltin = (EnvironmentVariableBuiltin)source;
                this.VariableName = dataAsEnvironmentVariableBuiltin.VariableName;
            }
        }

        public override string Description
        {
            // For example, VariableName "PATH" gives "Environment[PATH]".
            get { return "Environment[" + VariableName + "]"; }
        }
    }
}
