using RENRORIX.Contracts;
using Microsoft.Xna.Framework;

namespace AlvoNo.LdTable
{
    /// <summary>
    /// An overlay band drawn over a selected row. While it is shown, the original band is hidden.
    /// </summary>
    public class LiveDataHighlightBand : LiveDataBand
    {
        protected LiveDataBand _OriginalBand;
        public LiveDataHighlightBand(string name, LiveData.ComponentCreationData creationdata,
            bool internallyDetectTouches = false) : base(name, creationdata, internallyDetectTouches)
        {
            BackgroundColor = Color.Transparent;
        }

        public void SetOriginalBand(LiveDataBand originalBand, bool triggerRowInteractivity)
        {
            //Restore the previously highlighted original band, if any.
            _OriginalBand?.Show();
            // Copies index, position and data from the original before hiding it, so the overlay
            // matches the row it replaces.
            if (originalBand != null)
            {
                EventIndex = originalBand.EventIndex;
                _OriginalBand = originalBand;
                Position = originalBand.Position;
                UpdateEventData(originalBand.Resolver);
                originalBand.Hide();
                Show();

                if (triggerRowInteractivity)
                {
                    TriggerRowInteractivity();
                }
            }
            else
            {
                Clear();
            }



        }

        /// <summary>
        /// Hides the highlight band when the highlights are removed.
        /// </summary>
        public void Clear()
        {
            Hide();
        }

        /// <summary>
        /// Resets the event index and shows the original band again before hiding.
        /// </summary>
        public override void Hide()
        {
            // An index of -1 together with showing the original again undoes everything
            // SetOriginalBand did, so Clear and Hide leave no row hidden.
            EventIndex = EmptyEventId;
            _OriginalBand?.Show();
            _OriginalBand = null;
            base.Hide();
        }
    }
}
