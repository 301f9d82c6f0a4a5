using System;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Version of undo information.
    /// Keeps track of the parent and sibling at the time the the object was deleted
    /// 
    /// Note:
    /// - Not serializable
    /// - Not part of the project data
    /// 
    /// </summary>
    public class UndoInformation
    {
        /// <summary>
        /// The parent that the object was moved to... this information
        /// will be lost after the undoing.  We will need some way to
        /// "register" the owner later.
        /// </summary>
        public ILevel LastParent { get; set; }

        /// <summary>
        /// The parent that the object belonged to before a move operation
        /// </summary>
        public ILevel OriginalParent { get; private set; }
        
        /// <summary>
        /// A flag indicating whether the object was actually moved since being 
        /// cleared.  A clear will set that flag to false, but it will not
        /// necessarily update the OriginalParent.
        /// </summary>
        public bool WasMoved { get; private set; }

        /// <summary>
        /// The GUID of the sibling after the item was removed
        /// </summary>
        public Guid NextSibling { get; set; }

        /// <summary>
        /// Clears the parent and sibling information - called when a move is
        /// complete.
        /// </summary>
        public void Clear(ILevel parent)
        {
            // OriginalParent becomes the given parent and is the baseline the next NotifyNewParent
            // compares against.
            LastParent   = null;
            WasMoved     = false;
            NextSibling  = Guid.Empty;
            OriginalParent = parent;
        }

        /// <summary>
        /// This function is called when setting the intial parent.  At this
        /// point, if there was a previous parent, we want to see if the new
        /// one is different.
        /// </summary>
        /// <param name="parent">The new parent.</param>
        public void NotifyNewParent(ILevel parent)
        {
            // Compares by UniqueId instead of by reference, with null treated as Guid.Empty, so a
            // null parent against a null original counts as not moved.
            Guid parentId = (parent != null) ?
                parent.UniqueId :
                Guid.Empty;
            Guid originalId = (OriginalParent != null) ?
                OriginalParent.UniqueId :
                Guid.Empty;

            // Each call overwrites the flag, so moving back to the original parent clears it
            // again.
            WasMoved = (parentId != originalId);
        }
    }
}
