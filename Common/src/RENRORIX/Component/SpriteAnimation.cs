/*
 * Cuts a loaded texture into a grid of equal frames and steps through them over time, either
 * across the whole sheet or within a named range of frame indices. LoadNewSprite builds the frame
 * rectangles, clears every sequence, registers the default SHEET sequence and sets the frame rate;
 * AddNewSequence and SetSequence then define and select ranges. While playing, Update spends
 * elapsed milliseconds to advance the frame, and AdjustCurrentFrameBy keeps the index within the
 * selected range. Draw renders the current frame's rectangle, and Width and Height are turned into
 * scale factors against the frame size.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;

namespace RENRORIX.Component
{
    public class SpriteAnimation : ScreenComponent
    {
        /// <summary>
        /// The aliases share values with STOP and PLAY, so a case for STOP also matches Stop and
        /// Stopped.
        /// </summary>
        public enum PlayState
        {
            STOP,
            PAUSE,
            PLAY,

            // Other names callers use.
            Stop = STOP,
            Stopped = STOP,
            Play = PLAY,
            Playing = PLAY
        }

        /// <summary>
        /// An inclusive range of frame indices under an identifier; it cannot be changed once
        /// built.
        /// </summary>
        public class AnimationSequence
        {
            private string _UniqueID;
            public string UniqueID
            {
                get { return _UniqueID; }
            }

            private int _StartFrame;
            public int StartFrame
            {
                get { return _StartFrame; }
            }

            private int _EndFrame;
            public int EndFrame
            {
                get { return _EndFrame; }
            }

            public AnimationSequence(string uniqueID, int startFrame, int endFrame)
            {
                // An empty identifier gets a fresh GUID and negative frames become 0; start is not
                // checked against end.
                if (string.IsNullOrEmpty(uniqueID))
                {
                    uniqueID = Guid.NewGuid().ToString();
                }
                if (startFrame < 0)
                {
                    startFrame = 0;
                }
                if (endFrame < 0)
                {
                    endFrame = 0;
                }
                _UniqueID = uniqueID;
                _StartFrame = startFrame;
                _EndFrame = endFrame;
            }
        }

        /// <summary>
        /// Read from the first frame, because LoadNewSprite makes every frame the same size; it is
        /// zero before any sprite is loaded.
        /// </summary>
        public Vector2 FrameSize
        {
            get
            {
                Vector2 outValue = Vector2.Zero;
                if (_Frames.Count > 0)
                {
                    outValue = new Vector2(_Frames[0].Width, _Frames[0].Height);
                }

                return outValue;
            }
        }

        public int CurrentFrame
        {
            get { return _CurrentFrame; }
        }

        public int TotalFrames
        {
            get { return _Frames.Count; }
        }

        public override int Width
        {
            get { return _Width; }
            set
            {
                _Width = value;
                // Scale is recalculated only when a texture and a frame width exist, so a Width
                // set before loading is stored but leaves Scale unchanged. For example, Width 128
                // with 64-pixel frames gives a horizontal scale of 2.
                if (_Width > 0
                    && _ImageTexture != null
                    && FrameSize.X > 0)
                {
                    Scale = new Vector2(_Width / FrameSize.X, Scale.Y);
                }
            }
        }

        public override int Height
        {
            get { return _Height; }
            set
            {
                _Height = value;
                if (_Height > 0
                    && _ImageTexture != null
                    && FrameSize.Y > 0)
                {
                    Scale = new Vector2(Scale.X, _Height / FrameSize.Y);
                }
            }
        }

        protected Texture2D _ImageTexture;
        /// <summary>
        /// Frames are stored in row-major order, so index = row * columns + column.
        /// </summary>
        protected List<Rectangle> _Frames = new List<Rectangle>();
        protected List<AnimationSequence> _Sequences = new List<AnimationSequence>();
        /// <summary>
        /// Null means the whole sheet plays; LoadNewSprite resets it to null even though it adds
        /// the SHEET sequence.
        /// </summary>
        private AnimationSequence _CurrentSequence;
        private int _CurrentFrame;
        private int _FramesPerSecond;
        private int _MillisecondsBetweenFrames;
        /// <summary>
        /// Countdown to the next frame advance; Update subtracts elapsed time and advances once it
        /// drops below zero.
        /// </summary>
        private int _MillisecondsToNextFrame;
        public const string SpriteSheetID = "SHEET";
        /// <summary>
        /// Starts as STOP, the enum's zero value, so nothing advances until SetState(PLAY) is
        /// called.
        /// </summary>
        protected PlayState _CurrentPlayState;


        /// <summary>
        /// Constructor
        /// </summary>
        public SpriteAnimation(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel)
            : base(parentScreen, contentManager, panel)
        {
            //Set flag to loaded
            Initialized = true;
        }

        public void LoadNewSprite(string _location, int _Rows = 1, int _Columns = 1, int _framesPerSecond = 0)
        {
            try
            {

                if (!string.IsNullOrEmpty(_location))
                {
                    // Exceptions from loading or slicing are caught below and logged at debug
                    // level; if one occurs before the assignments, the previous sprite stays in
                    // place.
                    Texture2D newTexture = _ContentManager.Load<Texture2D>(this, _location);

                    if (newTexture != null)
                    {
                        if (_Rows < 1)
                        {
                            _Rows = 1;
                        }

                        if (_Columns < 1)
                        {
                            _Columns = 1;
                        }

                        // Integer division drops remainders: a 250 by 128 texture with 4 columns
                        // and 2 rows gives 62 by 64 frames, and the last 2 pixel columns are never
                        // drawn.
                        int newFrameWidth = newTexture.Width / _Columns;
                        int newFrameHeight = newTexture.Height / _Rows;

                        List<Rectangle> newFrameList = new List<Rectangle>();

                        Rectangle newFrame = new Rectangle(0, 0, newFrameWidth, newFrameHeight);

                        for (int rowCounter = 0; rowCounter < _Rows; ++rowCounter)
                        {
                            for (int columnCounter = 0; columnCounter < _Columns; ++columnCounter)
                            {
                                newFrame.X = (columnCounter * newFrameWidth);
                                newFrame.Y = (rowCounter * newFrameHeight);

                                // Rectangle is a struct, so each Add stores a copy and reusing
                                // newFrame does not alter earlier entries.
                                newFrameList.Add(newFrame);
                            }
                        }

                        // Rows and columns were clamped to at least 1, so this list always holds
                        // at least one frame here.
                        if (newFrameList.Count > 0)
                        {
                            _ImageTexture = newTexture;

                            _CurrentFrame = 0;

                            _Frames.Clear();
                            foreach (Rectangle frame in newFrameList)
                            {
                                _Frames.Add(new Rectangle(frame.X, frame.Y, frame.Width, frame.Height));
                            }

                            // The old sequences index the previous sheet, so they are discarded.
                            // The frames must be filled first, because ConfirmDefaultSheet's range
                            // is checked against TotalFrames.
                            _Sequences.Clear();
                            _CurrentSequence = null;
                            ConfirmDefaultSheet();

                            // This also resets the countdown, so the new sprite waits a full
                            // interval before its first advance.
                            SetNewFPS(_framesPerSecond);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.Debug(
                    string.Format(
                        "Could not load sprite {0}. Error: {1}",
                        _location == null ? "NULL" : _location, ex.Message)
                    );
                }
            }
        }


        public void SetNewFPS(int _framesPerSecond)
        {
            if (_framesPerSecond < 0)
            {
                _framesPerSecond = 0;
            }

            _FramesPerSecond = _framesPerSecond;

            if (_FramesPerSecond != 0)
            {
                // Integer division: 30 fps gives 33 ms per frame, and any rate above 1000 gives 0.
                _MillisecondsBetweenFrames = 1000 / _FramesPerSecond;
            }
            else
            {
                // At 0 fps Update skips advancing, so the frame holds; 1000 keeps the stored
                // interval non-zero.
                _MillisecondsBetweenFrames = 1000;
            }

            _MillisecondsToNextFrame = _MillisecondsBetweenFrames;
        }

        public override void Update(GameTime gameTime)
        {
            if (_CurrentPlayState == PlayState.PLAY
                && _FramesPerSecond != 0)
            {
                _MillisecondsToNextFrame -= gameTime.ElapsedGameTime.Milliseconds;
                // The test is strictly below zero, so a countdown that lands exactly on 0 waits
                // for the next update.
                if (_MillisecondsToNextFrame < 0)
                {
                    _MillisecondsToNextFrame += _MillisecondsBetweenFrames;

                    //advance normally
                    AdjustCurrentFrameBy(1);

                    // Catch-up after a long frame. With 100 ms per frame, a full countdown and a
                    // 350 ms step: 100 - 350 = -250, plus 100 gives -150 and one advance. Then 150
                    // / 100 = 1 more frame, and the countdown becomes 150 - 100 = 50.
                    if (_MillisecondsToNextFrame < 0
                        && _MillisecondsBetweenFrames != 0)
                    {
                        //Calculate the extra frames to advance by
                        int framesToAdvance = _MillisecondsToNextFrame * -1 / _MillisecondsBetweenFrames;

                        AdjustCurrentFrameBy(framesToAdvance);

                        _MillisecondsToNextFrame = -_MillisecondsToNextFrame - (_MillisecondsBetweenFrames * framesToAdvance);
                    }
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Adds the offset, then wraps the index into the selected sequence, or into the whole
        /// sheet when none is selected, working with indices relative to the range start.
        /// </summary>
        private void AdjustCurrentFrameBy(int offset)
        {
            _CurrentFrame += offset;

            int relativeEndFrame = 0;
            int relativeCurrentFrame = 0;

            //If the sequence is not null, use it
            if (_CurrentSequence != null)
            {
                relativeEndFrame = _CurrentSequence.EndFrame - _CurrentSequence.StartFrame;
                relativeCurrentFrame = _CurrentFrame - _CurrentSequence.StartFrame;
            }
            else //Use the whole sprite sheet
            {
                relativeCurrentFrame = _CurrentFrame;
                relativeEndFrame = TotalFrames - 1;
            }

            //Adjust the frame so that we stay in the bounds
            if (relativeEndFrame == 0)
            {
                // A range of a single frame pins the index to its start.
                relativeCurrentFrame = 0;
            }
            else if (relativeCurrentFrame > relativeEndFrame)
            {
                // Overshoot wraps by this formula: with end 4, index 5 becomes 5 % 4 - 1 = 0, the
                // range start.
                relativeCurrentFrame = (relativeCurrentFrame % relativeEndFrame) - 1;
                if (relativeCurrentFrame < 0)
                {
                    relativeCurrentFrame = 0;
                }
            }
            else if (relativeCurrentFrame < 0)
            {
                // With the whole sheet and end 4, index -1 becomes 4 - (1 % 4) - 1 = 2.
                relativeCurrentFrame = relativeEndFrame - ((_CurrentFrame * -1) % relativeEndFrame) - 1;
            }

            //Transform the frame back relative to our sequence and set it
            if (_CurrentSequence != null)
            {
                _CurrentFrame = relativeCurrentFrame + _CurrentSequence.StartFrame;
            }
            else
            {
                _CurrentFrame = relativeCurrentFrame;
            }
        }

        public void SetState(PlayState _newState)
        {
            _CurrentPlayState = _newState;
            switch (_CurrentPlayState)
            {
                case PlayState.STOP:
                    // Stopping returns to frame 0 of the sheet whichever sequence is selected;
                    // PAUSE keeps the current frame.
                    _CurrentFrame = 0;
                    break;
                case PlayState.PAUSE:
                case PlayState.PLAY:
                default:
                    break;
            }
        }

        /// <summary>
        /// A sequence of the one frame.
        /// </summary>
        public void AddNewSequence(string _ID, int _frame)
        {
            AddNewSequence(_ID, _frame, _frame);
        }

        public void AddNewSequence(string _ID, int _startFrame, int _endFrame)
        {
            // Invalid input is ignored without notice: a bound outside 0 to TotalFrames - 1, an
            // empty ID or an ID already present leaves the list unchanged. Before any sprite is
            // loaded TotalFrames is 0, so every call is rejected.
            Boolean succeeded = true;

            if (_startFrame < 0 || _startFrame >= TotalFrames)
            {
                succeeded = false;
            }
            if (_endFrame < 0 || _endFrame >= TotalFrames)
            {
                succeeded = false;
            }
            if (!string.IsNullOrEmpty(_ID))
            {
                foreach (AnimationSequence item in _Sequences)
                {
                    if (item.UniqueID.Equals(_ID))
                    {
                        succeeded = false;
                    }
                }
            }
            else
            {
                succeeded = false;
            }


            if (succeeded)
            {
                _Sequences.Add(new AnimationSequence(_ID, _startFrame, _endFrame));
            }
        }

        public void SetSequence(string _ID)
        {
            // An unknown ID leaves the current sequence, frame and countdown untouched.
            foreach (AnimationSequence sequence in _Sequences)
            {
                if (sequence.UniqueID.Equals(_ID))
                {
                    _CurrentSequence = sequence;

                    // Restarts the countdown and jumps to the sequence start;
                    // AdjustCurrentFrameBy(0) then applies the range rules without moving.
                    _MillisecondsToNextFrame = _MillisecondsBetweenFrames;
                    _CurrentFrame = sequence.StartFrame;
                    AdjustCurrentFrameBy(0);
                    break;
                }
            }
        }

        public void RemoveSequence(string _ID)
        {
            // The SHEET sequence is never removed, so the whole-sheet range stays selectable.
            if (_ID == SpriteSheetID)
            {
                return;
            }

            int indexOfSequence = -1;
            int searchIndex = 0;
            foreach (AnimationSequence sequence in _Sequences)
            {
                if (sequence.UniqueID.Equals(_ID))
                {
                    indexOfSequence = searchIndex;
                    break;
                }
                ++searchIndex;
            }

            if (indexOfSequence != -1)
            {
                // Removing the selected sequence does not clear _CurrentSequence, so playback
                // continues within its range.
                _Sequences.RemoveAt(indexOfSequence);
            }
        }

        /// <summary>
        /// Make sure our reference animation sequence is stored
        /// </summary>
        private void ConfirmDefaultSheet()
        {
            if (_Sequences != null
                && _Frames != null)
            {
                // Adds SHEET spanning every frame unless a sequence with that ID already exists.
                if (_Sequences.Count == 0)
                {
                    AddNewSequence(SpriteSheetID, 0, _Frames.Count - 1);
                }
                else
                {
                    Boolean containsTheSpriteSheet = false;
                    foreach (AnimationSequence sequence in _Sequences)
                    {
                        if (sequence.UniqueID.Equals(SpriteSheetID))
                        {
                            containsTheSpriteSheet = true;
                            break;
                        }
                    }

                    if (!containsTheSpriteSheet)
                    {
                        AddNewSequence(SpriteSheetID, 0, _Frames.Count - 1);
                    }
                }
            }
        }

        public override void Draw()
        {
            // The index check keeps Draw from reading past the frame list.
            if (Visible
                && _ImageTexture != null
                && _CurrentFrame < _Frames.Count)
            {
                _Engine.DrawSpriteObject(Panel, _ImageTexture, Position,
                    _Frames[_CurrentFrame], ScreenComponentColor,
                    Rotation, Origin, Scale, SpriteEffects.None,
                    Depth, null, false, false, true);
            }
        }
        /// <summary>
        /// Called by the IGameScreen when we need to set the Component back to "like new" state
        /// </summary>
        public override void SignalTicketOfItemReset()
        {
        }
    }
}
