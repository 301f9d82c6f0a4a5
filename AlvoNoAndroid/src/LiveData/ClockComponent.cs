namespace AlvoNo.LiveData
{
    using System;
    using ContentManager.DataModel;
    using ZalvaTro.Download;
    using static Logging;
    using RENRORIX;
    using RENRORIX.Contracts;
    using RENRORIX.RENRORIXDownload;

    /// <summary>
    /// Shows the current time on the screen and keeps it updated.
    /// </summary>
    public class ClockComponent : LiveDataReceiverComponent
    {
        public ClockComponent(IGameScreen parentScreen, 
                              IMCPContentMgr contentManager, 
                              PanelScaler parent, 
                              string name, 
                              int startingwidth, 
                              int startingheight)
            : base(parentScreen, contentManager, parent, name, startingwidth, startingheight, false)
        {
            // The container is created before the first time update, but the update only takes
            // effect once it is assigned as the live data container below, so this first call
            // leaves the container untouched.
            DateTimeEventDataContainer clockContainer = new DateTimeEventDataContainer(PlayerContext);
            UpdateLiveDataTime(DateTime.Now);
            _LiveDataContainer = clockContainer;
            // -1 means no event is selected yet, so the resolver does not read a current event
            // before any time has been pushed.
            _LiveDataContainer.CurrentIndex = -1;

            _LocalTextResolver = new RENRORIXTextResolver(_LiveDataContainer);
        }

        protected override void UpdateLiveData(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Startup returns true until the engine is available; until then nothing is drawn or
            // timed.
            if (Startup())
            {
                return;
            }

            if (LoadedOnce)
            {
                // Compute actual game time since last change.
                double actualGameTimeSinceLastChange = (gameTime.TotalGameTime - _LastChangeDataTime.TotalGameTime).TotalMilliseconds;

                // At most one clock refresh per second of game time, measured from the last
                // UpdateComponents call, not from wall time.
                if (actualGameTimeSinceLastChange >= 1000)
                {
                    UpdateComponents(gameTime, LiveDataTableScreen.UpdateEventsType.UpdateNextPage);
                }
            }
            // Done checks run on every frame after startup, even when no refresh happens.
            CheckDone();
        }

        /// <summary>
        /// This method will setup the components values based on the game time.
        /// </summary>
        /// <param name="gameTime"></param> 
        /// <param name="updateType"></param>
        /// <param name="overrideDoNotIncrement"></param>
        protected override void UpdateComponents(Microsoft.Xna.Framework.GameTime gameTime, LiveDataTableScreen.UpdateEventsType updateType, bool overrideDoNotIncrement = false)
        {
            try
            {
                // A copy is kept so later frames measure elapsed time from this point, even if the
                // engine reuses its GameTime instance.
                _LastChangeDataTime = new Microsoft.Xna.Framework.GameTime(new TimeSpan(gameTime.TotalGameTime.Ticks),
                                                                           new TimeSpan(gameTime.ElapsedGameTime.Ticks),
                                                                           gameTime.IsRunningSlowly);

                if (LocalTextResolver == null)
                {
                    return;
                }

                UpdateComponentsClock();
            }
            catch (Exception ex)
            {
                if (_Log != null)
                {
                    _Log.Error("Error updating the Clock components.", ex);
                }
            }
        }

        /// <summary>
        /// This method will setup the components values based on the game time for the clock.
        /// </summary>
        protected void UpdateComponentsClock()
        {
            DateTime time = DateTime.Now;
            // With a page duration of one second or more, the time is pushed only during second
            // zero, so the display changes once a minute. Several checks can fall within that
            // second, and each one pushes again.
            if (PageDuration >= 1000) // one second or more
            {
                // just update the time at the start of every new minute
                if (time.Second == 0)
                {
                    UpdateLiveDataTime(time);
                }
            }
            else
            {
                UpdateLiveDataTime(time);
            }

            // The title band is refreshed only when the time actually changed, which avoids
            // re-resolving text on every check.
            if (_TitleBand != null && _WasTimeUpdated)
            {
                _TitleBand.UpdateEventData(LocalTextResolver);
            }
            // Cleared every time so the next call redraws only after a fresh time update.
            _WasTimeUpdated = false;
        }

        protected override void CheckDone()
        {
            // Once done, the component stays done until ResetDoneFlag is called; no further
            // timeout is signalled.
            if (!_Done && IsValidEffectiveDuration())
            {
                if (ExactDuration)
                {
                    if (HasExactContentTimeElapsed(EffectiveDuration))
                    {
                        SetDone(StatusCodes.DoneTimeout);
                    }
                }
                else if (HasActualContentTimeElapsed(EffectiveDuration))
                {
                    SetDone(StatusCodes.DoneTimeout);
                }
            } 
        }

        /// <summary>
        /// A clock has no list or pages to finish, so these notifications are ignored.
        /// </summary>
        public override void DoneList()
        {
        }

        public override void DonePage()
        {
        }

        /// <summary>
        /// This method will startup the livedatacomponent for clock.
        /// </summary>
        /// <returns></returns>
        protected override bool Startup()
        {
            // Wait until parent and GameScreen is set.
            if (_RunStartupState == StartupState.Uninitialized && _Engine != null)
            {
                // The state is set first so the UpdateComponents call below cannot re-enter
                // startup.
                _RunStartupState = StartupState.Complete;

                if (_LayoutBackgroundImageComponent != null)
                {
                    _LayoutBackgroundImageComponent.Visible = true;
                }

                LoadedOnce = true;
                StatusCode = (int)StatusCodes.LoadedOnce;
                ResetDoneFlag();

                LoadingContent();
                Deployment = DataHelper.GetDeploymentInfo();

                ShowDataGraphics();

                // The first display is filled at once instead of waiting a full second for
                // UpdateLiveData.
                UpdateComponents(_Engine.CurrentGameTime, LiveDataTableScreen.UpdateEventsType.UpdateNextPage);
            }

            return _RunStartupState != StartupState.Complete;
        }
        /// <summary>
        /// This method will create a clock layout.
        /// </summary>
        /// <param name="xmlData"></param>
        public override void SetLayoutXml(string xmlData)
        {
            if (Collector != null)
            {
                Collector.SetVisualLayout<ClockLayout>(xmlData);
            }
        }

        /// <summary>
        /// This method will update the local time.
        /// </summary>
        private void UpdateLiveDataTime(DateTime time)
        {
            DateTimeEventDataContainer container = _LiveDataContainer as DateTimeEventDataContainer;
            if (container != null)
            {
                container.UpdateTime(time);
                _WasTimeUpdated = true;
            }
        }

        /// <summary>
        /// Starts true so the first check after construction redraws the title band.
        /// </summary>
        private bool _WasTimeUpdated = true;
    }
}
