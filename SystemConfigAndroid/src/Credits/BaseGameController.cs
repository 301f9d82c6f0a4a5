/*
 * Base for a mini-game that runs over the credits text. It owns a particle manager, the credit
 * lines and the glyph images the game works on, and it defines how subclasses start and stop.
 * AddComponent, RemoveComponent, ResetGame and Dispose all go through the virtual CleanUpOldGame,
 * which clears the running flag and detaches the particle manager. SetUpGame cleans up, asks the
 * subclass to build its game through SetUpGameInternal, and on success re-attaches the particle
 * manager to Parent. GameDone is the flag the owning screen polls to reset the game.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX;
using Common;
using RENRORIX.Contracts;
using RENRORIX.Component;
using System.Linq;

namespace SystemConfig.Credits
{
    public abstract class BaseGameController : ScreenComponent
    {
        #region Enums

        public enum CreditStates
        {
            HIDING_IDLE,
            TRANSITIONIN_GAME,
            IN_GAME,
            FINISH,
            RESET
        }
        #endregion

        public bool InPortraitMode;

        /// <summary>
        /// Credit text lines and the glyph images built from them, as handed in by the owning
        /// screen. This class only hides or detaches the glyphs and never disposes them.
        /// </summary>
        protected List<string> _LinesToCopy
        {
            get;
            private set;
        }
        protected List<ImageComponent> _OriginalCharacters
        {
            get;
            private set;
        }
        /// <summary>
        /// Polled by CreditsScreen.Update, which clears it, resets the game and slides the credit
        /// glyphs back into place.
        /// </summary>
        public bool GameDone
        {
            get;
            set;
        }
        public ParticleManager ParticleMgr
        {
            get;
            private set;
        }

        protected Random _Rand = new Random();
        protected CreditStates _CurrentState;
        private bool _IsGameRunning;

        public BaseGameController(GameScreen screen, IMCPContentMgr contentmgr, List<string> linesToCopy, List<ImageComponent> originalCharacters)
            : base(screen, contentmgr, screen)
        {
            // Pool of 20 * 1024 = 20480 preallocated particles, each advanced per update by
            // ParticleState.UpdateParticle.
            ParticleMgr = new ParticleManager(20 * 1024, ParticleManager.ParticleState.UpdateParticle, screen, _ContentManager, Panel);
            // Attached to the screen at once. CleanUpOldGame later detaches it, and a successful
            // SetUpGame re-attaches it to Parent.
            ParticleMgr.AddComponent(screen);
            ParticleMgr.Visible = true;

            _LinesToCopy = linesToCopy;
            _OriginalCharacters = originalCharacters;

            this.Initialized = true;
        }

        /// <summary>
        /// Clears any earlier game before attaching, so the controller starts stopped and needs
        /// SetUpGame to run.
        /// </summary>
        public override bool AddComponent()
        {
            CleanUpOldGame();

            return base.AddComponent();
        }
        public override void RemoveComponent()
        {
            CleanUpOldGame();

            base.RemoveComponent();
        }

        /// <summary>
        /// Makes each source glyph fully transparent and detaches it, so only the game's own
        /// objects show. A null list is skipped.
        /// </summary>
        protected void HideOriginalCharacters()
        {
            if (_OriginalCharacters != null)
            {
                foreach (ImageComponent image in _OriginalCharacters)
                {
                    image.ScreenComponentColor = new Color(255, 255, 255, 0);
                    image.RemoveComponent();
                }
            }
        }

        public void ResetGame()
        {
            CleanUpOldGame();
        }

        /// <summary>
        /// Override point for subclasses to free their game objects. An override that skips this
        /// base leaves the running flag set and the particle manager attached.
        /// </summary>
        protected virtual void CleanUpOldGame()
        {
            _IsGameRunning = false;

            if (ParticleMgr != null)
            {
                ParticleMgr.RemoveComponent();
            }
        }
        /// <summary>
        /// Does nothing while a game is running. Otherwise it tears down leftovers and builds the
        /// game through SetUpGameInternal, but only when there are credit lines; a false result
        /// cleans up again. The flag is set at the end of the block whatever the outcome, so later
        /// calls do nothing until CleanUpOldGame clears it.
        /// </summary>
        protected void SetUpGame()
        {
            if (!_IsGameRunning)
            {
                CleanUpOldGame();
                if (_LinesToCopy != null && _LinesToCopy.Any())
                {
                    if (SetUpGameInternal() == true)
                    {
                        ParticleMgr.AddComponent(Parent);
                        _IsGameRunning = true;
                    }
                    else
                    {
                        CleanUpOldGame();
                    }
                }

                _IsGameRunning = true;
            }
        }
        /// <summary>
        /// True when the subclass built its game. False makes SetUpGame clean up again, leaving the
        /// particle manager detached.
        /// </summary>
        protected abstract bool SetUpGameInternal();

        public override void Dispose()
        {
            CleanUpOldGame();

            base.Dispose();
        }
    }
}
