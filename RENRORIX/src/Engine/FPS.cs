using RENRORIX.Contracts;
using RENRORIX.Engine;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace RENRORIX.Engine
{
    public sealed class FPS : ScreenComponent
    {
        private Single fps;
        private Single updateInterval = 1.0f;
        private Single timeSinceLastUpdate = 0.0f;
        private Single framecount = 0.0f;
        private SortedList<int, int> _FrameTimes = new SortedList<int, int>();


        Game _Game;

        //Starting the 3.0 branch, only allow fps meter to draw while not in a debug build
        //Added an extra define conditional just to make it easier to re-enable the fps meter down the road if needed.
#if !DEBUG || FPS_METER_IN_RELEASE



        private Single elapsed = 0f;

        /// <summary>
        /// Creates the FPS counter screen component.
        /// The frame rate is recalculated at an update interval. By default, the update 
        /// interval is set to 1 second.
        /// </summary>



        public FPS(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, bool synchWithVerticalRetrace, bool? isFixedTimeStep, TimeSpan targetElapsedTime)
            : base(parentScreen, contentManager, panel)
        {
            try
            {
                Microsoft.Xna.Framework.GraphicsDeviceManager graphics =
                (GraphicsDeviceManager)this._Engine.GameServices.GetService(typeof(IGraphicsDeviceManager));

                if (graphics != null)
                {
                    graphics.SynchronizeWithVerticalRetrace = synchWithVerticalRetrace;
                }

                _Game = _Engine.GameServices.GetService<Game>();
                if (isFixedTimeStep.HasValue && _Game != null)
                {
                    _Game.IsFixedTimeStep = isFixedTimeStep.Value;
                    _Game.TargetElapsedTime = targetElapsedTime;
                    graphics?.ApplyChanges();
                }
            }
            catch (Exception)
            {
                //no-op
            }
            this._Initialized = true;
            InitDeployment();
        }


        /// <summary>
        /// Overriding the Update() of the Screen Component
        /// </summary>
        /// <param name="gameTime"></param>
        public sealed override void Update(GameTime gameTime)
        {
            UpdateDeployment();
            this.elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.timeSinceLastUpdate += this.elapsed;
            base.Update(gameTime);
            this.framecount++;
            if (_FrameTimes.ContainsKey(gameTime.ElapsedGameTime.Milliseconds))
            {
                _FrameTimes[gameTime.ElapsedGameTime.Milliseconds]++;
            }
            else
            {
                _FrameTimes.Add(gameTime.ElapsedGameTime.Milliseconds, 1);
            }
            if (this.timeSinceLastUpdate >= this.updateInterval)
            {
                this.fps = ((float)this.framecount / this.timeSinceLastUpdate);
                this.framecount = 0f;
                this.timeSinceLastUpdate = 0f;
                _FrameTimes.Clear();
            }
        }

        public sealed override void Draw()
        {

            base.Draw();
        }

        public override void SignalTicketOfItemReset()
        {

        }

        private void InitDeployment()
        {

        }
        private void UpdateDeployment()
        {

        }
        /// <summary>
        /// Create the FPS counter display text
        /// </summary>
        private String CreateWindowText()
        {
            return "FPS: " + fps;
        }
#endif
    }
}
