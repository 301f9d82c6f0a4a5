/*
 * Presents the subset of the inherited ItemData entries that are tabular column definitions as
 * ColumnData, exposes them to XmlSerializer as a plain array, and adds caption and field row
 * heights. Variable resolution and the text summary each walk ColumnData after the base class has
 * done its own work.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	public class TabularEventListLayout : EventListLayout
	{
		[XmlIgnore]
		public virtual IList<TabularEventListColumnData> ColumnData {
			// Builds a new list on every read by filtering ItemData down to column entries, so
			// adding to or removing from the returned list does not change the layout; assign the
			// property instead.
			get {
				IList<TabularEventListColumnData> result = new List<TabularEventListColumnData>();
				foreach(FieldData data_item in ItemData)
				{
					if(data_item is TabularEventListColumnData)
						result.Add((TabularEventListColumnData) data_item);
				}
				
				return result;
			}

			// Replaces ItemData wholesale, so any non-column entries it held are dropped; a null
			// value leaves an empty list.
			set {
				IList<FieldData> data = new List<FieldData>();
				if(value != null)
				{
					foreach(TabularEventListColumnData datum in value)
						data.Add(datum);
				}
				ItemData = data;
			}
		}
		
		/// <summary>
		/// XmlSerializer round-trips the columns through this array, because the ColumnData list
		/// itself is marked XmlIgnore.
		/// </summary>
		[XmlArray("ColumnData")]
		public virtual TabularEventListColumnData[] SerializableColumnData
		{
			get { return new List<TabularEventListColumnData>(ColumnData).ToArray(); }
			set { ColumnData = new List<TabularEventListColumnData>(value); }
		}
		
		private int _captionHeight = 24;
		public virtual int CaptionHeight { get { return _captionHeight; } set { _captionHeight = value; } }
		
		private int _fieldHeight = 24;
		public virtual int FieldHeight { get { return _fieldHeight; } set { _fieldHeight = value; } }
		
		protected internal override void ResolveFromVariables (IPlayerContext context)
		{
			base.ResolveFromVariables(context);

			foreach(TabularEventListColumnData column_data in ColumnData)
			{
				column_data.ResolveFromVariables(context);
			}
		}
		
		public override string ToString()
		{
			// Columns without a field name are skipped; two named columns give, for example,
			// Tabular layout: Name,Date.
			IEnumerable<string> names = ColumnData.Where(data => string.IsNullOrEmpty(data.FieldName) == false).Select(data => data.FieldName);
			string names_joined = names.Any() ? string.Join(",", names) : "no fields selected";	
			return "Tabular layout: " + names_joined;
		}
		
		public override void Assign (object source)
		{
			base.Assign (source);
			
			if(source == null)
				return;
			
			// Heights are copied only when the source is another tabular layout; column data is
			// not copied here.
			if(source is TabularEventListLayout)
			{
				TabularEventListLayout source_t = (TabularEventListLayout) source;
				CaptionHeight = source_t.CaptionHeight;
				FieldHeight = source_t.FieldHeight;
			}
		}

	}
}
