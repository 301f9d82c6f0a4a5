/*
 * Shows a scrolling window over a list of strings through a fixed set of TextComponent rows,
 * stacked down from WindowPosition one LineHeight apart. The row count is the area height divided
 * by the line height, and the rows are created once in the constructor, so later size changes
 * alter TotalDisplayStrings but not the row array. ShowEntriesStartAt copies the visible slice of
 * TextList into the rows. Top, Bottom, Up and Down scroll that slice and move SelectedIndex, whose
 * setter paints the selected row Aquamarine when HighlightPosition is on, and CreateTextList fills
 * TextList from a delimited string.
 */
using Common.MenuCreation;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;
using RENRORIX.ContentItem;

namespace RENRORIX {
    public class TextWindow {
        private Vector2 _WindowPosition;
        private int _Width;
        private bool _HighlightPosisiton;
        private int _selectedIndex;
        /// <summary>
        /// Row on screen, not list index, of the currently highlighted row; -1 means none.
        /// </summary>
        private int _lastSelectedIndex = -1;
        private int _firstVisibleLine;

        private List<string> _TextList;

        private int _lineHeight;
        private int _totalDisplayStringAreaHeight;
        private int _totalDisplayStrings;
        /// <summary>
        /// Row count used when no usable line height is set.
        /// </summary>
        private int defaultLineStringCount = 3;

        public TextComponent[] DisplayStrings;
        private IMCPContentMgr _ContentManager;
        private PanelScaler _Panel;
        private IGameScreen _ParentScreen;

        private float _Depth;
        private string _Fontname;

        public Vector2 WindowPosition {
            get {
                return _WindowPosition;
            }
            set {
                _WindowPosition = value;
            }
        }

        public int Width {
            get {
                return _Width;
            }
            set {
                _Width = value;
            }
        }

        public bool HighlightPosition {
            get { return _HighlightPosisiton; }
            set { _HighlightPosisiton = value; }
        }

        public int SelectedIndex {
            get {
                return _selectedIndex;
            }
            // Selection is a TextList index, and the highlighted row is that index minus
            // FirstVisibleLine, so scroll first and select after. Example: with FirstVisibleLine
            // 5, selecting 7 clears the old row and paints row 2, while selecting 3 paints nothing
            // because row -2 is out of range.
            set {
                _selectedIndex = value;
                if (HighlightPosition) {
                    if (_lastSelectedIndex >= 0 && _lastSelectedIndex < DisplayStrings.Length) {
                        DisplayStrings[_lastSelectedIndex].BackgroundColor = Color.Transparent;
                    }
                    _lastSelectedIndex = _selectedIndex - _firstVisibleLine;
                    if (_lastSelectedIndex >= 0 && _lastSelectedIndex < DisplayStrings.Length) {
                        DisplayStrings[_lastSelectedIndex].BackgroundColor = Color.Aquamarine;
                    }
                }
            }
        }

        public int FirstVisibleLine {
            get {
                return _firstVisibleLine;
            }
            set {
                _firstVisibleLine = value;
            }
        }

        public List<string> TextList {
            get {
                return _TextList;
            }
            set {
                _TextList = value;
            }
        }

        public int LineHeight {
            get {
                return _lineHeight;
            }
            set {
                // Values of 5 or less are ignored and the old height kept.
                if (value > 5) {
                    _lineHeight = value;
                    CalculateTotalDisplayStrings();
                }
            }
        }

        public int TotalDisplayStringAreaHeight {
            get {
                return _totalDisplayStringAreaHeight;
            }
            set {
                // Values of 1 or less are ignored.
                if (value > 1) {
                    _totalDisplayStringAreaHeight = value;
                    CalculateTotalDisplayStrings();
                }
            }
        }

        public int TotalDisplayStrings {
            get {
                return _totalDisplayStrings;
            }
        }

        /// <summary>
        /// LineHeight is set before the area height, so the row count is 0 at first and settles
        /// when the area is set. With a valid area, a lineHeight of 5 or less leaves the height at
        /// 0 and the count at defaultLineStringCount, and an area height of 1 or less gives 0 rows.
        /// </summary>
        public TextWindow(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, int lineHeight, int totalDisplayStringAreaHeight, int windowPositionX, int windowPositionY, int windowWidth, float depth, string fontname) {
            _Depth = depth;
            _Fontname = fontname;

            _WindowPosition = new Vector2(windowPositionX, windowPositionY);
            _Width = windowWidth;

            _ParentScreen = parentScreen;
            _ContentManager = contentManager;
            _Panel = panel;

            _TextList = new List<string>();

            LineHeight = lineHeight;
            TotalDisplayStringAreaHeight = totalDisplayStringAreaHeight;

            // Must follow the sizes above, since the row array is sized from TotalDisplayStrings.
            CreateTextComponentDisplayList();
        }

        /// <summary>
        /// Clamps the start so the last page stays full when it can: with 10 entries and 4 rows a
        /// start of 8 becomes 6, and with fewer entries than rows it becomes 0. Rows past the end
        /// of the list, or holding null or empty entries, are blanked.
        /// </summary>
        public void ShowEntriesStartAt(int startPos) {
            var maxStartPos = TextList.Count - TotalDisplayStrings;
            if (startPos > maxStartPos) {
                startPos = maxStartPos;
            }
            if (startPos < 0) {
                startPos = 0;
            }
            FirstVisibleLine = startPos;
            int txtIndex = startPos;

            bool lineHasData;
            // Bounded by both counts because the row array keeps its constructed size if the line
            // or area height changes later.
            for (int i = 0; i < TotalDisplayStrings && i < DisplayStrings.Length; i++) {
                lineHasData = false;
                if (txtIndex < TextList.Count && !string.IsNullOrEmpty(TextList[txtIndex])) {
                    DisplayStrings[i].Text = TextList[txtIndex];
                    lineHasData = true;
                }
                if (!lineHasData) {
                    DisplayStrings[i].Text = string.Empty;
                }
                txtIndex++;
            }
        }

