/*
 * Plain data records for progressive jackpot activity: meter updates, jackpot hits and jackpot
 * clears, collected into ProgressiveJackpots. The Amount setters derive a display string or a
 * timestamp. The collection class exposes each list twice, as a settable IList for code and as an
 * array property that XmlSerializer reads and writes. Lookups are linear scans that return the
 * first match or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Progressive
{
    [Serializable]
    public class JackpotClear
    {
        /// <summary>
        /// MeterNumber is excluded from XML, so it stays 0 after deserialization.
        /// </summary>
        private int _meterNumber = 0;
        private string _level;
        private string _value;
        private long _amount;
        private string _machine;
        private DateTime _timeStamp;
        private string _txn;

        [XmlIgnore]
        public int MeterNumber
        {
            get { return _meterNumber; }
            set { _meterNumber = value; }
        }

        public string Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Value is not serialized; it is rebuilt whenever Amount is set, including during XML
        /// load.
        /// </summary>
        [XmlIgnore]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public long Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                // Amount is read as hundredths and formatted in the current culture's currency
                // format. Example: 12345 becomes 123.45, shown as "$123.45" under en-US.
                _value = (value / 100m).ToString("C");
            }
        }

        public string Machine
        {
            get { return _machine; }
            set { _machine = value; }
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        public string Txn
        {
            get { return _txn; }
            set { _txn = value; }
        }
    } // JackpotClear class

    [Serializable]
    public class JackpotHit
    {
        private int _meterNumber = 0;
        private string _id = string.Empty;
        private string _level;
        private string _value;
        private long _amount;
        private string _machine;
        private DateTime _timeStamp;
        private string _txn;

        /// <summary>
        /// MeterNumber and Value are excluded from XML here too.
        /// </summary>
        [XmlIgnore]
        public int MeterNumber
        {
            get { return _meterNumber; }
            set { _meterNumber = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Level
        {
            get { return _level; }
            set { _level = value; }
        }

        [XmlIgnore]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public long Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                // Same hundredths-to-currency formatting as JackpotClear.Amount.
                _value = (value / 100m).ToString("C");
            }
        }

        public string Machine
        {
            get { return _machine; }
            set { _machine = value; }
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        public string Txn
        {
            get { return _txn; }
            set { _txn = value; }
        }
    } // JackpotHit class

    [Serializable]
    public class MeterUpdate
    {
        private string _level;
        private long _amount;
        private DateTime _timeStamp;

        public string Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public long Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                // Setting Amount restamps TimeStamp with local time. A TimeStamp assigned before
                // Amount is overwritten, while one assigned after survives.
                _timeStamp = DateTime.Now;
            }
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
    } // MeterUpdate class

    [Serializable]
    public class ProgressiveJackpots
    {
        private IList<MeterUpdate> _meterUpdates = new List<MeterUpdate>();
        /// <summary>
        /// Set once at construction and excluded from XML, so a deserialized instance reports when
        /// it was loaded.
        /// </summary>
        private readonly DateTime _retrievalTime = DateTime.Now;
        private IList<JackpotHit> _jackpotHits = new List<JackpotHit>();
        private IList<JackpotClear> _jackpotClears = new List<JackpotClear>();

        [XmlIgnore]
        public DateTime RetrievalTime
        {
            get { return _retrievalTime; }
        }

        [XmlIgnore]
        public virtual IList<MeterUpdate> MeterUpdates
        {
            get { return _meterUpdates; }
            set { _meterUpdates = value; }
        }

        [XmlArray("MeterUpdates")]
        public virtual MeterUpdate[] SerializableMeterUpdates
        {
            // Returns a snapshot array; edits to it don't change the list.
            get { return new List<MeterUpdate>(MeterUpdates).ToArray(); }
            // A new List is built, so the incoming array isn't shared; null throws from the List
            // constructor.
            set { MeterUpdates = new List<MeterUpdate>(value); }
        }

        [XmlIgnore]
        public virtual IList<JackpotHit> JackpotHits
        {
            get { return _jackpotHits; }
            set { _jackpotHits = value; }
        }

        [XmlArray("JackpotHits")]
        public virtual JackpotHit[] SerializableJackpotHits
        {
            get { return new List<JackpotHit>(JackpotHits).ToArray(); }
            set { JackpotHits = new List<JackpotHit>(value); }
        }

        [XmlIgnore]
        public virtual IList<JackpotClear> JackpotClears
        {
            get { return _jackpotClears; }
            set { _jackpotClears = value; }
        }

        [XmlArray("JackpotClears")]
        public virtual JackpotClear[] SerializableJackpotClears
        {
            get { return new List<JackpotClear>(JackpotClears).ToArray(); }
            set { JackpotClears = new List<JackpotClear>(value); }
        }

        public MeterUpdate FindMeterUpdate(string level)
        {
            MeterUpdate result = null;

            foreach (MeterUpdate mu in _meterUpdates)
            {
                // Ordinal string equality; the first matching level wins, and null means no match.
                if (mu.Level == level)
                {
                    result = mu;
                    break;
                }
            }

            return result;
        }

        public JackpotHit FindJackpotHit(string level)
        {
            JackpotHit result = null;

            foreach (JackpotHit ph in _jackpotHits)
            {
                // Compares the argument against Id, not Level; the first match wins, and null
                // means none.
                if (ph.Id == level)
                {
                    result = ph;
                    break;
                }
            }

            return result;
        }
    } // ProgressiveJackpots class
} // ContentManager.DataModel.Progressive namespace
