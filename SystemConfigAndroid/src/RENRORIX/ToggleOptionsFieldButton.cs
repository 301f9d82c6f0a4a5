using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RENRORIX.Contracts;

namespace RENRORIX
{
    /// <summary>
    /// An input field that shows one of a fixed list of options. The owner's release handler calls
    /// ToggleSelectedOption to move to the next option; Text always shows the selected one.
    /// </summary>
    public class ToggleOptionsFieldButton : InputFieldButton
    {
        private List<string> _Options;
        private int _SelectedIndex = 0;

        public ToggleOptionsFieldButton(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, string buttonID, List<string> options, Vector2 position, int width, int height, string fontname, string btntext, int borderWidth, int radius, Color borderColor, Color fillColor, Color fontColor, CenterMode textalignment = CenterMode.None, Keys hotkey = Keys.None)
            : base(parentScreen, contentManager, panel, buttonID, position, width, height, fontname, btntext, borderWidth, radius, borderColor, fillColor, fontColor, textalignment, hotkey)
        {
            _Options = options ?? new List<string>();
            // The initial text selects its option; any other text starts on the first option.
            SetSelectedOption(btntext);
        }

        /// <summary>
        /// The option currently shown, or an empty string when there are no options.
        /// </summary>
        public string GetSelectedOption()
        {
            return _Options.Count > 0 ? _Options[_SelectedIndex] : string.Empty;
        }

        /// <summary>
        /// Selects the option matching the value (case is ignored). Returns false when the value is
        /// not one of the options; the first option is then selected.
        /// </summary>
        public bool SetSelectedOption(string option)
        {
            int index = option == null ? -1 : _Options.FindIndex(o => string.Equals(o, option, StringComparison.OrdinalIgnoreCase));
            _SelectedIndex = index < 0 ? 0 : index;
            Text = GetSelectedOption();
            return index >= 0;
        }

        /// <summary>
        /// Moves to the next option, wrapping from the last back to the first.
        /// </summary>
        public void ToggleSelectedOption()
        {
            if (_Options.Count > 0)
            {
                _SelectedIndex = (_SelectedIndex + 1) % _Options.Count;
            }
            Text = GetSelectedOption();
        }
    }
}
