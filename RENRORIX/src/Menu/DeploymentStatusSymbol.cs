/*
 * Shows an animated status icon for the main deployment process. The constructor subscribes to a
 * system event, fetches a cached deployment item from the data store and sets the event, so the
 * first Update reads the current state. Each Update polls the event without blocking. When the
 * event is signaled, Update maps the item's state machine state to an animation sequence and plays
 * it with a fade-in, and for success, partial success and failure it schedules a fade-out a few
 * seconds later. While the event or the item is still missing, Update retries fetching them on a
 * countdown. Draw renders at a separately kept fixed position.
 */
using RENRORIX.Component;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload.Deployments;
using static RENRORIX.RENRORIXDownload.Deployments.Dsm;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace RENRORIX.Menu
{
    internal class DeploymentStatusSymbol : SpriteAnimation
    {
        #region Constants & Fields & Datatypes
        /// <summary>
        /// Downloading through PartialSuccess are registered as sprite sequences in the
        /// constructor. BadDeploymentUrl has no sequence of its own and reuses the Failure frames,
        /// while Null hides the icon.
        /// </summary>
        public enum AnimatedSequences { Null = -1, Downloading, Translating, Success, Failure, PartialSuccess, BadDeploymentUrl };
        /// <summary>
        /// Seconds between starting a result sequence and the scheduled fade-out. BadDeploymentUrl
        /// and the in-progress sequences get no timeout and stay until the state changes.
        /// </summary>
        protected const int ShowFailureTimeoutSeconds = 3;
        protected const int ShowSuccessTimeoutSeconds = 2;
        protected const int ShowPartialSuccessTimeoutSeconds = 10;

        /// <summary>
        /// MaxValue means no fade-out is pending; Update resets the field to it after starting a
        /// fade.
        /// </summary>
        private DateTime _StartFadingTime = DateTime.MaxValue;

        protected IDSItem _DeploymentInfo;
        protected IDataStore _DataStore;
        protected IMCPServiceContainer _GlobalServiceContainer;
        protected IMCPSystemEvent _DeploymentStateChangeEvent;
        protected bool _NeedsToFadeSoon = false;
        protected int _FadeTimeResetValue = 90;
        protected uint _FadeDuration = 1200;
        protected int _RefreshTimeResetValue = 30;
        /// <summary>
        /// Starts at zero. With a reset value of 30 and the post-decrement check, a retry happens
        /// on the 32nd Update after each reset: the checks from 30 down to 0 fail, and −1 passes.
        /// </summary>
        protected int _RefreshTimer;
        protected int _AlphaFadeValue = 80;
        /// <summary>
        /// Compared with each newly mapped sequence, so repeated signals for the same sequence do
        /// not restart the animation, the fade or the timer.
        /// </summary>
        protected AnimatedSequences _LastProcessedState = AnimatedSequences.Null;
        private Vector2 _FixedPosition = Vector2.Zero;

        /// <summary>
        /// The previous raw state, which the mapping of FilterPartsSuccessNoChangeComplete reads
        /// before SetNewStatus overwrites it.
        /// </summary>
        private ProcessStateIDs _LastDeploymentState;

        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }

            set
            {
                // The base position is recorded first, then RecalculatePosition replaces
                // _FixedPosition with its local-coordinate form and resizes Width and Height to
                // the frame.
                base.Position = value;
                _FixedPosition = base.Position;
                RecalculatePosition();
            }
        }
        #endregion

        public DeploymentStatusSymbol(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, IMCPServiceContainer globalServiceContainer) :
            base(parentScreen, contentManager, panel)
        {
            _GlobalServiceContainer = globalServiceContainer;
            _DataStore = _GlobalServiceContainer.GetService<IDataStore>();
            var notifier = globalServiceContainer.GetService<IMCPSystemEventNotify>();
            notifier.Subscribe("DSMDeploymentStateEvent_Main", out _DeploymentStateChangeEvent);
            _DataStore.GetItem("DSMCacheDeployment_Main", out _DeploymentInfo);

            // Setting the event here makes the first Update with a loaded item process the current
            // state at once, instead of waiting for the next change.
            _DeploymentStateChangeEvent?.Event?.Set();
            base.LoadNewSprite("deploymentStatus.xnb", 5, 8, 11);
            // Each sequence spans eight consecutive frames of the sheet: 0–7, 8–15, 16–23, 24–31
            // and 32–39.
            base.AddNewSequence(AnimatedSequences.Downloading.ToString(), 0, 7);
            base.AddNewSequence(AnimatedSequences.Translating.ToString(), 8, 15);
            base.AddNewSequence(AnimatedSequences.Success.ToString(), 16, 23);
            base.AddNewSequence(AnimatedSequences.Failure.ToString(), 24, 31);
            base.AddNewSequence(AnimatedSequences.PartialSuccess.ToString(), 32, 39);
        }

        private void ScreenDimensionsChanged(uint width, uint height)
        {
            _FixedPosition = this.Position;
            RecalculatePosition();
        }

        private void RecalculatePosition()
        {
            // Converts the top-left corner, and the corner one frame size away, into local
            // coordinates. Their difference becomes Width and Height, so the size follows whatever
            // scaling ScreenToLocalCoord applies.
            Vector2 currentVector = _Engine.ScreenToLocalCoord(null, this.Position);
            Vector2 scrollPosition = _Engine.ScreenToLocalCoord(null, new Vector2(this.Position.X + this.FrameSize.X,
                                                                                     this.Position.Y + this.FrameSize.Y));
            int width = (int)(scrollPosition.X - currentVector.X);
            int height = (int)(scrollPosition.Y - currentVector.Y);
            _FixedPosition = currentVector;
            this.Width = width;
            this.Height = height;
        }

        public override void Update(GameTime gameTime)
        {
            if (_NeedsToFadeSoon)
            {
                var time = DateTime.UtcNow;
                // The fade-out starts on the first Update strictly after the scheduled time.
                // Clearing the flag first keeps it from starting again.
                if (time.CompareTo(_StartFadingTime) > 0)
                {
                    _NeedsToFadeSoon = false;
                    _StartFadingTime = DateTime.MaxValue;
                    TransHelper.FadeOut(gameTime, 0.0f, _FadeDuration);
                }
            }
            var deploymentInfo = _DeploymentInfo?.Payload as ICacheDeploymentInfo;
            // WaitOne(0) polls without blocking, and Reset clears the signal so each change is
            // handled once. This needs both the event and an ICacheDeploymentInfo payload.
            if (_DeploymentStateChangeEvent != null && deploymentInfo != null && _DeploymentStateChangeEvent.Event.WaitOne(0))
            {
                _DeploymentStateChangeEvent.Event.Reset();
                ProcessStateIDs newState;
                // Converts between the two enums by name, so a state is recognised only if
                // ProcessStateIDs has a member with the same name. When parsing fails, newState
                // keeps its default value.
                Enum.TryParse(deploymentInfo.StateMachineCurrentState.ToString(), out newState);
                SetNewStatus(newState, gameTime);
            }
            else if (_DeploymentStateChangeEvent == null || _DeploymentInfo == null)
            {
                // Runs only when the event or the item is missing; a present but unsignaled event
                // does nothing in either branch.
                if (_RefreshTimer-- < 0)
                {
                    var notifier = _GlobalServiceContainer.GetService<IMCPSystemEventNotify>();
                    if (_DeploymentStateChangeEvent == null)
                    {
                        notifier.Subscribe("DSMDeploymentStateEvent_Main", out _DeploymentStateChangeEvent);
                    }
                    if (_DeploymentInfo == null)
                    {
                        if (_DataStore == null)
                        {
                            _DataStore = _GlobalServiceContainer.GetService<IDataStore>();
                        }
                        _DataStore.GetItem("DSMCacheDeployment_Main", out _DeploymentInfo);
                    }
                    _RefreshTimer = _RefreshTimeResetValue;
                }
            }

            base.Update(gameTime);
        }

        private void SetNewStatus(ProcessStateIDs state, GameTime gameTime)
        {
            // The mapping reads _LastDeploymentState, so it must run before that field is updated
            // on the next line.
            var newSeq = GetCorrespondingSymbolAnimation(state);
            _LastDeploymentState = state;
            if (newSeq != _LastProcessedState)
            {
                _LastProcessedState = newSeq;
                // A new sequence cancels any pending fade-out from the previous one; Failure,
                // Success and PartialSuccess schedule it again below.
                _NeedsToFadeSoon = false;
                //start the new sequence
                switch (_LastProcessedState)
                {
                    case AnimatedSequences.Downloading:
                        {
                            this.Visible = true;
                            this.SetSequence(AnimatedSequences.Downloading.ToString());
                            this.SetState(PlayState.Play);
                            TransHelper.FadeIn(gameTime, _AlphaFadeValue, _FadeDuration);
                            break;
                        }
                    case AnimatedSequences.Failure:
                        {
                            this.Visible = true;
                            this.SetSequence(AnimatedSequences.Failure.ToString());
                            this.SetState(PlayState.Play);
                            _StartFadingTime = DateTime.UtcNow.AddSeconds(ShowFailureTimeoutSeconds);
                            _NeedsToFadeSoon = true;
                            TransHelper.FadeIn(gameTime, _AlphaFadeValue, _FadeDuration);
                            break;
                        }
                    // Plays the Failure frames but sets no fade time, so the icon stays visible
                    // until the state changes.
                    case AnimatedSequences.BadDeploymentUrl:
                        {
                            this.Visible = true;
                            this.SetSequence(AnimatedSequences.Failure.ToString());
                            this.SetState(PlayState.Play);
                            TransHelper.FadeIn(gameTime, _AlphaFadeValue, _FadeDuration);
                            break;
                        }
                    case AnimatedSequences.Translating:
                        {
                            this.Visible = true;
                            this.SetSequence(AnimatedSequences.Translating.ToString());
                            this.SetState(PlayState.Play);
                            TransHelper.FadeIn(gameTime, _AlphaFadeValue, _FadeDuration);
                            break;
                        }
                    case AnimatedSequences.Success:
                        {
                            this.Visible = true;
                            this.SetSequence(AnimatedSequences.Success.ToString());
                            this.SetState(PlayState.Play);
                            _StartFadingTime = DateTime.UtcNow.AddSeconds(ShowSuccessTimeoutSeconds);
                            _NeedsToFadeSoon = true;
                            TransHelper.FadeIn(gameTime, _AlphaFadeValue, _FadeDuration);
                            break;
                        }
                    case AnimatedSequences.PartialSuccess:
                        {
                            this.Visible = true;
                            this.SetSequence(AnimatedSequences.PartialSuccess.ToString());
                            this.SetState(PlayState.Play);
                            _StartFadingTime = DateTime.UtcNow.AddSeconds(ShowPartialSuccessTimeoutSeconds);
                            _NeedsToFadeSoon = true;
                            TransHelper.FadeIn(gameTime, _AlphaFadeValue, _FadeDuration);
                            break;
                        }
                    // Reached for Null, which comes from states with no mapping; it hides the icon
                    // and stops the animation.
                    default:
                        {
                            this.Visible = false;
                            this.SetState(PlayState.Stop);
                            break;
                        }
                }
            }
        }

        private AnimatedSequences GetCorrespondingSymbolAnimation(ProcessStateIDs state)
        {
            // Any state not listed below maps to Null.
            var newSeq = AnimatedSequences.Null;
            switch (state)
            {
                case ProcessStateIDs.ProcessStart:
                    {
                        newSeq = AnimatedSequences.Downloading;
                        break;
                    }
                case ProcessStateIDs.ProcessingError:
                case ProcessStateIDs.ItemSPLError:
                    {
                        newSeq = AnimatedSequences.Failure;
                        break;
                    }
                case ProcessStateIDs.ItemSPLUrlError:
                    {
                        newSeq = AnimatedSequences.BadDeploymentUrl;
                        break;
                    }
                case ProcessStateIDs.ProcessCSQF:
                case ProcessStateIDs.ProcessDebug:
                case ProcessStateIDs.ProcessELB:
                case ProcessStateIDs.ProcessText:
                case ProcessStateIDs.ProcessTextComplete:
                    {
                        newSeq = AnimatedSequences.Translating;
                        break;
                    }
                case ProcessStateIDs.FilterPartsSuccessNoChange:
                    {
                        newSeq = AnimatedSequences.PartialSuccess;
                        break;
                    }
                case ProcessStateIDs.FilterPartsSuccessNoChangeComplete:
                    {
                        newSeq = AnimatedSequences.PartialSuccess;
                        // Complete shows partial success only right after
                        // FilterPartsSuccessNoChange and failure right after ItemSPLError; after
                        // any other state it counts as full success.
                        if (_LastDeploymentState == ProcessStateIDs.ItemSPLError)
                        {
                            newSeq = AnimatedSequences.Failure;
                        }
                        else if (_LastDeploymentState != ProcessStateIDs.FilterPartsSuccessNoChange)
                        {
                            newSeq = AnimatedSequences.Success;
                        }
                        break;
                    }
                default:
                    //do nothing
                    break;
            }
            return newSeq;
        }




        public override void Dispose()
        {
            if (_Engine != null)
            {
                // Detaches the ScreenDimensionsChanged handler from the engine before the base
                // class disposes.
                _Engine.ScreenDimensionsChanged -= ScreenDimensionsChanged;
            }
            base.Dispose();
        }

        public override void Draw()
        {
            // The frame index check keeps _Frames from being read past its last frame. Drawing
            // uses _FixedPosition rather than Position.
            if (this.Visible && _ImageTexture != null && CurrentFrame < TotalFrames)
            {
                _Engine.DrawSpriteObject(Panel, _ImageTexture, _FixedPosition, _Frames[CurrentFrame], ScreenComponentColor,
                                         this.Rotation, this.Origin, this.Scale, SpriteEffects.None, this.Depth, endDrawHere: true);

            }
        }
    }
}
