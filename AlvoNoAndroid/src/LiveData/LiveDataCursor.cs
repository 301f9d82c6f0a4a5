using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace AlvoNo.LiveData
{
    /// <summary>
    /// Hands out the parsed events a window at a time. A positive FetchCount moves forward from the
    /// first record, a negative one moves back from the last; zero hands out every record at once.
    /// </summary>
    public class LiveDataCursor
    {
        private List<Event> _Data = new List<Event>();
        private int _Position;

        public LiveDataCursor(CursorProperties properties)
        {
            Properties = properties;
        }

        public CursorProperties Properties { get; private set; }

        /// <summary>
        /// Hash of the data last given to SetData; null until data is set.
        /// </summary>
        public int? DataHashCode { get; private set; }

        /// <summary>
        /// True once a fetch has reached the end of the data (the start, when moving back).
        /// </summary>
        public bool Eod { get; private set; }

        public void SetData(IList<Event> data, int hashCode)
        {
            _Data = data == null ? new List<Event>() : new List<Event>(data);
            DataHashCode = hashCode;
        }

        public void Reset()
        {
            _Position = Properties.FetchCount < 0 ? _Data.Count : 0;
            Eod = false;
        }

        public void Shuffle(ShuffleProperties shuffleProperties)
        {
            LiveDataReader.Shuffle(_Data, shuffleProperties);
        }

        public List<Event> Fetch()
        {
            var result = new List<Event>();
            int count = Math.Abs(Properties.FetchCount);
            if (count == 0 || count > _Data.Count)
            {
                count = _Data.Count;
            }
            if (Properties.FetchCount >= 0)
            {
                while (result.Count < count && _Position < _Data.Count)
                {
                    result.Add(_Data[_Position++]);
                    if (_Position == _Data.Count)
                    {
                        Eod = true;
                        if (Properties.CanWrap && result.Count < count)
                        {
                            _Position = 0;
                        }
                    }
                }
                if (Properties.CanWrap && _Position == _Data.Count)
                {
                    _Position = 0;
                }
            }
            else
            {
                while (result.Count < count && _Position > 0)
                {
                    result.Insert(0, _Data[--_Position]);
                    if (_Position == 0)
                    {
                        Eod = true;
                        if (Properties.CanWrap && result.Count < count)
                        {
                            _Position = _Data.Count;
                        }
                    }
                }
                if (Properties.CanWrap && _Position == 0)
                {
                    _Position = _Data.Count;
                }
            }
            if (_Data.Count == 0)
            {
                Eod = true;
            }
            return result;
        }
    }
}