        public void Top() {
            ShowEntriesStartAt(0);
            SelectedIndex = 0;
        }

        public void Bottom() {
            // Passing Count relies on the clamp to show the last full page.
            ShowEntriesStartAt(TextList.Count);
            SelectedIndex = TextList.Count - 1;
        }

        /// <summary>
        /// With highlighting on, the view scrolls only when the selection is already on the top
        /// row; without it, the view scrolls every time. The selection then moves up one unless it
        /// is at 0.
        /// </summary>
        public void Up() {
            if (HighlightPosition) {
                if (SelectedIndex == FirstVisibleLine) {
                    ShowEntriesStartAt(FirstVisibleLine - 1);
                }
            } else {
                ShowEntriesStartAt(FirstVisibleLine - 1);
            }

            if (SelectedIndex != 0) {
                SelectedIndex--;
            }
        }

        public void Down() {
            if (HighlightPosition) {
                // The bottom row is FirstVisibleLine plus the row count minus one, e.g. entries 5
                // to 8 with 4 rows.
                if (SelectedIndex == FirstVisibleLine + (DisplayStrings.Length - 1)) {
                    ShowEntriesStartAt(FirstVisibleLine + 1);
                }
            } else {
                ShowEntriesStartAt(FirstVisibleLine + 1);
            }
            if (SelectedIndex != TextList.Count - 1) {
                SelectedIndex++;
            }
        }

        /// <summary>
        /// Clamps to the list range; an empty list gives 0.
        /// </summary>
        public void SetSelectedAt(int loc) {
            if (loc >= TextList.Count) {
                loc = TextList.Count - 1;
            }
            if (loc < 0) {
                loc = 0;
            }
            SelectedIndex = loc;
        }

        /// <summary>
        /// Selects the first entry equal to text; with no match the selection is left unchanged.
        /// </summary>
        public void SetSelectedByText(string text) {
            var index = 0;
            foreach (var item in TextList) {
                if (item.Equals(text)) {
                    SelectedIndex = index;
                    break;
                }
                index++;
            }
        }

        /// <summary>
        /// Integer division, so an area of 300 with line height 40 gives 7 rows and the leftover 20
        /// is unused.
        /// </summary>
        private void CalculateTotalDisplayStrings() {
            if (LineHeight != 0) {
                _totalDisplayStrings = TotalDisplayStringAreaHeight / LineHeight;
                if (_totalDisplayStrings < 0) {
                    _totalDisplayStrings = defaultLineStringCount;
                }
            } else {
                _totalDisplayStrings = defaultLineStringCount;
            }
        }

        /// <summary>
        /// Removes each row component from its screen.
        /// </summary>
        public void Dispose() {
            if (DisplayStrings != null) {
                for (int i = 0; i < DisplayStrings.Length; i++) {
                    DisplayStrings[i].RemoveComponent();
                }
            }
        }

        /// <summary>
        /// Rows get a transparent background so the SelectedIndex setter can show the highlight
        /// just by changing it.
        /// </summary>
        private void CreateTextComponentDisplayList() {
            DisplayStrings = new TextComponent[TotalDisplayStrings];

            Vector2 position = _WindowPosition;
            for (int i = 0; i < TotalDisplayStrings; i++) {
                DisplayStrings[i] = new TextComponent(_ParentScreen, _ContentManager, _Panel);
                DisplayStrings[i].BackgroundColor = Color.Transparent;
                DisplayStrings[i].ScreenComponentColor = Color.Black;
                DisplayStrings[i].Depth = _Depth;
                DisplayStrings[i].FontName = _Fontname;
                DisplayStrings[i].Height = LineHeight;
                DisplayStrings[i].Width = Width;
                DisplayStrings[i].Position = position;
                DisplayStrings[i].TextCenterMode = RENRORIX.Contracts.CenterMode.HORIZONTAL;
                DisplayStrings[i].FontSize = StyleSettings.Font_SubHeaderSize;
                DisplayStrings[i].Visible = true;
                DisplayStrings[i].WrapText = false;
                DisplayStrings[i].Text = string.Empty;
                DisplayStrings[i].AutoShrink = false;

                // Rows are stacked with no gap between them.
                position.Y += LineHeight;
            }
        }

        public void CreateTextList(string stringToSplit) {
            CreateTextList(stringToSplit, '\n');
        }

        /// <summary>
        /// Replaces the list with the trimmed, non-blank pieces, e.g. "a\n  \n b " gives "a" and
        /// "b", then redraws from the current FirstVisibleLine, which ShowEntriesStartAt clamps to
        /// the new size. A null or empty string leaves an empty list.
        /// </summary>
        public void CreateTextList(string stringToSplit, char delimiter) {
            if (TextList != null) {
                TextList.Clear();
            }
            if (!string.IsNullOrEmpty(stringToSplit)) {
                var txtArray =
                    stringToSplit.Split(delimiter).Select(p => p.Trim()).Where(p => !string.IsNullOrWhiteSpace(p))
                        .ToArray();
                TextList = txtArray.ToList();
            } else {
                TextList = new List<string>();
            }

            ShowEntriesStartAt(this.FirstVisibleLine);
        }
    }
}
