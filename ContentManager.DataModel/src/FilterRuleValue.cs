/*
 * Abstract base for the values a filter rule operand can hold; the XmlInclude list lets
 * XmlSerializer write and read any of the six listed subtypes through a base-typed reference.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Values which a <see cref="FilterRuleOperand"/> may represent.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(FilterRuleBuiltinValue))]
	[XmlInclude(typeof(FilterRuleMachineVariableValue))]
	[XmlInclude(typeof(FilterRuleDayValue))]
	[XmlInclude(typeof(FilterRuleDateValue))]
	[XmlInclude(typeof(FilterRuleFieldValue))]
	[XmlInclude(typeof(FilterRuleLiteralValue))]
	public abstract class FilterRuleValue : BaseLevel
	{
		/// <summary>
		/// Inherited.
		/// </summary>
		[XmlIgnore]
		public override bool NameSpecified
		{
			// Always false, so XmlSerializer omits Name for every value subtype.
			get { return false; }
		}

		protected FilterRuleValue()
		{
		}
	}
}
