// Stands in for Android.App.Activity: a screen of the app, whose life cycle the host drives.
namespace Android.App
{
    public partial class Activity : Android.Content.Context
    {
        /// <summary>
        /// Set by Finish; the host then stops and destroys the activity.
        /// </summary>
        public bool IsFinishing { get; private set; }

        public virtual void Finish()
        {
            IsFinishing = true;
        }
    }
}
