/*
 * Built-in field for a row count that can be limited to visible rows, shown then as bands.
 * Equality, hashing and cloning depend only on that flag.
 */
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	public class TotalRowsBuiltin : FieldDataBuiltin
  {
    /// <summary>
    /// Marked XmlIgnore, so XmlSerializer does not write the flag, and a deserialized instance
    /// starts at false.
    /// </summary>
    private bool _isOnlyVisibleRows = false;
  	[XmlIgnore]
  	public virtual bool IsOnlyVisibleRows { get { return _isOnlyVisibleRows; } set { _isOnlyVisibleRows = value; } }

		public override string Description
		{
			get { return _isOnlyVisibleRows ? "[Total bands]" : "[Total rows]"; }
		}

    public override bool Equals(object obj)
    {
      TotalRowsBuiltin other = obj as TotalRowsBuiltin;
      if (other == null)
        return false;
      
      if (ReferenceEquals(this, obj))
        return true;

      return
        IsOnlyVisibleRows == other.IsOnlyVisibleRows;
    }

    public override int GetHashCode()
    {
      return IsOnlyVisibleRows.GetHashCode();
    }

  	public override object Clone()
  	{
  		return new TotalRowsBuiltin { IsOnlyVisibleRows = IsOnlyVisibleRows };
  	}
  }
}
