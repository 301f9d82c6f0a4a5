using System;
using System.Xml.Serialization;
using ContentManager.Util;


namespace ContentManager.DataModel
{
	/// <summary>
	/// A <see cref="FilterRuleValue"/> representing a constant value typed by a user.
	/// </summary>
#if EXTERNAL_PROPERTIES
  [ExternalProperty(DictionaryKeyPropertyName = "property_literal")]
#endif
	public class FilterRuleLiteralValue : FilterRuleValue
	{
		/// <summary>
		/// The literal value that this value represents.
		/// </summary>
		[ExternalProperty("property_literalValue")]
		public virtual object LiteralValue
		{
			get { return _literalValue; }
			set { _literalValue = value; }
		}

		private object _literalValue = string.Empty;

		/// <summary>
		/// Initialize a new instance of <c>FilterRuleLiteralValue</c>.
		/// </summary>
		public FilterRuleLiteralValue()
		{
		}

		/// <summary>
		/// Initialize a new instance of <c>FilterRuleLiteralValue</c>, specifying a literal value.
		/// </summary>
		/// <param name="val"></param>
		public FilterRuleLiteralValue(object val)
		{
			LiteralValue = val;
		}

		/// <summary>
		/// The literal value, in string form.
		/// </summary>
		[XmlIgnore]
		public virtual string SerializableLiteralValue
		{
			get
			{
				string serializable;
				if (_literalValue is double)
					serializable = ((double) _literalValue).ToString(I18n.InvariantCulture);
				else if (_literalValue is int)
					serializable = ((int) _literalValue).ToString(I18n.InvariantCulture);
				else
					serializable = _literalValue.ToString();
				return serializable;
			}

			set { _literalValue = value; }
		}

		public override bool Equals(object obj)
		{
			FilterRuleLiteralValue other = obj as FilterRuleLiteralValue;
			if (other == null) return (false);
			if (ReferenceEquals(this, obj)) return (true);

			if (LiteralValue != null)
				return (LiteralValue.ToString().Equals(other.LiteralValue.ToString()));
			return (other.LiteralValue == null);
		}

		public override int GetHashCode()
		{
			if (LiteralValue != null)
				return (LiteralValue.ToString().GetHashCode());
			return (string.Empty.GetHashCode());
		}

		public override string ToString()
		{
			return ("'" + LiteralValue.ToString() + "'");
		}

		public override void Assign(object source)
		{
			if (this == source) return;
			base.Assign(source);

			FilterRuleLiteralValue other = (FilterRuleLiteralValue)source;
			LiteralValue = other.LiteralValue;
		}
	}
}
