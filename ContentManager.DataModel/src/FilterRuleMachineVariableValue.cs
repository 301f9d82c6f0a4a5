using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// A <see cref="FilterRuleValue"/> representing a named variable whose value is determined
	/// from the unique identifier of the playback device.
	/// </summary>
#if EXTERNAL_PROPERTIES
  [ExternalProperty(DictionaryKeyPropertyName = "property_machineVariable")]
#endif
	public class FilterRuleMachineVariableValue : FilterRuleValue
	{
		/// <summary>
		/// The name of the __machine variable__ that this value represents.
		/// </summary>
		[ExternalProperty("property_variable")]
		public virtual string VariableName
		{
			get { return (_variableName); }
			set { if (value != null) _variableName = value; }
		}

		private string _variableName = string.Empty;

		/// <summary>
		/// Initialize a new instance of <c>FilterRuleMachineVariableValue</c>.
		/// </summary>
		public FilterRuleMachineVariableValue()
		{
		}

		/// <summary>
		/// Initialize a new instance of <c>FilterRuleMachineVariableValue</c>, specifying a variable name.
		/// </summary>
		/// <param name="variableName"></param>
		public FilterRuleMachineVariableValue(string variableName)
		{
			VariableName = variableName;
		}

		public override bool Equals(object obj)
		{
			FilterRuleMachineVariableValue machineVariableValue = obj as FilterRuleMachineVariableValue;
			if (machineVariableValue == null) return (false);
			if (ReferenceEquals(this, obj)) return (true);

			return (EqualsHelpers.ObjectEquals(VariableName, machineVariableValue.VariableName));
		}

		public override int GetHashCode()
		{
			return EqualsHelpers.ObjectGetHashCode(_variableName);
		}

		public override string ToString()
		{
			return "Machine" + "[" + _variableName + "]";
		}

		public override void Assign(object source)
		{
			if (this == source) return;
			base.Assign(source);

			FilterRuleMachineVariableValue other = (FilterRuleMachineVariableValue)source;
			VariableName = other.VariableName;
		}
	}
}
