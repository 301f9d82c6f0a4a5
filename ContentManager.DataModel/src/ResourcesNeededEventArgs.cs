using System;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Event arguments for the resources needed event
    /// </summary>
    public class ResourcesNeededEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">The current context of the player</param>
        public ResourcesNeededEventArgs(IPlayerContext context)
        {
            _context = context;
        }
        private IPlayerContext _context;
        /// <summary>
        /// Context of the player.
        /// </summary>
        public IPlayerContext Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Each inner list is one event stream, and earlier lists have higher priority. The value
        /// stays null until a handler sets it.
        /// </summary>
        private IList<IList<Event>> _resources;
        /// <summary>
        /// Set of eventstreams of resource needed in priority order.
        /// </summary>
        public IList<IList<Event>> Resources
        {
            get
            {
                return _resources;
            }
            set
            {
                _resources = value;
            }
        }
    }
}
