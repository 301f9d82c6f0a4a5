/*
 * Runs a Centipede-style minigame over the credits screen as a state machine. In HIDING_IDLE, a
 * new left press builds the board, fades the credit characters out and slides fungus blocks into
 * grid cells; once the transition time passes, IN_GAME starts. Each IN_GAME frame, Input fires
 * projectiles while a button, touch or Space is active, and Update resolves projectile hits
 * against the spider, fungi and centipedes. The round ends when no centipede is left or anything
 * touches the ship. FINISH sets GameDone, and RESET disposes everything and returns to idle. A
 * [column, row] grid of fungus blocks is shared by placement, collision removal and centipede
 * pathing, which reaches the controller through the OnCentipedeReachedTarget callback.
 */
using Common.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX;
using SystemConfig.Credits.Utility;
using RENRORIX.Component;
using RENRORIX.Contracts;

namespace SystemConfig.Credits.Centipede
{
    /// <summary>
    /// https://www.arcade-museum.com/game_detail.php?game_id=8683
    /// </summary>
    public class CentipedeGameController : BaseGameController
    {
        /// <summary>
        /// Number of fungus blocks placed at setup; the first ones take over credit character
        /// images in order, and any beyond the character count get no image.
        /// </summary>
        const int INITIAL_FUNGUS_BLOCK_COUNT = 45;
        /// <summary>
        /// Pixel height cut off the top of the screen before the grid is laid out; the play zone
        /// starts at this Y.
        /// </summary>
        int _UnusableTopSpace = 300;
        /// <summary>
        /// Grid rows at the bottom reserved for the ship's strip; random fungus placement stays
        /// above them, and GetNextTargetRow lets centipedes bounce inside them.
        /// </summary>
        int _ShipRows = 5;
        /// <summary>
        /// Centipede segment count in landscape; portrait uses the value below.
        /// </summary>
        int _InitialCentipedeBodyCount = 45;
        int _InitialCentipedeBodyCount_Portrait = 90;
        List<FungusBlock> _Fungis = new List<FungusBlock>();
        /// <summary>
        /// Occupancy grid indexed [column, row] holding the same blocks as _Fungis, where a null
        /// cell is free; both must be updated together whenever a block is added or destroyed.
        /// </summary>
        FungusBlock[,] _GridArray;
        List<Centipede> _Centipedes = new List<Centipede>();
        Ship _Ship;
        Spooder _Spooder;
        ProjectilePool _Projectiles;

        /// <summary>
        /// Play area in pixels: full screen width, from _UnusableTopSpace down to the bottom.
        /// </summary>
        Rectangle _PlayZoneSizePixels;
        /// <summary>
        /// Grid size in cells (X columns, Y rows), from integer division of the play area by the
        /// cell size.
        /// </summary>
        Point _PlayZoneSizeIndex;
        Point _IndividualGridSpaceSizePixels;
        /// <summary>
        /// Duration in milliseconds of the intro fades and slides.
        /// </summary>
        uint _TransitionDuration = 1500;
        /// <summary>
        /// Game time at which the intro should be over; Update switches to IN_GAME once it passes.
        /// </summary>
        TimeSpan _DoneTransitioningTimeEst;
        /// <summary>
        /// Pixels the spider's zone extends above the ship's strip.
        /// </summary>
        int _ExtraSpiderHeight = 150;
        /// <summary>
        /// Projectile count passed to ProjectilePool in landscape; portrait passes the value below,
        /// and both go with the millisecond spacing that follows.
        /// </summary>
        readonly int _MaxProjectiles = 3;
        readonly int _MaxProjectiles_Portrait = 6;
        readonly int _TimeBetweenProjectiles = 350;

        public CentipedeGameController(GameScreen screen, IMCPContentMgr contentmgr, List<string> linesToCopy, List<ImageComponent> originalCharacters) : base(screen, contentmgr, linesToCopy, originalCharacters)
        {
        }

