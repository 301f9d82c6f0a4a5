/*
 * A region component that stays hidden and reports itself as not started for its first three
 * Update calls, then follows the base visibility.
 */
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Common.Component
{
    public class TemplateComponent : RegionComponent
    {
        /// <summary>
        /// Counts down once per Update and stops at zero. After the third Update, IsStarted turns
        /// true and Visible follows base.Visible.
        /// </summary>
        int _DelayDrawingCount = 3;

        public TemplateComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, string name, PanelScaler parentscaler = null, int startingwidth = 0, int startingheight = 0) : base(parentScreen, contentManager, name, parentscaler, startingwidth, startingheight)
        {
            // The panel's construction kept the hidden state the delay reports; the delay alone hides it.
            base.Visible = true;
        }

        public TemplateComponent(RENRORIXGameEngine engine, IMCPContentMgr contentManager, string name, PanelScaler parentscaler = null, int startingwidth = 0, int startingheight = 0) : base(engine, contentManager, name, parentscaler, startingwidth, startingheight)
        {
            base.Visible = true;
        }

        public override void Update(GameTime gameTime)
        {
            // Decrementing before base.Update lets the base logic of the third Update already see
            // the component as started.
            if (_DelayDrawingCount > 0)
                _DelayDrawingCount--;
            base.Update(gameTime);
        }


        public override bool Visible {
            get => _DelayDrawingCount <= 0 && base.Visible;
            // The setter writes through to the base value, so a value set during the delay takes
            // effect once the count reaches zero.
            set => base.Visible = value;
        }

        public override bool IsStarted {
            get => _DelayDrawingCount <= 0;
        }
    }
}
