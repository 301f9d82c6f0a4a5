/*
 * Content that is deployed by copying its source and is treated as URL-based, with settings for an
 * optional duration per page. PageDuration is a TimeSpan view over PageDurationTicks, which holds
 * the change-tracked value. Assign copies the duration and the UsePageDuration flag after the base
 * content fields.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class PdfContent : Content, IUpdatable
    {
        private bool _usePageDuration;
        private long _pageDurationTicks;

        public PdfContent()
            : base(DeploymentBehavior.CopySource)
        {
            var previewDuration = TimeSpan.Zero;
            _pageDurationTicks = previewDuration.Ticks;
        }

        public override bool IsUrlBased()
        {
            return true;
        }

        // Update-related properties

        [ExternalProperty("property_usePageDuration", false, false, 120, "duration")]
        public virtual bool UsePageDuration
        {
            get { return _usePageDuration; }
            set { ProcessChange(ref _usePageDuration, value, "Use page duration"); }
        }

        [XmlIgnore]
        [ExternalProperty("property_updateInterval")]
        public override TimeSpan UpdateInterval
        {
            get { return base.UpdateInterval; }
            set { base.UpdateInterval = value; }
        }

        [ExternalProperty("property_pageDuration", false, false, 130, "duration")]
        [XmlIgnore]
        public virtual TimeSpan PageDuration
        {
            get { return TimeSpan.FromTicks(PageDurationTicks); }
            // Duration() drops the sign before storing, so setting -5 seconds stores 5 seconds,
            // which is 50,000,000 ticks.
            set { PageDurationTicks = value.Duration().Ticks; }
        }

        [Browsable(false)]
        public virtual long PageDurationTicks
        {
            get { return _pageDurationTicks; }
            set { ProcessChange(ref _pageDurationTicks, value, "Page duration"); }
        }

        public override void Assign(Object source)
        {
            if (this == source)
            {
                return;
            }

            base.Assign(source);
            var pdfSource = (PdfContent)source;
            // Copying through PageDuration ends in the PageDurationTicks setter, so a differing
            // value is reported through ProcessChange.
            PageDuration = pdfSource.PageDuration;
            UsePageDuration = pdfSource.UsePageDuration;
        }
    }
}