        public override void Input()
        {
            switch (_CurrentState)
            {
                case CreditStates.HIDING_IDLE:
                    // Only a fresh left press, not a held button, starts a round.
                    if (_Engine.InputMgr.IsNewLeftMousePress())
                    {
                        // Must come first: the loops below read _Fungis and _Ship, and _Ship is
                        // null before setup and after CleanUpOldGame.
                        SetUpGame();

                        foreach (var character in _OriginalCharacters)
                        {
                            character.TransHelper.FadeOut(_Engine.CurrentGameTime, 0, _TransitionDuration);
                        }
                        foreach (var block in _Fungis)
                        {
                            if (block.Image != null)
                            {
                                block.Image.TransHelper.CancelTransitions();
                                block.TransHelper.FadeIn(_Engine.CurrentGameTime, 255, _TransitionDuration);
                            }
                            block.TransHelper.CancelTransitions();
                            block.TransHelper.FadeIn(_Engine.CurrentGameTime, 255, _TransitionDuration);
                            // The FungusBlock constructor placed each block with a character on
                            // top of that character; this slides it to its grid cell's pixel
                            // position over the same duration with quadratic easing.
                            block.TransHelper.SlideWindow(_Engine.CurrentGameTime, GetGridPointPosition(block.GridPosition), block.Width, block.Height, _TransitionDuration, true, AnimationTypes.QUADRATIC);
                        }
                        _Ship.TransHelper.FadeIn(_Engine.CurrentGameTime, 255, _TransitionDuration);
                        // Estimated end of the intro, now plus _TransitionDuration (1500 ms);
                        // Update compares game time against it instead of asking the transitions
                        // whether they finished.
                        _DoneTransitioningTimeEst = _Engine.CurrentGameTime.TotalGameTime + new TimeSpan(0, 0, 0, 0, (int)_TransitionDuration);
                        _CurrentState = CreditStates.TRANSITIONIN_GAME;
                    }
                    break;
                case CreditStates.IN_GAME:
                    // Counts held buttons and any touch, not only new presses, so holding keeps
                    // requesting a projectile every frame; the pool decides whether one is handed
                    // out.
                    if (CheckForValidShipActionButton())
                    {
                        FireMissileFromShip();
                    }
                    break;

            }
            base.Input();
        }

        public override void Update(GameTime gameTime)
        {
            switch (_CurrentState)
            {
                case CreditStates.TRANSITIONIN_GAME:
                    if (_Engine.CurrentGameTime.TotalGameTime > _DoneTransitioningTimeEst)
                    {
                        _CurrentState = CreditStates.IN_GAME;
                        _Ship.TrackMousePosition = true;
                    }
                    break;
                case CreditStates.IN_GAME:
                    {
                        // Cleared every in-game frame; it becomes true only in FINISH and stays
                        // true until the next round reaches IN_GAME.
                        GameDone = false;

                        // Each of these checks resolves at most one hit per frame.
                        CheckProjectileCollisionWithSpooder();
                        CheckProjectileCollisionWithFungus();
                        CheckProjectileCollisionWithCentipede();

                        bool death = CheckAnyCollisionWithShip();
                        // A win (no centipede left) and a loss (ship touched) end the round the
                        // same way; the non-short-circuit | evaluates both sides.
                        if ((_Centipedes == null || _Centipedes.Count == 0) | death)
                        {
                            //We have won or lost, either way, the game is done
                            _CurrentState = CreditStates.FINISH;
                        }
                        break;
                    }
                case CreditStates.FINISH:
                    {
                        // Stops the ship following the pointer and flags completion for one Update
                        // before RESET tears the board down.
                        _Ship.TrackMousePosition = false;
                        GameDone = true;
                        _CurrentState = CreditStates.RESET;
                        break;
                    }
                case CreditStates.RESET:
                    {
                        _Ship.TrackMousePosition = false;
                        // Disposes the whole board; the null checks inside make this harmless if
                        // some objects were never created.
                        CleanUpOldGame();
                        _CurrentState = CreditStates.HIDING_IDLE;
                        break;
                    }
                case CreditStates.HIDING_IDLE:
                    {
                        break;
                    }
            }
            base.Update(gameTime);
        }

