/*
 * Holds cursor settings, a signed fetch count and a wrap flag, with value equality over those two,
 * copying through Assign and a readable summary; the inherited Name is kept out of XML.
 */
using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    [Serializable]
    public class CursorProperties : BaseLevel
    {

        private int _fetchCount = 0;

        private bool _canWrap = false;

        public CursorProperties()
        {
        }

        #region Conditional XML Serialization

        #region Name

        /// <summary>
        /// XmlSerializer's Specified convention: returning false leaves Name out of the output, and
        /// XmlIgnore keeps this flag itself from being written.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
        {
            get { return false; }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// The sign picks the direction in ToString: positive reads as next, negative as previous,
        /// and 0 means no fetch.
        /// </summary>
        [ExternalProperty("property_fetchCount")]
        public virtual int FetchCount
        {
            get { return _fetchCount; }
            set { _fetchCount = value; }
        }

        [ExternalProperty("property_canWrap")]
        public virtual bool CanWrap
        {
            get { return _canWrap; }
            set { _canWrap = value; }
        }

        #endregion

        /// <summary>
        /// Throws on the cast when source is not a CursorProperties; self-assignment is skipped.
        /// </summary>
        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);

                CursorProperties cursorsource = (CursorProperties)source;

                FetchCount = cursorsource.FetchCount;
                CanWrap = cursorsource.CanWrap;
            }
        }

        /// <summary>
        /// Null or a non-cursor object gives false before the reference check; only FetchCount and
        /// CanWrap are compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            CursorProperties rhs = obj as CursorProperties;
            if (null == rhs)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return (ZalvaTro.Base.EqualsHelpers.ObjectEquals(this.FetchCount, rhs.FetchCount)
                    && ZalvaTro.Base.EqualsHelpers.ObjectEquals(this.CanWrap, rhs.CanWrap));
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(FetchCount, CanWrap);
        }

        public override string ToString()
        {
            // Example: FetchCount -3 with CanWrap true gives "Cursor fetches previous 3 records,
            // can wrap"; FetchCount 0 gives just "Cursor", with the wrap flag ignored.
            string r = "Cursor";

            int f = FetchCount;
            if (f != 0)
            {
                string n;
                if (f > 0)
                {
                    n = "next";
                }
                else
                {
                    f = -f;
                    n = "previous";
                }

                r += " fetches " + n + " " + f + " records, ";
                r += CanWrap ? "can wrap" : "no wrap";
            }

            return r;
        }
    }
}
