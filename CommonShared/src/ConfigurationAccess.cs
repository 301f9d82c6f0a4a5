/*
 * Holds the placement of an access button and a pin pad in two forms: public string fields that
 * hold the values as text, and protected parsed values (a vector for left/top plus integer sizes
 * and a location). ConvertAccessData fills the parsed values from the strings. SetAccessButtonData
 * and SetAccessPinPadData write both forms at once. The Get methods read only the parsed values,
 * so after the strings are changed directly, ConvertAccessData must run before a Get call sees the
 * change.
 */
using System;

namespace CommonShared
{
    public class ConfigurationAccess
    {
        /// <summary>
        /// Four corners numbered 0 to 3. SetAccessButtonLocation clamps to this range by counting
        /// the members, so adding a member widens the accepted range.
        /// </summary>
        public enum AccessButtonLocations
        {
            TOP_LEFT = 0,
            TOP_RIGHT = 1,
            BOT_LEFT = 2,
            BOT_RIGHT = 3,
        }

        public const int ACCESS_BTN_MIN_WIDTH = 25;
        public const int ACCESS_BTN_MIN_HEIGHT = 25;

        #region Member Variables
        /// <summary>
        /// Built with X from the left value and Y from the top value, both here and for the pin
        /// pad.
        /// </summary>
        protected RenrorixVector _AccessBtnPosition = new RenrorixVector(0f, 0f);
        public string AccessBtnTop = "0";
        public string AccessBtnLeft = "0";
        public string AccessBtnWidth = "100";
        public string AccessBtnHeight = "100";
        public string AccessButtonLocation = "0";

        /// <summary>
        /// These stay 0 until ConvertAccessData or a Set method runs, even though the matching
        /// strings start at "100".
        /// </summary>
        protected int _AccessBtnWidth;
        protected int _AccessBtnHeight;

        protected int _AccessButtonLocation;

        protected RenrorixVector _PinPadPosition = new RenrorixVector(0f, 0f);
        public string PinPadTop = "200";
        public string PinPadLeft = "200";
        public string PinPadWidth = "600";
        public string PinPadHeight = "800";

        protected int _PinPadWidth;
        protected int _PinPadHeight;
        #endregion
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Each TryParse that fails leaves its target at 0, so text such as "abc" or an empty
        /// string becomes a zero coordinate or size with no error. Top and left are parsed as
        /// floats and the sizes and location as ints, so "12.5" works for a position but gives a
        /// size of 0. The location is stored unclamped here; GetAccessButtonData clamps it later.
        /// </summary>
        public void ConvertAccessData()
        {
            float tempValueTop;
            float tempValueLeft = 0f;
            float.TryParse(AccessBtnTop, out tempValueTop);
            float.TryParse(AccessBtnLeft, out tempValueLeft);
            int.TryParse(AccessBtnWidth, out _AccessBtnWidth);
            int.TryParse(AccessBtnHeight, out _AccessBtnHeight);
            int.TryParse(AccessButtonLocation, out _AccessButtonLocation);

            _AccessBtnPosition = new RenrorixVector(tempValueLeft / 1, tempValueTop / 1); 


            float tempValueTopPin;
            float tempValueLeftPin = 0f;
            float.TryParse(PinPadTop, out tempValueTopPin);
            float.TryParse(PinPadLeft, out tempValueLeftPin);
            int.TryParse(PinPadWidth, out _PinPadWidth);
            int.TryParse(PinPadHeight, out _PinPadHeight);

            _PinPadPosition = new RenrorixVector(tempValueLeftPin / 1, tempValueTopPin / 1);

        }
        /// <summary>
        /// Clamps the index into the enum range and also writes it back to the string field: with
        /// four members, -2 becomes 0 and 7 becomes 3.
        /// </summary>
        private void SetAccessButtonLocation( int value )
        {
			if ( value < 0 )
				value = 0;

			if ( value >= Enum.GetValues( typeof( AccessButtonLocations ) ).Length )
				value = Enum.GetValues( typeof( AccessButtonLocations ) ).Length - 1;

			_AccessButtonLocation = value;
			AccessButtonLocation = _AccessButtonLocation.ToString();
        }

        public void SetAccessButtonData(int configBtntop, int configBtnleft, int configBtnWidth, int configBtnHeight, int configBtnLocation)
        {
            AccessBtnTop		= configBtntop.ToString();
            AccessBtnLeft		= configBtnleft.ToString();
            AccessBtnWidth		= configBtnWidth.ToString();
            AccessBtnHeight		= configBtnHeight.ToString();
			
			_AccessBtnPosition	= new RenrorixVector( configBtnleft, configBtntop );
            _AccessBtnWidth		= configBtnWidth;
            _AccessBtnHeight	= configBtnHeight;

            SetAccessButtonLocation(configBtnLocation);
        }
        /// <summary>
        /// Re-clamps the stored location first, because ConvertAccessData may have parsed an
        /// out-of-range value, and this also rewrites AccessButtonLocation. The out parameters put
        /// Y before X. Positions are truncated to int, so 10.9 gives 10.
        /// </summary>
        public void GetAccessButtonData(out AccessButtonLocations location, out int btnY, out int btnX, out int configAccessBtnWidth, out int configAccessBtnHeight)
        {
            SetAccessButtonLocation(_AccessButtonLocation);

            location = (AccessButtonLocations)_AccessButtonLocation;
            configAccessBtnWidth = _AccessBtnWidth;
            configAccessBtnHeight = _AccessBtnHeight;
            btnX = (int)_AccessBtnPosition.X;
            btnY = (int)_AccessBtnPosition.Y;
        }
        /// <summary>
        /// Unlike the button setter, this takes float coordinates and applies no clamping. The
        /// strings come from float.ToString, so they follow the current culture's number format.
        /// </summary>
        public void SetAccessPinPadData(float configPinPadtop, float configPinPadleft, int configPinPadWidth, int configPinPadHeight)
        {
                PinPadTop = configPinPadtop.ToString();
                PinPadLeft = configPinPadleft.ToString();
                PinPadWidth = configPinPadWidth.ToString();
                PinPadHeight = configPinPadHeight.ToString();
                _PinPadPosition = new RenrorixVector(configPinPadleft, configPinPadtop);
                _PinPadWidth = configPinPadWidth;
                _PinPadHeight = configPinPadHeight;
        }
        public void GetAccessPinPadData(out RenrorixVector configAccessPinPadPosition, out int configAccessPinPadWidth, out int configAccessPinPadHeight)
        {
                configAccessPinPadPosition = _PinPadPosition;
                configAccessPinPadWidth = _PinPadWidth;
                configAccessPinPadHeight = _PinPadHeight;

        }
    }
}
