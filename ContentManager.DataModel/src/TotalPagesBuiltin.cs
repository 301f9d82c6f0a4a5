/*
 * Built-in field shown as [Total pages]; it holds no state, so Clone returns a fresh instance.
 */
namespace ContentManager.DataModel
{
	public class TotalPagesBuiltin : FieldDataBuiltin
	{
		public const string TotalPagesKey = "_TotalPages";
		
		public override string Description
		{
			get { return "[Total pages]"; }
		}
		
		public override object Clone()
		{
			return new TotalPagesBuiltin();
		}
	}
}
