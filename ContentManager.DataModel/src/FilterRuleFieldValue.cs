using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// A <see cref="FilterRuleValue"/> representing a data source that will be read from
	/// a data table somewhere in the player, selected on behalf of the parent item
	/// referencing it.
	/// </summary>
#if EXTERNAL_PROPERTIES
  [ExternalProperty(DictionaryKeyPropertyName = "property_fieldValue")]
#endif
	public class FilterRuleFieldValue : FilterRuleValue
	{
		/// <summary>
		/// The name of the data field that this value represents.
		/// </summary>
		[ExternalProperty("property_fieldName")]
		public virtual string FieldName
		{
			get { return (_fieldName); }
			set { if (value != null) _fieldName = value; }
		}

		private string _fieldName = string.Empty;

		/// <summary>
		/// Initialize a new instance of <c>FilterRuleFieldValue</c>.
		/// </summary>
		public FilterRuleFieldValue()
		{
		}

		/// <summary>
		/// Initialize a new instance of <c>FilterRuleFieldValue</c>, specifying a field name.
		/// </summary>
		/// <param name="fieldName"></param>
		public FilterRuleFieldValue(string fieldName)
		{
			FieldName = fieldName;
		}

		public override bool Equals(object obj)
		{
			FilterRuleFieldValue fieldValue = obj as FilterRuleFieldValue;
			if (fieldValue == null) return (false);
			if (ReferenceEquals(this, obj)) return (true);

			if (FieldName != null)
				return (FieldName.Equals(fieldValue.FieldName));
			return (fieldValue.FieldName == null);
		}

		public override int GetHashCode()
		{
			if (FieldName != null)
				return (FieldName.GetHashCode());
			return (string.Empty.GetHashCode());
		}

		public override string ToString()
		{
			return "[" + FieldName + "]";
		}

		public override void Assign(object source)
		{
			if (this == source) return;
			base.Assign(source);
			FilterRuleFieldValue fieldValue = (FilterRuleFieldValue)source;
			FieldName = fieldValue.FieldName;
		}
	}
}
