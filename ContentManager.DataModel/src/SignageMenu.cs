/*
 * A Playlist subtype that adds no members or behavior of its own.
 */
namespace ContentManager.DataModel
{
	public class SignageMenu : Playlist
	{
		public SignageMenu ()
		{
		}
	}
}
