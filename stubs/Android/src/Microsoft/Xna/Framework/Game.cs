// Stands in for MonoGame's Android-only Game members (Game.Activity), added to the DesktopGL Game type.
// Declared outside any namespace so that Game.Activity resolves in every file, as on Android.
using Microsoft.Xna.Framework;

public static partial class GameAndroidMembers
{
    private static AndroidGameActivity _Activity;

    extension(Game)
    {
        /// <summary>
        /// The activity hosting the game.
        /// </summary>
        public static AndroidGameActivity Activity
        {
            get => _Activity;
            set => _Activity = value;
        }
    }
}
