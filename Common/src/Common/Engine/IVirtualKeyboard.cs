using RENRORIX.Contracts;

namespace Common.Engine
{
	/// <summary>
	/// Called when the virtual keyboard closes.
	/// </summary>
	public delegate void CallBack();


	public interface IVirtualKeyboard
	{
		/// <summary>
		/// The overloads take fewer arguments each time; fontoverride overrides the keyboard's text
		/// size.
		/// </summary>
		bool ShowKeyBoard(CallBack _callBackMethod,
								   ITextField field,
								   RENRORIX.ScreenComponent componentToOverlay,
								   string _title,
								   string _description,
								   string _currentString,
								   string placeholder,
								   KeyboardTypes keyboardtype, float fontoverride);

		bool ShowKeyBoard(CallBack _callBackMethod,
								   ITextField field,
							   RENRORIX.ScreenComponent componentToOverlay,
								   string _currentString,

								   KeyboardTypes keyboardtype, float fontoverride);



		bool ShowKeyBoard(CallBack _callBackmethod,
								   ITextField field,
							   RENRORIX.ScreenComponent componentToOverlay,
								   KeyboardTypes keyboardtype, float fontoverride);


		bool ShowKeyBoard(CallBack _callBackmethod);

		/// <summary>
		/// Force the virtual keyboard to hide.
		/// </summary>
		/// <returns>
		/// True if the virtual keyboard was already active and was hidden.
		/// False if the virtual keyboard was not active.
		/// </returns>
		/// <parm name="triggerCallBack">
		/// True if you want to force a call to the CallBack that the keyboard was in still was active earlier.
		/// False if you want to just set the states and NOT call the callback.
		/// </parm>
		bool HideKeyBoard(bool triggerCallBack);

		/// <summary>
		/// Force the keyboard to hide. This will send a call back to the callback method that shows
		/// that the virtual keyboard was in use earlier.
		/// </summary>
		/// <returns>
		/// True if the virtual keyboard was hidden, (yes, like the earlier function, but with the forced 
		/// call to the callback to show the keyboard disappearance). 
		/// 
		/// False if the vert keyboard was on already.
		/// </returns>
		bool HideKeyBoard();
	}

	/// <summary>
	/// Input kind requested from the keyboard. TEXT is 0, so it is the default value.
	/// </summary>
	public enum KeyboardTypes
	{
		TEXT = 0,
		DATETIME,
		EMAIL,
		PHONE,
		NUMBER,
		URI,

		// Other names callers use for the same kinds of input.
		Empty = TEXT, String = TEXT, All = TEXT, AlphaNumeric = TEXT, Full_ASCII = TEXT, File = TEXT,
		STANDARD = TEXT, TextBox_Words = TEXT, DefaultInputType = TEXT, Rotations = TEXT,
		Time = DATETIME,
		Numbers = NUMBER, NumberOnly = NUMBER, Numerical = NUMBER, NUMERICAL = NUMBER, NUMERIC = NUMBER,
		NUMERICINTEGERS = NUMBER, Integer = NUMBER, Numbers_Pad = NUMBER, Numerical_Keyboard = NUMBER,
		PopupNumbersOnly = NUMBER,
		URL = URI, Domain = URI, PopupDomain = URI, SERVER_EDIT = URI,
	}
}
