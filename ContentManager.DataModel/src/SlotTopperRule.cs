/*
 * Describes a slot topper rule: an event (jackpot hit, meter threshold, lost contact) with
 * optional levels and a minimum value, and a navigation action that plays content in a region,
 * plays a template or switches channel. Each setting has a change-tracked property, and Guid ids
 * are written to XML as strings through companion properties that map the empty Guid to an empty
 * string and back. Assign, Equals and GetHashCode cover the same nine fields on top of the base
 * Rule. ToString(ScheduledFormatTemplate) builds a readable log line by looking up region, content
 * and template names in the scheduled template and its parent playlist.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class SlotTopperRule : Rule
    {
        private SlotTopperRuleEvent _ruleEvent;
        private string _levels;
        private long _minimumValue;
        private SlotTopperNavigationType _navigationType;
        private Guid _templateId;
        private Guid _contentUniqueTemplateId;
        private Guid _regionId;
        private Guid _contentId;
        private Guid _channelId;

        // Implement the properties that are serialized first, because the others will refer to them.
        public virtual SlotTopperRuleEvent RuleEvent
        {
            get
            {
                return _ruleEvent;
            }

            set
            {
                this.ProcessChange(ref _ruleEvent, value, "Slot Topper Rule Event");
            }
        }

        /// <summary>
        /// String form of RuleEvent; [XmlIgnore] keeps it out of XML, where RuleEvent itself is
        /// written. The setter writes the field directly, skipping ProcessChange, and Enum.Parse
        /// throws ArgumentException for a name that is not a member, matching case-sensitively.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableRuleEvent
        {
            get
            {
                return RuleEvent.ToString();
            }

            set
            {
                _ruleEvent = (SlotTopperRuleEvent)Enum.Parse(typeof(SlotTopperRuleEvent), value);
            }
        }

        public virtual string Levels
        {
            get
            {
                return _levels;
            }

            set
            {
                this.ProcessChange(ref _levels, value, "Slot Topper Rule Levels");
            }
        }

        public virtual long MinimumValue
        {
            get
            {
                return _minimumValue;
            }
            set
            {
                this.ProcessChange(ref _minimumValue, value, "Slot Topper Rule Minimum Value");
            }
        }

        public virtual SlotTopperNavigationType NavigationType
        {
            get
            {
                return _navigationType;
            }

            set
            {
                this.ProcessChange(ref _navigationType, value, "Slot Topper Rule Navigation Type");
            }
        }

        /// <summary>
        /// Same pattern as SerializableRuleEvent: name text in, parsed value stored without change
        /// tracking.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableNavigationType
        {
            get
            {
                return NavigationType.ToString();
            }

            set
            {
                _navigationType = (SlotTopperNavigationType)Enum.Parse(typeof(SlotTopperNavigationType), value);
            }
        }

        [XmlIgnore]
        public virtual Guid TemplateId
        {
            get
            {
                return _templateId;
            }
            set
            {
                this.ProcessChange(ref _templateId, value, "Slot Topper Rule Template");
            }
        }

        /// <summary>
        /// Written to XML as TemplateId text: the getter gives an empty string for the empty Guid,
        /// and the setter turns null or empty text back into the empty Guid, so an unset id
        /// round-trips. The setter assigns the field without ProcessChange, and malformed text
        /// makes new Guid throw FormatException.
        /// </summary>
        [XmlElement("TemplateId")]
        public virtual string SerializableTemplateId
        {
            get
            {
                return _templateId != Guid.Empty ? _templateId.ToString() : string.Empty;
            }

            set
            {
                _templateId = string.IsNullOrEmpty(value) ? Guid.Empty : new Guid(value);
            }
        }

        [XmlIgnore]
        public virtual Guid ContentUniqueTemplateId
        {
            get
            {
                return _contentUniqueTemplateId;
            }
            set
            {
                this.ProcessChange(ref _contentUniqueTemplateId, value, "Slot Topper Rule Unique Template ID");
            }
        }

        /// <summary>
        /// Same empty-Guid to empty-string mapping as SerializableTemplateId, for
        /// ContentUniqueTemplateId.
        /// </summary>
        [XmlElement("ContentUniqueTemplateId")]
        public virtual string SerializableContentUniqueTemplateId
        {
            get
            {
                return _contentUniqueTemplateId != Guid.Empty ? _contentUniqueTemplateId.ToString() : string.Empty;
            }

            set
            {
                _contentUniqueTemplateId = string.IsNullOrEmpty(value) ? Guid.Empty : new Guid(value);
            }
        }

        [XmlIgnore]
        public virtual Guid RegionId
        {
            get
            {
                return _regionId;
            }
            set
            {
                this.ProcessChange(ref _regionId, value, "Slot Topper Rule Region");
            }
        }

        /// <summary>
        /// Same mapping as SerializableTemplateId, for the region id that ToString uses to find the
        /// region.
        /// </summary>
        [XmlElement("RegionId")]
        public virtual string SerializableRegionId
        {
            get
            {
                return _regionId != Guid.Empty ? _regionId.ToString() : string.Empty;
            }

            set
            {
                _regionId = string.IsNullOrEmpty(value) ? Guid.Empty : new Guid(value);
            }
        }


        [XmlIgnore]
        public virtual Guid ContentId
        {
            get
            {
                return _contentId;
            }
            set
            {
                this.ProcessChange(ref _contentId, value, "Slot Topper Rule Content");
            }
        }

        /// <summary>
        /// Same mapping as SerializableTemplateId, for the content id searched inside the matching
        /// region.
        /// </summary>
        [XmlElement("ContentId")]
        public virtual string SerializableContentId
        {
            get
            {
                return _contentId != Guid.Empty ? _contentId.ToString() : string.Empty;
            }

            set
            {
                _contentId = string.IsNullOrEmpty(value) ? Guid.Empty : new Guid(value);
            }
        }

        [XmlIgnore]
        public virtual Guid ChannelId
        {
            get
            {
                return _channelId;
            }
            set
            {
                this.ProcessChange(ref _channelId, value, "Slot Topper Rule Channel");
            }
        }

        /// <summary>
        /// Same mapping as SerializableTemplateId, for the channel id.
        /// </summary>
        [XmlElement("ChannelId")]
        public virtual string SerializableChannelId
        {
            get
            {
                return _channelId != Guid.Empty ? _channelId.ToString() : string.Empty;
            }

            set
            {
                _channelId = string.IsNullOrEmpty(value) ? Guid.Empty : new Guid(value);
            }
        }

        /// <summary>
        /// Copies through the public setters, so each field that differs goes through
        /// ProcessChange; the cast throws InvalidCastException if source is not a SlotTopperRule.
        /// </summary>
        public override void Assign(Object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);

                var other = (SlotTopperRule)source;
                RuleEvent = other.RuleEvent;
                Levels = other.Levels;
                MinimumValue = other.MinimumValue;
                NavigationType = other.NavigationType;
                TemplateId = other.TemplateId;
                ContentUniqueTemplateId = other.ContentUniqueTemplateId;
                RegionId = other.RegionId;
                ContentId = other.ContentId;
                ChannelId = other.ChannelId;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as SlotTopperRule;
            if (other == null)
            {
                return false;
            }

            if (!base.Equals(obj))
            {
                return false;
            }

            // Every field copied by Assign is compared here; Levels goes through EqualsHelpers, as
            // it does in GetHashCode, because it is the only reference-typed field.
            return RuleEvent == other.RuleEvent &&
                NavigationType == other.NavigationType &&
                MinimumValue == other.MinimumValue &&
                EqualsHelpers.ObjectEquals(Levels, other.Levels) &&
                ContentUniqueTemplateId == other.ContentUniqueTemplateId &&
                TemplateId == other.TemplateId &&
                RegionId == other.RegionId &&
                ContentId == other.ContentId &&
                ChannelId == other.ChannelId;
        }

        public override int GetHashCode()
        {
            // XOR of the same fields that Equals compares, so equal rules always hash equal; the
            // order of the terms does not affect the result.
            return base.GetHashCode() ^
                RuleEvent.GetHashCode() ^
                NavigationType.GetHashCode() ^
                MinimumValue.GetHashCode() ^
                EqualsHelpers.ObjectGetHashCode(Levels) ^
                ContentUniqueTemplateId.GetHashCode() ^
                TemplateId.GetHashCode() ^
                RegionId.GetHashCode() ^
                ContentId.GetHashCode() ^
                ChannelId.GetHashCode();
        }

        /// <summary>
        /// This method here is custom for SlotTopperRule. Here we provide the culture-specific localization.
        /// Because we are loguing the rules, let's make that available.
        /// </summary>
        /// <param name="sourceScheduledTemplate">since some of the SlotTopper rule concerns the containing Scheduled Template, we need the value here.</param>
        /// <returns>the string of the instance of this class.</returns>
        public virtual string ToString(ScheduledFormatTemplate sourceScheduledTemplate)
        {
            // Event text comes first, then navigation text; a value outside the listed cases adds
            // nothing for its part, so the result can be empty. Example: JackpotHit with Levels
            // 1,2, MinimumValue 50000 and PlayTemplate targeting a template named Promo gives
            // Jackpot Hit: Levels '1,2' over $500.00 Play Template 'Promo' under en-US.
            var result = new StringBuilder();

            if (RuleEvent == SlotTopperRuleEvent.JackpotHit)
            {
                result.Append("Jackpot Hit:");
                AppendLevelsAndJackpotAmount(result);
            }
            else if (RuleEvent == SlotTopperRuleEvent.MeterThresholdHit)
            {
                result.Append("High Meter:");
                AppendLevelsAndJackpotAmount(result);
            }
            else if (RuleEvent == SlotTopperRuleEvent.LostContact)
            {
                result.Append("Lost Contact:");
                AppendLevelsAndJackpotAmount(result);
            }

            if (NavigationType == SlotTopperNavigationType.PlayContent)
            {
                string regionName;
                string contentName;
                GetScheduledContentAndRegionNames(sourceScheduledTemplate, out regionName, out contentName);
                result.Append(string.Format(" Play Content '{0}' in Region '{1}'",
                    contentName,
                    regionName));
            }
            else if (NavigationType == SlotTopperNavigationType.PlayTemplate)
            {
                string templateName = GetTargetTemplateName(sourceScheduledTemplate);
                result.Append(string.Format(" Play Template '{0}'",
                    templateName));
            }
            else if (NavigationType == SlotTopperNavigationType.SwitchToChannel)
            {
                string channelName = GetTargetChannelName(sourceScheduledTemplate);
                result.Append(string.Format(" Play Channel '{0}'",
                    channelName));
            }

            return result.ToString();
        }

        private void AppendLevelsAndJackpotAmount(StringBuilder sb)
        {
            // Null, empty or exactly Any (case-sensitive) leaves out the levels part.
            if (!string.IsNullOrEmpty(Levels) && !Levels.Equals("Any"))
            {
                sb.Append(string.Format(" Levels '{0}'", Levels));
            }
            // A value of zero or less adds no amount.
            if (MinimumValue > 0)
            {
                decimal val = Convert.ToDecimal(MinimumValue);
                // MinimumValue is divided by 100 as a decimal before currency formatting in the
                // current culture: 12550 becomes 125.50, shown as $125.50 under en-US.
                sb.Append(string.Format(" over {0:C}", (val/100)));
            }
        }

        private void GetScheduledContentAndRegionNames(ScheduledFormatTemplate sourceScheduledTemplate, out string regionName, out string contentName)
        {
            string region = string.Empty;
            string layout = string.Empty;
            // With no template or no region id, both names stay empty. The content id is searched
            // only among the children of the matching region, and when several entries match, the
            // last one found wins.
            if (sourceScheduledTemplate != null && RegionId != Guid.Empty)
            {
                foreach (ScheduledContent sc in sourceScheduledTemplate.ScheduledContents)
                {
                    if (sc.UniqueId.Equals(RegionId))
                    {
                        region = sc.Name;
                        foreach (ScheduledContent layoutScheduledContent in sc.ScheduledContents)
                        {
                            if (layoutScheduledContent.UniqueId.Equals(ContentId))
                            {
                                layout = layoutScheduledContent.Name;
                            }
                        }
                    }
                }
            }

            regionName = region;
            contentName = layout;
        }

        private string GetTargetTemplateName(ScheduledFormatTemplate sourceScheduledTemplate)
        {
            string name = string.Empty;
            // Target templates are looked up among the scheduled format templates of the parent
            // playlist; with no template, or a parent that is not a Playlist, the name stays
            // empty, and the last matching entry wins.
            Playlist pl = sourceScheduledTemplate == null ? null : sourceScheduledTemplate.Parent as Playlist;
            if (pl != null)
            {
                foreach (ScheduledContent sc in pl.ScheduledFormatTemplates)
                {
                    if (sc.UniqueId.Equals(TemplateId))
                    {
                        name = sc.Name;
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Returns an empty string for every input, so channel navigation logs as Play Channel ''.
        /// </summary>
        private string GetTargetChannelName(ScheduledFormatTemplate sourceScheduledTemplate)
        {
            // Apparently not supported yet.
            return string.Empty;
        }
    }
}
