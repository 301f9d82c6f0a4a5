/*
 * Drives a live-data receiver that runs a one-time startup once an engine is present, then only
 * watches for its display duration to run out. UpdateLiveData calls Startup on each tick. While
 * Startup reports it is not complete, the tick ends there; afterwards, CheckDone compares elapsed
 * content time with EffectiveDuration. List and page completion events are ignored, so within this
 * class the duration check is the only caller of SetDone.
 */
using ZalvaTro.Download;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using System;

namespace AlvoNo.LiveData
{
    public class ControlPadComponent : LiveDataReceiverComponent
    {
        public ControlPadComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler parent, string name,
            int startingwidth, int startingheight) : base(parentScreen, contentManager, parent, name, startingwidth, startingheight)
        {
        }

        protected override void UpdateLiveData(GameTime gameTime)
        {
            // Startup returns true until it has run, and it cannot run without _Engine, so with no
            // engine every tick returns here and CheckDone is never reached.
            if (Startup()) return;
            CheckDone();
        }

        protected override void UpdateComponents(GameTime gameTime, LiveDataTableScreen.UpdateEventsType updateType,
            bool overrideDoNotIncrement = false)
        {
            try
            {
                // A new GameTime is built from the tick values instead of keeping the caller's
                // instance, so later changes to that object do not move the recorded change time.
                _LastChangeDataTime = new GameTime(new TimeSpan(gameTime.TotalGameTime.Ticks),
                    new TimeSpan(gameTime.ElapsedGameTime.Ticks), gameTime.IsRunningSlowly);
                // Without a text resolver nothing is refreshed, although the change time above has
                // already been recorded.
                if (LocalTextResolver == null) return;
                // The updateType and overrideDoNotIncrement arguments are not forwarded; each call
                // asks for the next page without the override.
                UpdateComponentsEventList(gameTime, LiveDataTableScreen.UpdateEventsType.UpdateNextPage, false);
            }
            catch (Exception ex)
            {
                if (_Log != null)
                    _Log.Error("Error updating the Live Data components.", ex);
            }
        }

        protected override void CheckDone()
        {
            // Only acts while not yet done and when a usable duration is set; ExactDuration
            // chooses which elapsed-time measure is compared with EffectiveDuration.
            if (!_Done && IsValidEffectiveDuration())
            {
                if (ExactDuration)
                {
                    if (HasExactContentTimeElapsed(EffectiveDuration))
                        SetDone(StatusCodes.DoneTimeout);
                }
                else
                {
                    if (HasActualContentTimeElapsed(EffectiveDuration))
                        SetDone(StatusCodes.DoneTimeout);
                }
            }
        }

        public override void DoneList()
        {
            //ignore event unlike most components
        }


        public override void DonePage()
        {
        }

        protected override bool Startup()
        {
            // The state is set to Complete before anything else, so the UpdateComponents call at
            // the end cannot re-enter this block; resetting the state to Uninitialized makes the
            // block run again on a later tick.
            if (_RunStartupState == StartupState.Uninitialized && _Engine != null)
            {
                _RunStartupState = StartupState.Complete;
                LoadedOnce = true;
                StatusCode = (int)StatusCodes.LoadedOnce;
                ResetDoneFlag();
                LoadingContent();
                Deployment = DataHelper.GetDeploymentInfo();
                ShowDataGraphics();
                UpdateComponents(_Engine.CurrentGameTime, LiveDataTableScreen.UpdateEventsType.UpdateNextPage, false);
            }
            return (_RunStartupState != StartupState.Complete);
        }


    }
}
