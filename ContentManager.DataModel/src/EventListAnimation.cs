/*
 * Highlight-band animation settings for an event list: whether bands are highlighted, whether that
 * is interactive, and two timing values that must each be at least 1000. The error text speaks of
 * one second, so the values are in milliseconds. Only these four settings take part in Equals,
 * GetHashCode, Assign and ToString. Id and the owning EventListContent are left out of XML and of
 * these comparisons.
 */
using System;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class EventListAnimation : BaseLevel
    {
        private string _id;
        private EventListContent _eventListContent;
        /// <summary>
        /// Defaults: timeout 2000 and interval 5000, both above the 1000 minimum enforced by the
        /// setters.
        /// </summary>
        private int _hightlightBandsTimeout = 2000;
        private bool _highlightBands;
        private int _highlightBandsInterval = 5000;
        private bool _highlightBandsInteractive;

        /// <summary>
        /// False tells XmlSerializer to leave Name out for this type.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
        {
            get { return false; }
        }

        [XmlIgnore]
        public virtual string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [XmlIgnore]
        public virtual EventListContent EventListContent
        {
            get { return _eventListContent; }
            set { _eventListContent = value; }
        }

        public virtual bool HighlightBands
        {
            get { return _highlightBands; }
            set { _highlightBands = value; }
        }

        public virtual int HighlightBandsTimeout
        {
            get {
                return _hightlightBandsTimeout;
            }
            set {
                // Values under 1000 throw ArgumentException and leave the stored value unchanged:
                // 999 is rejected and 1000 is accepted.
                if (value < 1000)
                    throw new System.ArgumentException("The interval must be at least one second long.");
                _hightlightBandsTimeout = value;
            }
        }

        public virtual int HighlightBandsInterval
        {
            get {
                return _highlightBandsInterval;
            }
            set {
                // Same minimum as the timeout: under 1000 throws ArgumentException.
                if (value < 1000)
                    throw new System.ArgumentException("The interval must be at least one second long.");
                _highlightBandsInterval = value;
            }
        }

        public virtual bool HighlightBandsInteractive
        {
            get { return _highlightBandsInteractive; }
            set { _highlightBandsInteractive = value; }
        }

        public override string ToString()
        {
            string text;
            if (HighlightBands)
            {
                // For example, HighlightBands true and interactive false prints "Highlight Bands;
                // Interactive: False".
                text = string.Format("Highlight Bands; Interactive: {0}", HighlightBandsInteractive);
            }
            else
            {
                text = "None";
            }

            return text;
        }

        public override bool Equals(object obj)
        {
            var otherAsAnimation = obj as EventListAnimation;
            if (otherAsAnimation == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            return HighlightBands.Equals(otherAsAnimation.HighlightBands) &&
                HighlightBandsInteractive.Equals(otherAsAnimation.HighlightBandsInteractive) &&
                HighlightBandsInterval.Equals(otherAsAnimation.HighlightBandsInterval) &&
                HighlightBandsTimeout.Equals(otherAsAnimation.HighlightBandsTimeout);
        }

        public override int GetHashCode()
        {
            // Combines the same four values that Equals compares, so equal animations hash alike.
            return HighlightBands.GetHashCode() ^
                HighlightBandsInteractive.GetHashCode() ^
                HighlightBandsInterval.GetHashCode() ^
                HighlightBandsTimeout.GetHashCode();
        }

        /// <summary>
        /// Copies through the validating setters. Id and EventListContent are not copied, and the
        /// source must be an EventListAnimation, or the cast throws.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                var otherAsAnimation = (EventListAnimation)source;
                HighlightBands = otherAsAnimation.HighlightBands;
                HighlightBandsTimeout = otherAsAnimation.HighlightBandsTimeout;
                HighlightBandsInterval = otherAsAnimation.HighlightBandsInterval;
                HighlightBandsInteractive = otherAsAnimation.HighlightBandsInteractive;
            }
        }
    }
}
