/*
 * Hands out Projectile components under a rate limit and an active-count cap, reusing expired ones
 * before building new ones. GetNewProjectile asks CanCreateNewProjectile, then takes a projectile
 * from the unused list or constructs one wired to OnProjectileExpired, records the shot time and
 * adds it to ActiveProjectiles. The caller still has to start it with BeginProjectileMovement.
 * When its slide completes, the projectile calls back into RecycleObject, which deactivates it and
 * moves it from the active list to the unused list. Dispose removes and disposes every projectile
 * held in either list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Common.Engine.Transitions; //used to allows transition of the title

using RENRORIX;
using RENRORIX.Contracts;



namespace SystemConfig.Credits.Centipede
{
    public class ProjectilePool : IDisposable
    {
        #region Construc/Destruc

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parentScreen"></param>
        /// <param name="contentManager"></param>
        /// <param name="panel"></param>
        /// <param name="maxActive"></param>
        /// <param name="MSBetweenShots"></param>
        public ProjectilePool(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, int maxActive, int MSBetweenShots)
        {
            _Parent = parentScreen;
            _Engine = _Parent.Engine as RENRORIXGameEngine;
            _Content = contentManager;

            _Panel = panel;

            this.ActiveProjectiles = new List<Projectile>();

            this.TimeBetweenShots = MSBetweenShots;
            this.MaxActive = maxActive;
        }

        public bool CanCreateNewProjectile()
        {
            bool canCreate = false;

            // Both tests must pass. The shot time starts at zero, so the first shot is allowed
            // once game time passes TimeBetweenShots. With 250 ms between shots and a last shot at
            // 1000 ms, a request at 1200 ms is refused and one at 1251 ms succeeds, provided fewer
            // than MaxActive are in flight.
            if (((_Engine.CurrentGameTime.TotalGameTime.TotalMilliseconds - _LastShotTime.TotalMilliseconds) > this.TimeBetweenShots) &&
                 (this.ActiveProjectiles.Count < this.MaxActive))
            {
                canCreate = true;
            }

            return canCreate;
        }

        /// <summary>
        /// Returns null when the rate limit or the cap blocks a shot, so callers must check the
        /// result before starting movement.
        /// </summary>
        public Projectile GetNewProjectile()
        {
            Projectile resultant = null;

            if (CanCreateNewProjectile())
            {
                // The first unused projectile is reused, which saves building a new component and
                // texture reference for every shot.
                if ((_UnusedProjectiles != null) && _UnusedProjectiles.Any())
                {
                    resultant = _UnusedProjectiles[0];
                    _UnusedProjectiles.Remove(resultant);
                }
                else
                {
                    resultant = new Projectile(_Parent, _Content, _Panel, this.OnProjectileExpired);
                }

                // The shot time is stamped only when a projectile is actually handed out, so
                // refused requests do not delay the next shot.
                _LastShotTime = _Engine.CurrentGameTime.TotalGameTime;
                this.ActiveProjectiles.Add(resultant);
            }
            return resultant;
        }

        private void OnProjectileExpired(Projectile expired)
        {
            this.RecycleObject(expired);
        }

        /// <summary>
        /// Deactivating first stops Draw from rendering the projectile. Only a projectile found in
        /// the active list returns to the unused list; any other projectile is disposed, which also
        /// releases its share of the shared texture.
        /// </summary>
        public void RecycleObject(Projectile doneWith)
        {
            if (doneWith != null)
            {
                doneWith.CleanUpProjectile();

                if ((this.ActiveProjectiles != null) && (this.ActiveProjectiles.Contains(doneWith)))
                {
                    this.ActiveProjectiles.Remove(doneWith);
                    _UnusedProjectiles.Add(doneWith);
                }
                else
                {
                    //we gotta get rid of this
                    doneWith.Dispose();
                }
            }
        }

        /// <summary>
        /// Each projectile is removed from its screen before disposal, then both lists are emptied.
        /// </summary>
        public  void Dispose()
        {
            if (_UnusedProjectiles != null)
            {
                foreach(Projectile p in _UnusedProjectiles)
                {
                    p.RemoveComponent();
                    p.Dispose();
                }
            }
            if (_UnusedProjectiles != null)
            {
                _UnusedProjectiles.Clear();
            }

            if (this.ActiveProjectiles != null)
            {
                foreach (Projectile p in this.ActiveProjectiles)
                {
                    p.RemoveComponent();
                    p.Dispose();
                }
            }
            if (this.ActiveProjectiles != null)
            {
                this.ActiveProjectiles.Clear();
            }
        }

        #endregion

        #region Private Member Vars


        private RENRORIX.RENRORIXGameEngine _Engine;
        private RENRORIX.Contracts.IGameScreen _Parent;
        private RENRORIX.Contracts.IMCPContentMgr _Content;
        private RENRORIX.PanelScaler _Panel;

        private TimeSpan _LastShotTime;
        private List<Projectile> _UnusedProjectiles = new List<Projectile>();

        #endregion

        #region Properties

        public List<Projectile> ActiveProjectiles
        {
            get;
            private set;
        }

        public int MaxActive
        {
            get;
            private set;
        }

        public int TimeBetweenShots
        {
            get;
            private set;
        }

        #endregion
    }
}