        public override void SignalTicketOfItemReset()
        {
        }

        /// <summary>
        /// Removes and disposes every game object and nulls the fields so SetUpGameInternal
        /// rebuilds from scratch; null checks let it run even when setup never happened.
        /// </summary>
        protected override void CleanUpOldGame()
        {
            base.CleanUpOldGame();

            _CurrentState = CreditStates.HIDING_IDLE;
            if (_Fungis != null && _Fungis.Any())
            {
                foreach (var fung in _Fungis)
                {
                    fung.RemoveComponent();
                    fung.Dispose();
                }
            }
            _Fungis?.Clear();
            // _Fungis is left null, not empty; the collision checks guard against null, and
            // SetUpGameInternal creates a fresh list.
            _Fungis = null;
            // While the grid is null, GetGridPointPosition returns Vector2.Zero and
            // CreateNewFungus does nothing.
            _GridArray = null;

            if (_Centipedes != null && _Centipedes.Any())
            {
                foreach (var cent in _Centipedes)
                {
                    cent.RemoveComponent();
                    cent.Dispose();
                }
                _Centipedes?.Clear();
            }
            _Centipedes = null;
            _Ship?.RemoveComponent();
            _Ship?.Dispose();
            _Ship = null;
            _Projectiles?.Dispose();
            _Projectiles = null;
            _Spooder?.RemoveComponent();
            _Spooder?.Dispose();
            _Spooder = null;
            if (ParticleMgr != null)
            {
                ParticleMgr.RemoveComponent();
            }
        }

