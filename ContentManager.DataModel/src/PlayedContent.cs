/*
 * Records one play of a content item: an integer id, the content's unique id as text, its name and
 * the time of play in UTC. Equality compares all four values, with the static Equals treating two
 * nulls as equal and a single null as unequal. The hash is built from the same four fields.
 */
using System;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    [Serializable]
    public class PlayedContent
    {
        /// <summary>
        /// The unique identifier of the Scheduled content.
        /// </summary>
        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// The unique identifier of the Content.
        /// </summary>
        private string _uniqueId;
        public string UniqueId
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        /// <summary>
        /// The name of the Content.
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public void SetContent(Content c)
        {
            UniqueId = c.UniqueId.ToString();
            Name = c.Name;
        }

        /// <summary>
        /// The DateTime the Content was last played.
        /// </summary>
        private DateTime _when = DateTime.UtcNow;

        public DateTime When
        {
            get { return _when; }
            // Values are converted to UTC on the way in, and ToUniversalTime treats a value of
            // unspecified kind as local time.
            set { _when = value.ToUniversalTime(); }
        }

        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            return HashHelper.GetHashCode(_id, _uniqueId, _name, _when);
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        public override Boolean Equals(Object obj)
        {
            // This call resolves to the static two-argument Equals below, not to object.Equals.
            return (obj is PlayedContent) && Equals(this, (PlayedContent)obj);
        }

        public static bool Equals(PlayedContent pc1, PlayedContent pc2)
        {


            if ((pc1 != null) && (pc2 != null))
            {
                // When is compared with ==, which compares ticks, and the UTC conversion in its
                // setter keeps both values on the same basis.
                if (!(pc1.Id == pc2.Id && Util.Text.StringsMatch(pc1.UniqueId, pc2.UniqueId) && Util.Text.StringsMatch(pc1.Name, pc2.Name) && pc1.When == pc2.When))
                {
                    return false;
                }
            }
            else if (pc1 == null && pc2 == null)
            {
                return true;
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
