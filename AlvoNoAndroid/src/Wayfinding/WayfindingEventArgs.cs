using ZalvaTro.Download;
using System;

namespace AlvoNo.Wayfinding
{
    /// <summary>
    /// Event data that carries the text resolver used by the wayfinding content.
    /// </summary>
    public class WayfindingEventArgs : EventArgs
    {
        #region Constructor

        /// <summary>Initializes a new instance of the <see cref="WayfindingEventArgs"/> class.</summary>
        public WayfindingEventArgs(ITextResolver textResolver)
        {
            // The resolver is required, so consumers can read TextResolver without a null check; a
            // null argument fails here instead of later.
            if (textResolver == null)
                throw new ArgumentNullException("textResolver");

            TextResolver = textResolver;
        }

        #endregion

        #region Properties

        /// <summary>Gets the ITextResolver instance.</summary>
        public ITextResolver TextResolver { get; private set; }
        #endregion
    }
}
