/*
 * Describes web content loaded from a URL, with browser display options on top of
 * InteractiveContent. Each display-option setter goes through ProcessChange with a label. The clip
 * rectangle and body size also have string forms in invariant culture that write the fields
 * directly. Assign copies every option through its setter after base.Assign.
 */
using System;
using System.Drawing;

using System.Xml.Serialization;

using ContentManager.Util;

namespace ContentManager.DataModel
{
    [Serializable]
    [XmlInclude(typeof(SyndicatedContent))]
    public class HtmlContent : InteractiveContent, IUpdatable
    {
        /// <summary>
        /// All flags start false, the rectangle and size start empty, ElementsToRemove starts as an
        /// empty string and the show delay starts at zero.
        /// </summary>
        private bool _showScrollBars;
        private bool _allowPopups;
        private string _elementsToRemove = String.Empty;
        private bool _useClipRectangle;
        private Rectangle _clipRectangle = Rectangle.Empty;
        private bool _useBrowserBodySize;
        private Size _browserBodySize = Size.Empty;
        private int _documentShowDelay;    // In msec.

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor, which defaults to
        /// UseCurrentLocation.
        /// </summary>
        public HtmlContent()
            :
            this(DeploymentBehavior.UseCurrentLocation)
        {}

        public HtmlContent(DeploymentBehavior deploymentBehavior)
            :
            base(deploymentBehavior)
        {}

        public override bool IsUrlBased()
        {
            return true;
        }

        [XmlIgnore]
        public override TimeSpan DefaultDuration
        {
            // A fixed default of two minutes, with no setter here.
            get { return TimeSpan.FromMinutes(2);  }
        }

        [ExternalProperty("property_updateInterval")]
        [XmlIgnore]
        public override TimeSpan UpdateInterval
        {
            get { return base.UpdateInterval; }
            set { base.UpdateInterval = value; }
        }

        [ExternalProperty("property_showScrollBars")]
        public virtual bool ShowScrollBars
        {
            get { return _showScrollBars; }
            set { this.ProcessChange(ref _showScrollBars, value, "Show scroll bars"); }
        }

        [ExternalProperty("property_allowPopups")]
        public virtual bool AllowPopups
        {
            get { return _allowPopups; }
            set { this.ProcessChange(ref _allowPopups, value, "Allow popups"); }
        }

        [ExternalProperty("property_elementsToRemove")]
        public virtual string ElementsToRemove
        {
            get { return _elementsToRemove; }
            set { this.ProcessChange(ref _elementsToRemove, value, "Elements to remove"); }
        }

        [XmlIgnore]
        public override TimeSpan IdleTimerDuration
        {
            get { return base.IdleTimerDuration; }
            set { base.IdleTimerDuration = value; }
        }

        /// <summary>
        /// UseClipRectangle, SerializableClipRectangle, UseBrowserBodySize and BrowserBodySize
        /// share the group argument "clipRectangle" with rising numbers 100, 110, 120 and 130.
        /// </summary>
        [ExternalProperty("property_useClipRectangle", false, false, 100, "clipRectangle", false)]
        public virtual bool UseClipRectangle
        {
            get { return _useClipRectangle; }
            set { this.ProcessChange(ref _useClipRectangle, value, "Use clip rectangle"); }
        }

        /// <summary>
        /// Has neither ExternalProperty nor XmlIgnore, so XmlSerializer writes the Rectangle
        /// itself, while the external property is SerializableClipRectangle.
        /// </summary>
        public virtual Rectangle ClipRectangle
        {
            get { return _clipRectangle; }
            // The change text is formatted with a null culture and ";" separators.
            set { this.ProcessChange(ref _clipRectangle, value, "Clip rectangle", Forms.RectangleToText(value, null, ";")); }
        }

        /// <summary>
        /// Clip rectangle-specific serialization code.
        /// </summary>
        [ExternalProperty("property_clipRectangle", false, false, 110, "clipRectangle", false)]
        [XmlIgnore]
        public virtual string SerializableClipRectangle
        {
            // The text uses invariant culture and ";" separators, so it doesn't vary with machine
            // locale. Text that fails to parse leaves the old rectangle, and a parsed rectangle is
            // stored without ProcessChange.
            get { return Forms.RectangleToText(_clipRectangle, I18n.InvariantCulture, ";"); }
            set { Rectangle r; if (Forms.TryRectangleFromText(value, I18n.InvariantCulture, ";", out r)) _clipRectangle = r; }
        }

        [ExternalProperty("property_useBrowserBodySize", false, false, 120, "clipRectangle", false)]
        public virtual bool UseBrowserBodySize
        {
            get { return _useBrowserBodySize; }
            set { this.ProcessChange(ref _useBrowserBodySize, value, "Use browser body size"); }
        }

        [ExternalProperty("property_browserBodySize", false, false, 130, "clipRectangle", false)]
        public virtual Size BrowserBodySize
        {
            get { return _browserBodySize; }
            // As with the clip rectangle, the change text uses a null culture.
            set { this.ProcessChange(ref _browserBodySize, value, "Browser body size", Forms.SizeToText(value, null)); }
        }

        /// <summary>
        /// Browser body size-specific serialization code.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableBrowserBodySize
        {
            get { return Forms.SizeToText(_browserBodySize, I18n.InvariantCulture); }
            // Text that can't be parsed is ignored, and a parsed size goes straight into the field
            // without ProcessChange.
            set { Size s; if (Forms.TrySizeFromText(value, I18n.InvariantCulture, out s)) _browserBodySize = s; }
        }

        [ExternalProperty("property_documentShowDelay")]
        public virtual int DocumentShowDelay
        {
            get { return _documentShowDelay; }
            set { this.ProcessChange(ref _documentShowDelay, value, "Document-show delay"); }
        }

        public override void Assign(object source)
        {
            // Self-assignment returns early. A source that isn't HtmlContent makes the cast throw
            // InvalidCastException after base.Assign.
            if (this == source) return;
            
            base.Assign(source);

            HtmlContent o = (HtmlContent)source;
            // Each option is copied through its setter, so every change, the clip rectangle and
            // body size included, reaches ProcessChange with its label.
            ShowScrollBars      = o.ShowScrollBars;
            AllowPopups         = o.AllowPopups;
            ElementsToRemove    = o.ElementsToRemove;
            UseClipRectangle    = o.UseClipRectangle;
            ClipRectangle       = o.ClipRectangle;
            UseBrowserBodySize  = o.UseBrowserBodySize;
            BrowserBodySize     = o.BrowserBodySize;
            DocumentShowDelay   = o.DocumentShowDelay;
        }
    }
}
