using CommonShared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENRORIX
{
    /// <summary>
    /// One screen and its depth relative to its nearest parent screen. Children are the screens
    /// nested under it.
    /// </summary>
    internal class GameScreenDepthNode
    {
        public double DepthToParentScreen;
        public GameScreen Screen;
        public List<GameScreenDepthNode> NextNodes = new List<GameScreenDepthNode>();

        public void ClearChildren()
        {
            NextNodes?.Clear();
        }
    }

    /// <summary>
    /// Screen list that also builds a depth-ordered array of its screens. The array is cached and
    /// rebuilt only on the first request after SetListHasChanged.
    /// </summary>
    public class GameScreenCollection : List<GameScreen>
    {
        // we need to store it for Remove and Clear
        public RENRORIXGameEngine _Engine;

        public GameScreenCollection(RENRORIXGameEngine engine)
            : base()
        {
            _Engine = engine;
            // The trunk holds no screen. Its children are the screens that have no parent screen.
            _Trunk = new GameScreenDepthNode() { DepthToParentScreen = 0, Screen = null };
        }
        
        private GameScreenDepthNode _Trunk;
        
        // This is a sorted list of the GameScreens with Top most screens first to bottom
        //   most last.  We build this to pass to the graphics device.
        // The generated list is rebuilt ONLY after SetListHasChanged() is called, to ensure optimum
        //   speed.
        private GameScreen[] _FrontToBackOrderedGameScreens;
        public bool NeedToRecalculateDepthTree { get; private set; }
        private object _TrunkLock = new object();

        // Get the screens, top (front) to bottom (back).  Rebuild the soringin list if necessary
        public GameScreen[] GetFrontToBackDepthSortedGameScreens()
        {
            lock (_TrunkLock)
            {
                if (NeedToRecalculateDepthTree) RecalculateScreenDepthTree();
                // Returns a copy so callers cannot disturb the cached order. Returns null when no
                // screens have been ordered.
                return _FrontToBackOrderedGameScreens?.Clone() as GameScreen[];
            }
        }
        
        // Get the screens, bottom (back) to top (front).  Rebuild the soringin list if necessary.
        public GameScreen[] GetBackToFrontDepthSortedGameScreens()
        {
            lock (_TrunkLock)
            {
                if (NeedToRecalculateDepthTree) RecalculateScreenDepthTree();
                // Reverses a copy, never the cached front-to-back array.
                GameScreen[] returnValue = _FrontToBackOrderedGameScreens?.Clone() as GameScreen[];
                if (returnValue != null)
                    Array.Reverse(returnValue);
                return returnValue;
            }
        }

        // Indicate that we need to recalculate the depth tree, because the sorting has changed.
        // It will be recalculated the next time that the tree is requested.
        public void SetListHasChanged()
        {
            lock (_TrunkLock)
            {
                // Only sets the flag. The rebuild runs inside the next
                // Get...DepthSortedGameScreens call.
                NeedToRecalculateDepthTree = true;
            }
        }

        protected void RemoveItem(int index)
        {
            // Indicate to the engine that the list of screens has changed.
            SetListHasChanged();

            // fix the defaults screen if needed
            GameScreen screen = this[index];
            // If the removed screen was the default, the default falls back to the engine's main
            // app screen.
            if (this._Engine.DefaultScreen == screen)
            {
                this._Engine.DefaultScreen = _Engine.MainAppScreen;
            }
            this.RemoveAt(index);
        }

        public void RecalculateScreenDepthTree()
        {
            lock (_TrunkLock)
            {
                NeedToRecalculateDepthTree = false;
                _FrontToBackOrderedGameScreens = null;

                // Rebuilt from scratch each time. Nodes from the previous build are dropped.
                _Trunk.ClearChildren();
                if (this.Any())
                {
                    GameScreen parentScreen = null;
                    PanelScaler parentScaler = null;
                    double currentDivisor = 1000d;
                    double newDepth = 0d;

                    Dictionary<GameScreen, GameScreenDepthNode> dictNodes = new Dictionary<GameScreen, GameScreenDepthNode>();

                    foreach (GameScreen screen in this)
                    {
                        parentScreen = null;
                        parentScaler = screen.ParentScaler;
                        currentDivisor = 1000d;
                        // Truncates the depth to three decimals. For example, 0.12345 becomes
                        // 0.123.
                        newDepth = (int)(1000f * screen.Depth) / 1000.0;
                        // Walks up through plain scalers to the first ancestor that is a screen.
                        // Each scaler pushes the depth built so far three more decimal places down
                        // and puts its own depth in front.
                        while (parentScaler != null)
                        {
                            if (parentScaler is GameScreen)
                            {
                                // How convenient.
                                // We have gotten to the second top most parent, easy...
                                // so set the parent to this scaler, and make sure that the 
                                //   while loop ends
                                parentScreen = parentScaler as GameScreen;
                                break;
                            }
                            else
                            {
                                // We are still a scaler passing around here.  Multiply our future
                                //   depths by 1000 to get them tot he next smallest level after the decimal.
                                double scalerDepth = (int)(1000f * parentScaler.Depth) / 1000.0;
                                // Example: screen depth 0.5 under a scaler of depth 0.2 gives 0.5
                                // * 1000 / 1000000 + 0.2 = 0.2005. A further outer scaler of 0.3
                                // gives 0.3002005, so outer depths weigh most.
                                newDepth *= currentDivisor;
                                currentDivisor *= 1000d;
                                newDepth /= currentDivisor;
                                // push the scaler depth to represent depth of the next greatest significance.
                                newDepth += scalerDepth;

                                // Keeps the combined depth within 0 to 1.
                                newDepth = Math.Max(newDepth, 0d);
                                newDepth = Math.Min(newDepth, 1d);
                            }
                            parentScaler = parentScaler.ParentScaler;
                        }

                        // we have the parent screen node so add this screen to it
                        if (!dictNodes.ContainsKey(screen))
                        {
                            // new screen, could have one or more children
                            dictNodes.Add(screen, new GameScreenDepthNode()
                            {
                                Screen = screen,
                                DepthToParentScreen = newDepth,
                            });
                        }
                        else
                        {
                            // node already exists, but set the depth to make sure.
                            dictNodes[screen].DepthToParentScreen = newDepth;
                        }

                        // A screen with no parent screen hangs from the trunk. A parent met before
                        // its own turn gets a placeholder node, which is reused and given its
                        // depth later. A parent screen that is not in this list is never attached,
                        // so its children are left out of the order.
                        if (parentScreen == null)
                        {
                            // just add it to the trunk
                            _Trunk.NextNodes.Add(dictNodes[screen]);
                        }
                        else if (!dictNodes.ContainsKey(parentScreen))
                        {
                            // not in the tree, so create it here
                            GameScreenDepthNode parentNode = new GameScreenDepthNode() { Screen = parentScreen };
                            parentNode.NextNodes.Add(dictNodes[screen]);
                            dictNodes.Add(parentScreen, parentNode);
                        }
                        else
                        {
                            // parent exists, we're adding the child now.
                            dictNodes[parentScreen].NextNodes.Add(dictNodes[screen]);
                        }
                    }
                }

                // Get our front to back sorted list of game screens
                List<GameScreen> screensOrdered = GetOrderedChildrenOfNode(_Trunk);
                // With no screens, the cached array stays null.
                if (screensOrdered != null && screensOrdered.Any())
                {
                    _FrontToBackOrderedGameScreens = screensOrdered.ToArray();
                }
            }
        }

        /// <summary>
        /// Depth-first. Children are sorted by DepthToParentScreen with AscendingComparer, each
        /// child's subtree is listed in turn, and the node's own screen comes last. So a parent
        /// screen always follows every screen nested in it.
        /// </summary>
        private List<GameScreen> GetOrderedChildrenOfNode(GameScreenDepthNode node)
        {
            List<GameScreen> returnValue = new List<GameScreen>();
            if (node != null)
            {
                if (node.NextNodes != null && node.NextNodes.Any())
                {
                    // This is the ordered (by depth) list of screens we will assemble, recursively, 
                    // and return.
                    SortedList<double, GameScreenDepthNode> orderedNodes
                        = new SortedList<double, GameScreenDepthNode>(new AscendingComparer<double>());

                    foreach (GameScreenDepthNode nextNode in node.NextNodes)
                    {
                        orderedNodes.Add(nextNode.DepthToParentScreen, nextNode);
                    }
                    foreach (GameScreenDepthNode nextNode in orderedNodes.Values)
                    {
                        returnValue.AddRange(GetOrderedChildrenOfNode(nextNode));
                    }
                }
                if (node.Screen != null)
                {
                    returnValue.Add(node.Screen);
                }
            }
            return returnValue;
        }
    }
}
