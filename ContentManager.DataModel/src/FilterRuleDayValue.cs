using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// A <see cref="FilterRuleValue"/> representing a day, which is described as an offset from today.
	/// </summary>
#if EXTERNAL_PROPERTIES	
  [ExternalProperty(DictionaryKeyPropertyName = "property_day")]
#endif
	public class FilterRuleDayValue : FilterRuleValue
	{
		private int _offset;

		///<summary>
		/// The number of days, positive or negative, offset from today.
		///</summary>
		[ExternalProperty("property_dayOffset")]
		public virtual int Offset
		{
			get { return _offset; }
			set { _offset = value; }
		}

		/// <summary>
		/// The offset, in string form.
		/// </summary>
		[XmlIgnore]
		public virtual string OffsetString
		{
			get { return _offset.ToString(); }
			set { int.TryParse(value, out _offset); }
		}

		public override bool Equals(object obj)
		{
			FilterRuleDayValue other = obj as FilterRuleDayValue;
			if (other == null) return (false);
			if (ReferenceEquals(this, obj)) return (true);
			return (Offset == other.Offset);
		}

		public override int GetHashCode()
		{
			return (Offset.GetHashCode());
		}

		public override string ToString()
		{
			string text;
			if (Offset == 0)
				text = "Today";
			else if (Offset == 1)
				text = "Tomorrow";
			else if (Offset == -1)
				text = "Yesterday";
			else
			{
				int abs = Math.Abs(Offset);
				string days = abs == 1 ? "day" : "days";
				string fromBefore = Offset > 0 ? "from" : "before";
				text = string.Format("{0} {1} {2} today", abs, days, fromBefore);
			}
			return text;
		}

		public override void Assign(object source)
		{
			if (this == source) return;
			base.Assign(source);

			FilterRuleDayValue castSource = (FilterRuleDayValue)source;
			_offset = castSource._offset;
		}
	}
}
