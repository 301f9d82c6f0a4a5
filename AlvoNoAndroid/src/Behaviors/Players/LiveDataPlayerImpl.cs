/*
 * Specializes the content player for a live-data item: argument setting and row highlighting go to
 * the item itself. Each per-field media command is forwarded to fields through
 * IParentOfMediaControlledFields when the item implements it. Each field method parses its value,
 * picks a MediaCommands value and narrows the target fields with GetAppropriateBands. Unlike the
 * base class, these overrides return false when there is no item, the item cannot take the
 * command, or the value does not parse.
 */
using System;
using System.Linq;
using CommonShared;
using RENRORIX.Contracts;

namespace AlvoNo.Behaviors.Players
{
    public class LiveDataPlayerImpl : ContentPlayerImpl
    {
        /// <summary>
        /// The base class stores the item in _ContentItem, and every override here reaches it only
        /// through that field.
        /// </summary>
        public LiveDataPlayerImpl(ZalvaTroLiveDataItem zalvaTroLiveDataItem)
            : base(zalvaTroLiveDataItem)
        {

        }

        #region IContentPlayer implementation
        /// <summary>
        /// The item's own result is discarded: true means an item was present and false means there
        /// was none.
        /// </summary>
        public override bool SetArgument(string s, string s1)
        {
            if (null != _ContentItem)
            {
                _ContentItem.SetArgument(s, s1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as SetArgument: true whenever an item exists, whatever the item does with the
        /// rows.
        /// </summary>
        public override bool HighlightRows(string[] args)
        {
            if (null != _ContentItem)
            {
                _ContentItem.HighlightRows(args);
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Turns band strings into band numbers, with null as the result when there is nothing to
        /// pass. Any "*" entry yields null at once, entries that are not integers are skipped, and
        /// if none parse the result is also null. For example {"1","x","3"} gives [1,3], {"1","*"}
        /// gives null, and an empty or null array gives null.
        /// </summary>
        private int[] GetAppropriateBands(string[] bands)
        {
            int[] retVal = null;
            if (null != bands && bands.Length > 0)
            {
                System.Collections.Generic.List<int> bandsList = new System.Collections.Generic.List<int>();
                foreach (var band in bands)
                {
                    if (band == "*")
                    {
                        bandsList = null;
                        // Nulling the list both ends the loop and makes the check below return
                        // null, even if numbers were collected before the "*".
                        break;
                    }
                    int bandVal;
                    if (int.TryParse(band, out bandVal))
                    {
                        bandsList.Add(bandVal);
                    }
                }
                if (null != bandsList && bandsList.Any())
                {
                    retVal = bandsList.ToArray();
                }
            }
            return retVal;
        }

        /// <summary>
        /// The timecode must be non-empty and parse with TimeSpan.TryParse; for example "00:01:30"
        /// becomes 90 seconds. Otherwise the method returns false and touches no field.
        /// </summary>
        public override bool FieldSeekTo(string label, string timeCode, string[] bands)
        {
            bool retVal = false;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields && !string.IsNullOrEmpty(timeCode))
            {
                TimeSpan timeSpan;
                if (TimeSpan.TryParse(timeCode, out timeSpan))
                {
                    var parent = _ContentItem as IParentOfMediaControlledFields;
                    if (null != parent)
                    {
                        retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.Seek, timeSpan, GetAppropriateBands(bands));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Parses the timecode as FieldSeekTo does, but sends the TimeSpan with
        /// MediaCommands.SeekBy.
        /// </summary>
        public override bool FieldSeekBy(string label, string timeCode, string[] bands)
        {
            bool retVal = false;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields && !string.IsNullOrEmpty(timeCode))
            {
                TimeSpan timeSpan;
                if (TimeSpan.TryParse(timeCode, out timeSpan))
                {
                    var parent = _ContentItem as IParentOfMediaControlledFields;
                    if (null != parent)
                    {
                        retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.SeekBy, timeSpan, GetAppropriateBands(bands));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Commands that carry no value pass null as the payload.
        /// </summary>
        public override bool FieldPlay(string label, string[] bands)
        {
            bool retVal = false;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields)
            {
                var parent = _ContentItem as IParentOfMediaControlledFields;
                if (null != parent)
                {
                    retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.Play, null, GetAppropriateBands(bands));
                }
            }
            return retVal;
        }

        public override bool FieldTogglePlay(string label, string[] bands)
        {
            bool retVal = false;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields)
            {
                var parent = _ContentItem as IParentOfMediaControlledFields;
                if (null != parent)
                {
                    // The toggle is sent as MediaCommands.PlayOrPause.
                    retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.PlayOrPause, null, GetAppropriateBands(bands));
                }
            }
            return retVal;
        }

        public override bool FieldStop(string label, string[] bands)
        {
            bool retVal = false;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields)
            {
                var parent = _ContentItem as IParentOfMediaControlledFields;
                if (null != parent)
                {
                    retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.Stop, null, GetAppropriateBands(bands));
                }
            }
            return retVal;
        }

        public override bool FieldPause(string label, string[] bands)
        {
            bool retVal = false;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields)
            {
                var parent = _ContentItem as IParentOfMediaControlledFields;
                if (null != parent)
                {
                    retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.Pause, null, GetAppropriateBands(bands));
                }
            }
            return retVal;
        }

        /// <summary>
        /// val must parse as a bool ("true" or "false", case-insensitive), or the method returns
        /// false. The parsed value is sent with MediaCommands.IsMuted.
        /// </summary>
        public override bool FieldSetMute(string label, string val, string[] bands)
        {
            bool retVal = false;
            bool isMute = false;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields && bool.TryParse(val, out isMute))
            {
                var parent = _ContentItem as IParentOfMediaControlledFields;
                if (null != parent)
                {
                    retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.IsMuted, isMute, GetAppropriateBands(bands));
                }
            }
            return retVal;
        }

        public override bool FieldToggleMute(string label, string[] bands)
        {
            bool retVal = false;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields)
            {
                var parent = _ContentItem as IParentOfMediaControlledFields;
                if (null != parent)
                {
                    retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.ToggleMute, null, GetAppropriateBands(bands));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Balance accepts any float that parses; no range is checked here.
        /// </summary>
        public override bool FieldSetBalance(string label, string val, string[] bands)
        {
            bool retVal = false;
            float amount;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields && float.TryParse(val, out amount))
            {
                var parent = _ContentItem as IParentOfMediaControlledFields;
                if (null != parent)
                {
                    retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.Balance, amount, GetAppropriateBands(bands));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Volume must parse as an unsigned integer, so text such as "-5" or "0.5" fails and
        /// returns false; the parsed uint is passed as the payload.
        /// </summary>
        public override bool FieldSetVolume(string label, string val, string[] bands)
        {
            bool retVal = false;
            uint amount;
            if (null != _ContentItem && _ContentItem is IParentOfMediaControlledFields && uint.TryParse(val, out amount))
            {
                var parent = _ContentItem as IParentOfMediaControlledFields;
                if (null != parent)
                {
                    retVal = parent.PassMediaCommandToFieldInBands(label, MediaCommands.Volume, amount, GetAppropriateBands(bands));
                }
            }
            return retVal;
        }
    }
}
