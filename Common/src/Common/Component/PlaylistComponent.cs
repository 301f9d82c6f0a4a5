/*
 * Extends the region component with two optional hooks: a signalled event that triggers a
 * callback, and an idle timer that fires a callback after a stretch without user input. Update
 * polls the event without blocking, resets it and runs the callback on the calling thread. Input
 * restarts the idle countdown whenever the engine reports user input. The idle timer is a
 * System.Threading.Timer, so its callback runs on a thread-pool thread; the timer, its interval
 * and its callback are shared between threads and guarded by _TimerLock.
 */
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Threading;

namespace Common.Component
{
    public class PlaylistComponent : RegionComponent
    {
        /// <summary>
        /// Polled once per Update; a signalled state makes _ProcessReaderIdInfo run once and puts
        /// the event back to unsignalled.
        /// </summary>
        protected IMCPSystemEvent _ReaderIdEvent;
        protected Action _ProcessReaderIdInfo;

        /// <summary>
        /// Intervals below this many total seconds turn the idle timer off instead of arming it;
        /// for example 9.5 s disposes any timer, while 10 s arms one.
        /// </summary>
        public const int MIN_IDLE_TIMESPAN_SECONDS = 10;
        private Action _OnIdleTimerTriggered;
        private Timer _IdleTimer;
        /// <summary>
        /// Used as both due time and period. It stays TimeSpan.Zero until ConfigureIdleResetTimers
        /// runs, so an earlier ResetIdleTimer only cleans up.
        /// </summary>
        private TimeSpan _IdleTimerSpan;

        /// <summary>
        /// Shared by the game thread, which configures and resets the timer, and the timer thread,
        /// which invokes the idle callback.
        /// </summary>
        private object _TimerLock = new object();

        public PlaylistComponent(IGameScreen parentScreen,
                                IMCPContentMgr contentManager,
                                string name,
                                PanelScaler parentscaler = null,
                                int startingwidth = 0,
                                int startingheight = 0)
            : base(parentScreen, contentManager, name, parentscaler, startingwidth, startingheight)
        {
        }

        public PlaylistComponent(RENRORIXGameEngine engine,
                                IMCPContentMgr contentManager,
                                string name,
                                PanelScaler parentscaler = null,
                                int startingwidth = 0,
                                int startingheight = 0)
            : base(engine, contentManager, name, parentscaler, startingwidth, startingheight)
        {
        }

        public override void Input()
        {
            if (_Engine != null && _Engine.InputMgr != null)
            {
                if (_Engine.InputMgr.WasThereAnyUserInput())
                {
                    ResetIdleTimer();
                }
            }
            base.Input();
        }

        public override void Update(GameTime gameTime)
        {
            // WaitOne(0) only tests the signal and returns at once, so the frame never blocks.
            if(_ReaderIdEvent?.Event != null && _ReaderIdEvent.Event.WaitOne(0))
            {
                // The reset comes before the callback, so a signal raised while the callback runs
                // stays set and is picked up next frame.
                _ReaderIdEvent.Event.Reset();
                
                _ProcessReaderIdInfo?.Invoke();
            }
            base.Update(gameTime);
        }

        public void ConfigureReaderId(IMCPSystemEvent ridEvent, Action processReaderIdInfo)
        {
            _ReaderIdEvent = ridEvent;
            _ProcessReaderIdInfo = processReaderIdInfo;
        }

        public void ConfigureIdleResetTimers(TimeSpan resetInterval, Action onIdleTimerTriggered)
        {
            lock (_TimerLock)
            {
                _IdleTimerSpan = resetInterval;
                _OnIdleTimerTriggered = onIdleTimerTriggered;
                // Takes effect at once: a long enough interval (re)arms the timer, a shorter one
                // disposes the existing timer.
                ResetIdleTimer();
            }
        }

        public void ResetIdleTimer()
        {
            lock (_TimerLock)
            {
                if (_IdleTimerSpan.TotalSeconds >= MIN_IDLE_TIMESPAN_SECONDS)
                {
                    if (_IdleTimer != null)
                    {
                        // Change restarts both due time and period from now, so the callback fires
                        // one interval after the latest input and then again each interval while
                        // input stays absent.
                        _IdleTimer.Change(_IdleTimerSpan, _IdleTimerSpan);
                    }
                    else
                    {
                        _IdleTimer = new Timer(OnIdleTimerCallback, null, _IdleTimerSpan, _IdleTimerSpan);
                    }
                }
                else
                {
                    CleanUpIdleTimer();
                }
            }
        }

        private void CleanUpIdleTimer()
        {
            lock (_TimerLock)
            {
                _IdleTimer?.Dispose();
                _IdleTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Holding the lock makes configure and reset wait until the
        /// callback returns; because Monitor locks are reentrant, the callback itself may call
        /// ResetIdleTimer.
        /// </summary>
        private void OnIdleTimerCallback(object state)
        {
            lock (_TimerLock)
            {
                _OnIdleTimerTriggered?.Invoke();
            }
        }

        public override void Dispose()
        {
            // The idle timer is released before the base class tears down the rest of the
            // component.
            CleanUpIdleTimer();
            base.Dispose();
        }

    }
}
