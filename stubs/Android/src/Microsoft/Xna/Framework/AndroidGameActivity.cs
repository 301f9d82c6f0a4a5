// Stands in for MonoGame's Android-only AndroidGameActivity: the activity that hosts the game.
namespace Microsoft.Xna.Framework
{
    public partial class AndroidGameActivity : Android.App.Activity
    {
        /// <summary>
        /// The newest activity becomes Game.Activity, as on Android when it is created.
        /// </summary>
        public AndroidGameActivity()
        {
            Game.Activity = this;
        }
    }
}
