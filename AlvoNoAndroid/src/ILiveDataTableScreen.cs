/*
 * Contract for a paged live-data table screen. It builds its layout from a free-form event list at
 * a given width and height and updates bands with a game time and update type. It pages by index
 * or by offset with optional wrap, and reports page changes through `OnCurrentPageChanged`. It
 * also forwards media commands to bands by field label and exposes size, visibility, pause and
 * scroll-position settings.
 */
using ContentManager.DataModel;
using ZalvaTro.Download;
using RENRORIX.Contracts;
using Newtonsoft.Json.Linq;
namespace AlvoNo
{
	public delegate void OnCurrentPageIndexChangedDelegate(int newPage);
	public interface ILiveDataTableScreen
	{
		OnCurrentPageIndexChangedDelegate OnCurrentPageChanged
		{
			get;
			set;
		}
		void Dispose();
		bool Done
		{
			get;
		}
		void HighlightRowsFromScript(string[] args);
		LiveDataReceiverComponent LiveDataComponent
		{
			get;
			set;
		}
		ITextResolver LiveDataTextResolver
		{
			get;
			set;
		}
		int CurrentVisiblePage
		{
			get;
		}
		int LastVisiblePage
		{
			get;
		}
		void ParseLayoutFreeForm(FreeFormEventListLayout layout, int width, int height);
		bool ChangePageTo(int index);
		bool ChangePageBy(int offset, bool wrap);
		void SetupScreen();
		void UpdateBands(Microsoft.Xna.Framework.GameTime gametime, LiveDataTableScreen.UpdateEventsType updateType);
		int Width
		{
			get;
			set;
		}
		int Height
		{
			get;
			set;
		}
		bool Visible
		{
			get;
			set;
		}
		bool StoreLastScrollPosition
		{
			get;
			set;
		}
		void UpdatedResolverEventList();
		bool PauseUpdating { get; set; }
		/// <summary>
		/// Leaving bands as null is the default call form.
		/// </summary>
		bool PassMediaCommandToBands(string fieldLabel, MediaCommands command, object extraData, int[] bands = null);
		void SignalTicketOfItemReset();
        void ResetItemContent();
        void ChangePositionToEventIndex(int eventIndex);
    }
}
