/*
 * Region item whose child component is a template component. Both constructors tag the item as a
 * Template region. The creation override replaces any earlier child and makes its panel the item's
 * scaler.
 */
using Common.Component;
using Common.DataManagement;
using Common.Engine;
using RENRORIX.Behaviors;
using RENRORIX.Component;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ContentManager.DataModel;

namespace RENRORIX.ContentItem
{
	public class TemplateItem : RegionItem
	{
		public TemplateItem(IGameScreen gameScreen, IContentItemNotify notify, string name, IMCPContentMgr mgr, RENRORIX.PanelScaler parentScaler)
			: base(gameScreen, notify, name, mgr, parentScaler)
		{
			_PanelItemType = RegionItemType.Template;
		}

		public TemplateItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
			: base(gameScreen, parent, notify, mgr)
		{
			_PanelItemType = RegionItemType.Template;
		}
			
		protected override void CreateChildComponent(string itemName, int startingwidth, int startingheight)
		{
			// The previous component is disposed before replacement, so repeated calls do not keep
			// old ones alive.
			RegionCmp?.Dispose();
			// Reads the current Scaler as the parent before the next line overwrites it, so these
			// two steps must stay in this order.
			RegionCmp = new TemplateComponent(AttachedScreen, _ContentMgr, itemName, Scaler as RENRORIX.PanelScaler, startingwidth, startingheight);
			// After this, Scaler on this item refers to the template's own panel.
			Scaler = RegionCmp.Panel;
		}
	}
}