        /// <summary>
        /// Lays out the grid from the first credit character's size, then creates the fungus
        /// blocks, one centipede, the ship, the spider and the projectile pool, and always returns
        /// true; at least one original character is required because index 0 is read.
        /// </summary>
        protected override bool SetUpGameInternal()
        {
            // Cell size is character size plus 10 pixels, with X taken from the character's Height
            // and Y from its Width; for example, a 30 wide, 40 high character gives 50x40 cells.
            _IndividualGridSpaceSizePixels.X = _OriginalCharacters[0].Height + 10;
            _IndividualGridSpaceSizePixels.Y = _OriginalCharacters[0].Width + 10;

            // Pixel height of the ship's strip is cell height times _ShipRows, for example 40 × 5
            // = 200.
            int actionableBottomSpace = _IndividualGridSpaceSizePixels.Y * _ShipRows;

            //Determine grid size
            int screenWidth = InPortraitMode ? 1080 : 1920;
            // Screen dimensions are fixed per orientation, not read from the device; the top strip
            // is then removed, for example landscape 1080 − 300 = 780.
            int screenHeight = InPortraitMode ? 1920 : 1080;
            screenHeight -= _UnusableTopSpace;

            _PlayZoneSizePixels = new Rectangle(0, _UnusableTopSpace, screenWidth, screenHeight);
            // Integer division drops any partial cell: with 50x40 cells in landscape, 1920/50 = 38
            // columns and 780/40 = 19 rows.
            _PlayZoneSizeIndex.X = screenWidth / _IndividualGridSpaceSizePixels.X;
            _PlayZoneSizeIndex.Y = screenHeight / _IndividualGridSpaceSizePixels.Y;

            //Foreach character, create a fungus block
            var tempOriginalChars = new List<ImageComponent>(_OriginalCharacters);
            _Fungis = new List<FungusBlock>();

            // The grid must exist before GetRandomAvailableGridPoint and GetGridPointPosition are
            // called, since both return zero while it is null.
            _GridArray = new FungusBlock[_PlayZoneSizeIndex.X, _PlayZoneSizeIndex.Y];
            for (int i = 0; i < INITIAL_FUNGUS_BLOCK_COUNT; i++)
            {
                ImageComponent img = null;
                // Each block takes the next remaining character from the copy, which leaves
                // _OriginalCharacters intact for the fade-out in Input; once the copy is empty,
                // blocks get a null image and draw only their background.
                if (tempOriginalChars.Any())
                {
                    img = tempOriginalChars[0];
                    tempOriginalChars.RemoveAt(0);
                }
                FungusBlock block = new FungusBlock(Parent, _ContentManager, Panel, img, GetRandomAvailableGridPoint(), _IndividualGridSpaceSizePixels.X, _IndividualGridSpaceSizePixels.Y);
                _Fungis.Add(block);
                // Marks the cell so later random picks and centipede paths treat it as occupied.
                _GridArray[block.GridPosition.X, block.GridPosition.Y] = block;
            }
            _Centipedes = new List<Centipede>();
            // Random column in the top row.
            Point startingPoint = new Point(_Rand.Next(_PlayZoneSizeIndex.X), 0);
            Vector2 finalPositionPixels = GetGridPointPosition(startingPoint);
            // Spawns one cell above row 0 and targets the row 0 cell so the centipede drops into
            // the grid; TransitioningRows marks that vertical move.
            Vector2 startingPositionPixels = finalPositionPixels + new Vector2(0, -_IndividualGridSpaceSizePixels.Y);
            var centipede = new Centipede(Parent, _ContentManager, Panel, startingPositionPixels, _IndividualGridSpaceSizePixels.X, _IndividualGridSpaceSizePixels.Y, startingPoint, InPortraitMode ? _InitialCentipedeBodyCount_Portrait : _InitialCentipedeBodyCount, InPortraitMode, OnCentipedeReachedTarget);
            centipede.SetNewTarget(finalPositionPixels, startingPoint);
            centipede.TransitioningRows = true;
            _Centipedes.Add(centipede);

            // Ship strip: the bottom actionableBottomSpace pixels of the play zone, full width.
            Rectangle shipPlayZone = new Rectangle(_PlayZoneSizePixels.Left, _PlayZoneSizePixels.Bottom - actionableBottomSpace, _PlayZoneSizePixels.Width, actionableBottomSpace);
            // Square ship using the cell width for both sides.
            Point shipSize = new Point(_IndividualGridSpaceSizePixels.X, _IndividualGridSpaceSizePixels.X);
            _Ship = new Ship(Parent, _ContentManager, Panel, shipSize.X, shipSize.Y, shipPlayZone);
            // Alpha 0 keeps the ship invisible until Input fades it in.
            _Ship.ScreenComponentColor = new Color(255, 255, 255, 0);
            // Centers the ship in its strip; for example, a strip from y 880 with height 200 and a
            // 50 pixel ship gives (960 − 25, 880 + 100 − 25) = (935, 955).
            _Ship.Position = new Vector2(shipPlayZone.Left + (shipPlayZone.Width / 2) - (shipSize.X / 2f), shipPlayZone.Top + (shipPlayZone.Height / 2) - (shipSize.Y / 2f));

            // With the numbers above, the spider zone starts at 880 − 150 = 730 and is 350 high.
            Rectangle spooderPlayZone = new Rectangle(shipPlayZone.X, shipPlayZone.Y - _ExtraSpiderHeight, shipPlayZone.Width, shipPlayZone.Height + _ExtraSpiderHeight);
            _Spooder = new Spooder(Parent, _ContentManager, Panel, shipSize.X, shipSize.Y, spooderPlayZone, new Vector2(100, 100));

            _Projectiles = new ProjectilePool(Parent, _ContentManager, Panel, InPortraitMode ? _MaxProjectiles_Portrait : _MaxProjectiles, _TimeBetweenProjectiles);
            return true;
        }

