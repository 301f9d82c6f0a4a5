/*
 * Draws the mouse cursor as an animated sprite with two sequences from one sprite sheet: NORMAL,
 * starting at frame 0 and held still, and BUSY, starting at frame 1 and played. The constructor
 * places the sprite at the current mouse position and centres its origin. SetNewCursorState
 * switches both the sequence and the play state, but only when the requested state differs from
 * the current one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX.Contracts;
using RENRORIX.Engine;
using RENRORIX.Component;

namespace RENRORIX
{
    public class SystemCursor : BasicCursor
    {

        public enum AnimationStates
        {
            NORMAL,
            BUSY,
        }

        /// <summary>
        /// Defaults to NORMAL, the first enum value, which matches the sequence set in the
        /// constructor. An initial SetNewCursorState(NORMAL) therefore changes nothing.
        /// </summary>
        AnimationStates _AnimationState;

        /// <summary>
        /// This cursor will be used throughout the infotainment to show the busy and normal icons.
        /// </summary>
        /// <param name="parentScreen"></param>
        /// <param name="contentManager"></param>
        /// <param name="panel"></param>
        public SystemCursor(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            LoadNewSprite("Pen Cursor Animated.xnb", 2, 4, 15);
            AddNewSequence(AnimationStates.NORMAL.ToString(), 0);
            AddNewSequence(AnimationStates.BUSY.ToString(), 1, 7);

            SetSequence(AnimationStates.NORMAL.ToString());

            CurrentMouseState = _Engine.InputMgr.GetCurrentMouseState(this);
            Position = new Vector2(CurrentMouseState.X, CurrentMouseState.Y);
            // The origin at half the frame size makes Position the centre of the sprite rather
            // than its top-left corner.
            Origin = new Vector2(FrameSize.X / 2, FrameSize.Y / 2);
            // A uniform scale of 10/15, about 0.667, so each frame is drawn at two thirds of its
            // size.
            Scale = new Vector2(10.0f / 15f, 10.0f / 15f);
            Depth = 0f;

            Initialized = true;
        }

        #region Methods
        /// <summary>
        /// Set the cursor state and animation
        /// </summary>
        public void SetNewCursorState(AnimationStates _newState)
        {
            // Repeating the current state does not restart its sequence.
            if (_newState != _AnimationState)
            {
                _AnimationState = _newState;
                SetSequence(_AnimationState.ToString());

                switch (_AnimationState)
                {
                    case AnimationStates.NORMAL:
                        // Stopping NORMAL holds its frame, while BUSY plays its frames.
                        SetState(SpriteAnimation.PlayState.Stopped);
                        break;

                    case AnimationStates.BUSY:
                        SetState(SpriteAnimation.PlayState.Playing);
                        break;
                }
            }
        }


        #endregion

        #region Update and Draw
        /// <summary>
        /// Both overrides only forward to BasicCursor.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        public override void Draw()
        {
            base.Draw();
        }
        #endregion

    }
}