        /// <summary>
        /// Handles at most one hit per call: the first live block found touching an active
        /// projectile loses one health and the projectile is recycled, and a block at zero health
        /// is removed from both _Fungis and the grid.
        /// </summary>
        private void CheckProjectileCollisionWithFungus()
        {
            if (_Projectiles != null && _Projectiles.ActiveProjectiles != null && _Projectiles.ActiveProjectiles.Any() &&
                _Fungis != null && _Fungis.Any())
            {
                //Foreach actvie projectile, check if they intersect with any fungi
                //They are colliding if each of their box's distance is less than their combine width (since this is a square)
                bool isColliding = false;
                Projectile projToRecycle = null;
                FungusBlock fungiToRemove = null;
                foreach (var proj in _Projectiles.ActiveProjectiles)
                {
                    foreach (var fung in _Fungis)
                    {
                        // The distance check between top-left positions is a cheap filter before
                        // the rectangle test; Health > 0 skips blocks already destroyed.
                        if (fung.Health > 0 && Vector2.Distance(fung.Position, proj.Position) < fung.Width + 10)
                        {
                            if (fung.CollisionRect.Intersects(proj.CollisionRect))
                            {
                                isColliding = true;
                                projToRecycle = proj;
                                fungiToRemove = fung;
                                break;
                            }
                        }
                    }
                    if (isColliding)
                        break;
                }

                // Changes are applied after both loops end, so _Fungis is not modified while being
                // enumerated.
                if (isColliding)
                {
                    fungiToRemove.DecreaseHealth();
                    _Projectiles.RecycleObject(projToRecycle);
                    if (fungiToRemove.Health <= 0)
                    {
                        _Fungis.Remove(fungiToRemove);
                        fungiToRemove.Dispose();
                        // Freeing the cell lets centipedes pass and lets new fungus be placed
                        // there.
                        _GridArray[fungiToRemove.GridPosition.X, fungiToRemove.GridPosition.Y] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Recycles a projectile that touches a centipede head or body part. A body hit leaves a
        /// fungus and splits the centipede at that part. A head hit leaves a fungus and replaces
        /// the centipede with whatever SplitAtHead returns.
        /// </summary>
        private void CheckProjectileCollisionWithCentipede()
        {
            if (_Projectiles != null && _Projectiles.ActiveProjectiles != null && _Projectiles.ActiveProjectiles.Any() &&
                _Centipedes != null && _Centipedes.Any())
            {
                //Foreach actvie projectile, check if they intersect with any centipede
                bool isColliding = false;
                Projectile projToRecycle = null;
                Centipede centipedeToSplit = null;
                Follower bodyPart = null;
                foreach (var proj in _Projectiles.ActiveProjectiles)
                {
                    foreach (var cent in _Centipedes)
                    {
                        //check head of centipede
                        if (cent.CollisionRect.Intersects(proj.CollisionRect))
                        {
                            isColliding = true;
                            // A null bodyPart records that the head was hit.
                            bodyPart = null;
                            centipedeToSplit = cent;
                            projToRecycle = proj;
                            break;
                        }
                        else if (cent.BodyParts != null && cent.BodyParts.Any())
                        {
                            //check the body parts
                            foreach (var body in cent.BodyParts)
                            {
                                if (body.CollisionRect.Intersects(proj.CollisionRect))
                                {
                                    isColliding = true;
                                    bodyPart = body;
                                    centipedeToSplit = cent;
                                    projToRecycle = proj;
                                    break;
                                }
                            }
                        }
                    }
                    if (isColliding)
                        break;
                }

                if (isColliding)
                {
                    _Projectiles.RecycleObject(projToRecycle);
                    if (bodyPart != null)
                    {
                        // The fungus goes on whichever of the part's last-reached or target cell
                        // is nearer its pixel position; see CreateNewFungus.
                        CreateNewFungus(bodyPart.TargetPoint, bodyPart.LastPointReached, bodyPart.Image.Position);
                        // A returned centipede for the severed part is added to the list; null
                        // adds nothing.
                        var splitCentipede = centipedeToSplit.SplitAtBodyPart(bodyPart, OnCentipedeReachedTarget);
                        if (splitCentipede != null)
                        {
                            _Centipedes.Add(splitCentipede);
                        }
                    }
                    else
                    {
                        CreateNewFungus(centipedeToSplit.TargetPoint, centipedeToSplit.LastPointReached, centipedeToSplit.Position);
                        // The shot centipede is removed and disposed, and a returned centipede
                        // takes its place; if nothing is returned and the list empties, Update
                        // ends the round as a win.
                        var splitCentipede = centipedeToSplit.SplitAtHead(OnCentipedeReachedTarget);
                        _Centipedes.Remove(centipedeToSplit);
                        centipedeToSplit.Dispose();
                        if (splitCentipede != null)
                        {
                            _Centipedes.Add(splitCentipede);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only while the spider is alive: the first active projectile overlapping it is recycled
        /// and KillSpider is called.
        /// </summary>
        private void CheckProjectileCollisionWithSpooder()
        {
            if (_Spooder != null && _Spooder.Alive && _Projectiles != null && _Projectiles.ActiveProjectiles != null && _Projectiles.ActiveProjectiles.Any())
            {
                //Foreach actvie projectile, check if they intersect with the spider
                bool isColliding = false;
                Projectile projToRecycle = null;
                foreach (var proj in _Projectiles.ActiveProjectiles)
                {
                    if (proj.CollisionRect.Intersects(_Spooder.CollisionRect))
                    {
                        isColliding = true;
                        projToRecycle = proj;
                        break;
                    }
                }

                if (isColliding)
                {
                    _Projectiles.RecycleObject(projToRecycle);
                    _Spooder.KillSpider();
                }
            }
        }

        /// <summary>
        /// Returns true if any centipede head or body part, any fungus block, or the spider
        /// overlaps the ship's collision rectangle.
        /// </summary>
        private bool CheckAnyCollisionWithShip()
        {
            bool isDone = false;
            if (_Ship != null)
            {
                //Centipedes
                if (_Centipedes != null && _Centipedes.Any())
                {
                    foreach (var cent in _Centipedes)
                    {
                        //check head of centipede
                        if (cent.CollisionRect.Intersects(_Ship.CollisionRect))
                        {
                            isDone = true;
                            break;
                        }
                        else if (cent.BodyParts != null && cent.BodyParts.Any())
                        {
                            //check the body parts
                            foreach (var body in cent.BodyParts)
                            {
                                if (body.CollisionRect.Intersects(_Ship.CollisionRect))
                                {
                                    isDone = true;
                                    break;
                                }
                            }
                        }
                        // The inner break only leaves the body-part loop, so this stops scanning
                        // further centipedes once a hit is found.
                        if (isDone)
                            break;
                    }
                }

                //Fungi
                if (_Fungis != null && _Fungis.Any())
                {
                    foreach (var fungi in _Fungis)
                    {
                        if (fungi.CollisionRect.Intersects(_Ship.CollisionRect))
                        {
                            isDone = true;
                            break;
                        }
                    }
                }
                //Spooder
                if (_Spooder != null)
                {
                    if (_Spooder.CollisionRect.Intersects(_Ship.CollisionRect))
                    {
                        isDone = true;
                    }
                }
            }
            return isDone;
        }

        /// <summary>
        /// True while the left or right mouse button is held, while any touch is present, or when
        /// Space is newly pressed; only Space needs a fresh press.
        /// </summary>
        private bool CheckForValidShipActionButton()
        {
            return _Engine.InputMgr.LastRawMouseState.LeftButton == ButtonState.Pressed ||
                   _Engine.InputMgr.LastRawMouseState.RightButton == ButtonState.Pressed ||
                   _Engine.InputMgr.LastRawTouchCollection.Any() ||
                   _Engine.InputMgr.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Space);
        }

        private void FireMissileFromShip()
        {
            if (_Ship != null && _Projectiles != null)
            {
                var proj = _Projectiles.GetNewProjectile();
                // A null result means the pool handed out no projectile this time.
                if (proj != null)
                {
                    // Launches from the ship's position straight up to y = 0 in the same column.
                    proj.BeginProjectileMovement(_Ship.Position, new Vector2(_Ship.Position.X, 0));
                }
            }
        }

        /// <summary>
        /// Swaps the points so point1's cell position is strictly closer to actualPosition, and a
        /// tie also swaps; for example, distances 30 and 10 swap, while 10 and 30 stay.
        /// </summary>
        private void SortGridPointsByCloser(ref Point point1, ref Point point2, Vector2 actualPosition)
        {
            Vector2 p1 = GetGridPointPosition(point1);
            Vector2 p2 = GetGridPointPosition(point2);

            var p1Length = (actualPosition - p1).Length();
            var p2Length = (actualPosition - p2).Length();

            if (p1Length >= p2Length)
            {
                var tempp1 = point1;
                point1 = point2;
                point2 = tempp1;
            }
        }

        /// <summary>
        /// Adds an imageless fungus at the nearer of two grid cells, falling back to the other if
        /// the nearer is occupied, and creates nothing if both are taken; both points are indexed
        /// directly, so they must lie inside the grid.
        /// </summary>
        private void CreateNewFungus(Point point1, Point point2, Vector2 actualPosition)
        {
            if (_GridArray != null)
            {
                //Get the point that the centipede is closest to
                Point pntToCreate = new Point(-1, -1);
                bool createFungus = false;
                SortGridPointsByCloser(ref point1, ref point2, actualPosition);

                if (_GridArray[point1.X, point1.Y] == null)
                {
                    pntToCreate = point1;
                    createFungus = true;
                }
                else if (_GridArray[point2.X, point2.Y] == null)
                {
                    pntToCreate = point2;
                    createFungus = true;
                }

                if (createFungus)
                {
                    var fungi = new FungusBlock(Parent, _ContentManager, Panel, null, pntToCreate, _IndividualGridSpaceSizePixels.X, _IndividualGridSpaceSizePixels.Y);
                    // Set explicitly because the block has no character image to take its position
                    // from.
                    fungi.Position = GetGridPointPosition(fungi.GridPosition);
                    _Fungis.Add(fungi);
                    _GridArray[fungi.GridPosition.X, fungi.GridPosition.Y] = fungi;
                }
            }
        }

        /// <summary>
        /// Callback given to each centipede: when it reaches its target cell, the next cell is
        /// computed and set as the new target in both pixels and grid coordinates.
        /// </summary>
        private void OnCentipedeReachedTarget(Centipede centipede)
        {
            if (centipede != null)
            {
                var nextTarget = CalculateNextTarget(centipede);
                centipede.SetNewTarget(GetGridPointPosition(nextTarget), nextTarget);
            }
        }

        /// <summary>
        /// Steps one column in the current direction, and at an edge changes row via
        /// GetNextTargetRow and reverses direction. If the chosen cell holds a fungus, it instead
        /// reverses and changes row from the current column, and that cell is not checked again.
        /// Example: moving right at column 5 of 38 gives column 6; at column 37, 37 + 1 ≥ 38, so
        /// the row changes and MovingLeft becomes true.
        /// </summary>
        private Point CalculateNextTarget(Centipede centipede)
        {
            Point currentPoint = Point.Zero;
            if (centipede != null)
            {
                currentPoint = centipede.TargetPoint;
                centipede.TransitioningRows = false;
                if (centipede.MovingLeft)
                {
                    //We are going left, so subtract the current target
                    //If we reach the left or there is a fungus, we need to transition to up
                    if (currentPoint.X - 1 < 0)
                    {
                        currentPoint.Y = GetNextTargetRow(centipede.TargetPoint.Y);
                        centipede.TransitioningRows = true;
                        centipede.MovingLeft = false;
                    }
                    else
                    {
                        currentPoint.X -= 1;
                        centipede.MovingLeft = true;
                    }
                }
                else
                {
                    //We are going right, so add one to the current target
                    //If we reach the right or there is a fungus, we need to transition to up
                    if (currentPoint.X + 1 >= _PlayZoneSizeIndex.X)
                    {
                        currentPoint.Y = GetNextTargetRow(centipede.TargetPoint.Y);
                        centipede.TransitioningRows = true;
                        centipede.MovingLeft = true;
                    }
                    else
                    {
                        currentPoint.X += 1;
                        centipede.MovingLeft = false;
                    }
                }
                //Check if there is a fungus, if so go up if you can
                if (_GridArray != null)
                {
                    if (_GridArray[currentPoint.X, currentPoint.Y] != null)
                    {
                        centipede.MovingLeft = !centipede.MovingLeft;
                        currentPoint.X = centipede.TargetPoint.X;
                        currentPoint.Y = GetNextTargetRow(centipede.TargetPoint.Y);
                        centipede.TransitioningRows = true;
                    }
                }
            }
            return currentPoint;
        }

        /// <summary>
        /// Normally one row down, since row index grows downward on screen. From row
        /// _PlayZoneSizeIndex.Y − _ShipRows + 1 on, the step is randomly +1 or −1, and a result at
        /// or past the last row becomes currentRow − 1. Example with 19 rows: rows 15 and up
        /// bounce, and from 17 a +1 gives 18, which is not &lt; 18, so 16 is returned; the last row
        /// is never targeted.
        /// </summary>
        private int GetNextTargetRow(int currentRow)
        {
            //if the current row is high enoigh, allow the centipede to bounce around a bit
            bool allowBounce = currentRow >= _PlayZoneSizeIndex.Y - _ShipRows + 1;
            int bounce = 1;
            if (allowBounce)
            {
                // Next(2) yields 0 or 1, and 0 is mapped to −1.
                bounce = _Rand.Next(2);
                if (bounce == 0)
                    bounce = -1;
            }

            int targetRow = currentRow + bounce;
            if (targetRow < _PlayZoneSizeIndex.Y - 1)
            {
                return targetRow;
            }
            else
            {
                return currentRow - 1;
            }
        }

        /// <summary>
        /// Top-left pixel of a cell: column × cell width, and row × cell height plus the play
        /// zone's top; for example, cell (3,2) with 50x40 cells gives (150, 380). Returns
        /// Vector2.Zero when the grid is null or the point lies outside it.
        /// </summary>
        private Vector2 GetGridPointPosition(Point pnt)
        {
            Vector2 pos = Vector2.Zero;
            if (_GridArray != null)
            {
                if (pnt.X >= 0 && pnt.X < _PlayZoneSizeIndex.X && pnt.Y >= 0 && pnt.Y < _PlayZoneSizeIndex.Y)
                {
                    pos.X = _IndividualGridSpaceSizePixels.X * pnt.X;
                    pos.Y = (_IndividualGridSpaceSizePixels.Y * pnt.Y) + _PlayZoneSizePixels.Top;
                }
            }
            return pos;
        }

        /// <summary>
        /// Tries up to 10 random cells in rows 1 through rows − _ShipRows − 1. If the tenth try
        /// still hits an occupied cell, a scan takes the last free cell found, going column by
        /// column over rows 1 to rows − _ShipRows − 2; if none is free, the occupied point is
        /// returned. Returns Point.Zero while the grid is null.
        /// </summary>
        private Point GetRandomAvailableGridPoint()
        {
            Point pnt = Point.Zero;
            if (_GridArray != null)
            {
                int iterations = 0;
                int maxIterations = 10;
                do
                {
                    pnt.X = _Rand.Next(_GridArray.GetLength(0));
                    pnt.Y = _Rand.Next(_GridArray.GetLength(1) - _ShipRows - 1) + 1;//subtract the final ships rows and one extra so nothing sits in the top row
                    iterations++;
                } while (_GridArray[pnt.X, pnt.Y] != null && iterations < maxIterations);
                //If it maxed out, find a space somewhere
                if (iterations >= maxIterations)
                {
                    if (_GridArray[pnt.X, pnt.Y] != null)
                    {
                        for (int i = 0; i < _GridArray.GetLength(0); i++)
                        {
                            for (int j = 1; j < _GridArray.GetLength(1) - _ShipRows - 1; j++)
                            {
                                if (_GridArray[i, j] == null)
                                {
                                    pnt = new Point(i, j);
                                }
                            }
                        }
                    }
                }
            }

            return pnt;
        }
    }
}
