/*
 * A click behavior whose target is a ContentAddress, which can name a template, a region with a
 * content item, or an advance, rewind, start or end gesture on a region. InitializeDefault aims
 * the address at the first region and item of the owning template, and AdjustReferences rewrites
 * it for another playlist. The three ToString overloads describe the target using resolved names,
 * raw ids, or a search through scheduled items. Assign, Equals and DependentPersistentItems treat
 * the address as part of the behavior's own state, alongside the WantPush flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class PlayContentClickBehavior : InteractiveClickBehavior
    {
        private ContentAddress _address;
        private bool _wantPush;

        public override void InitializeDefault(ScheduledContent schContent)
        {
            // A template whose first region holds items targets that region and its first item,
            // and an empty region sets IsAdvance instead. A template without regions targets the
            // template itself, and with no template the address stays empty.
            ScheduledFormatTemplate template = null;
            if (schContent != null)
            {
                template = schContent.FindParentTemplate();
            }
            _address = new ContentAddress();
            if (template != null)
            {
                // The template's first scheduled content is cast directly, so it must be a
                // ScheduledFormatTemplateRegion or the cast throws.
                var reg = (ScheduledFormatTemplateRegion)template.ScheduledContents.FirstOrDefault();
                if (reg == null)
                {
                    _address.TemplateId = template.ContentUniqueId.ToString();
                }
                else
                {
                    _address.RegionId = reg.ContentUniqueId.ToString();
                    var item = reg.ScheduledContents.FirstOrDefault();
                    if (item == null)
                    {
                        _address.IsAdvance = true;
                    }
                    else
                    {
                        _address.ContentId = item.ContentUniqueId.ToString();
                    }
                }
            }
        }

        public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, Playlist sourcePlaylist, Playlist targetPlaylist)
        {
            // The address is replaced by the adjusted one. When CreateAdjustedAddress yields null,
            // the address is cleared and false is returned.
            _address = CreateAdjustedAddress(dataHelper, sourcePlaylist, _address);
            return _address != null;
        }

        [ExternalProperty("property_contentAddress")]
        public virtual ContentAddress Address
        {
            get { return _address; }
            set { ProcessChange(ref _address, value); }
        }

        [ExternalProperty("property_playAsChildPlayer")]
        public virtual bool WantPush
        {
            get { return _wantPush; }
            set
            {
                // Writes go through change tracking, so a WantPush change is reported as a change.
                if (_wantPush == value) return;
                ProcessChange(ref _wantPush, value);
            }
        }

        private static String DescribeBehavior(String templateName, int templateIndex, String regionName, String contentName)
        {
            // A region name and a content name together take priority. Otherwise a template name
            // is used, unless it is the text form of Guid.Empty, which counts as no template.
            if (!(String.IsNullOrEmpty(regionName) || String.IsNullOrEmpty(contentName)))
            {
                return String.Format("Play content '{0}' in region '{1}'", contentName, regionName);
            }

            if (!(String.IsNullOrEmpty(templateName)))
            {
                var emptyGuid = Guid.Empty;
                if (!(emptyGuid.ToString().Equals(templateName)))
                {
                    return String.Format("Play template {0}[{1}]", templateName, templateIndex);
                }
            }
            return "Behavior target invalid.";
        }

        private static String DescribeAdvanceRewindBehavior(String regionName, bool isAdvance)
        {
            if (!(String.IsNullOrEmpty(regionName)))
            {
                var gestureName = isAdvance ? "Advance" : "Rewind";
                return String.Format("{0} content in region '{1}'", gestureName, regionName);
            }

            return "Behavior target invalid.";
        }

        private static string DescribeStartEndRegionBehavior(string regionName, bool isStart)
        {
            if (!(String.IsNullOrEmpty(regionName)))
            {
                var gestureName = isStart ? "Start" : "End";
                return String.Format("{0} region '{1}'", gestureName, regionName);
            }

            return "Behavior target invalid.";
        }

        public override string ToString(IDataLookupHelper dataHelper)
        {
            var addr = Address;
            if (addr == null)
            {
                return "Invalid play content behavior. No target specified.";
            }

            var contentName = String.Empty;
            Guid contentId;
            // ContentId is parsed leniently, so a missing or malformed id only leaves the content
            // name empty.
            if (Guid.TryParse(addr.ContentId, out contentId))
            {
                var c = dataHelper.FindContent(contentId);
                if (c != null)
                {
                    contentName = c.Name;
                }
            }

            // A non-empty RegionId must be valid GUID text, because new Guid throws
            // FormatException otherwise.
            var regionName = String.IsNullOrEmpty(addr.RegionId) ? string.Empty : FindRegionName(dataHelper, new Guid(addr.RegionId));

            // Gesture flags are checked before any template or content target, with advance and
            // rewind ahead of start and end.
            if (addr.IsAdvance || addr.IsRewind)
            {
                return GesturePrefix + DescribeAdvanceRewindBehavior(regionName, addr.IsAdvance);
            }

            if (addr.IsStartRegion || addr.IsEndRegion)
            {
                return GesturePrefix + DescribeStartEndRegionBehavior(regionName, addr.IsStartRegion);
            }

            if (!String.IsNullOrEmpty(addr.TemplateId))
            {
                var defaultGuid = Guid.Empty;
                if (!defaultGuid.ToString().Equals(addr.TemplateId))
                {
                    var templateName = String.Empty;
                    var e = dataHelper.FindTemplate(new Guid(addr.TemplateId));
                    if (e != null)
                    {
                        templateName = e.Name;
                    }
                    // A template that is not found still passes an empty name. DescribeBehavior
                    // then gives the content form when region and content names exist, and the
                    // invalid message otherwise.
                    return GesturePrefix + DescribeBehavior(templateName, 0, regionName, contentName);
                }
            }
            return GesturePrefix + DescribeBehavior(null, 0, regionName, contentName);
        }

        public override String ToString()
        {
            var addr = Address;
            // Address is null-checked here, as in the other ToString overloads.
            if (addr == null)
            {
                return "Invalid play content behavior. No target specified.";
            }
            // Uses the same gesture order as the lookup-based overload, but the region id text is
            // printed where the region name would be.
            if (addr.IsAdvance || addr.IsRewind)
            {
                return GesturePrefix + DescribeAdvanceRewindBehavior(addr.RegionId, addr.IsAdvance);
            }

            if (addr.IsStartRegion || addr.IsEndRegion)
            {
                return GesturePrefix + DescribeStartEndRegionBehavior(addr.RegionId, addr.IsStartRegion);
            }

            // Without a lookup helper, the raw ids are printed instead of names, along with the
            // address's own TemplateIndex.
            return GesturePrefix + DescribeBehavior(addr.TemplateId, addr.TemplateIndex, addr.RegionId, addr.ContentId);
        }

        public override String ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
        {
            var addr = Address;
            if (addr != null && sourceScheduledItem != null)
            {
                if (targetScheduledItem == null)
                {
                    // Without a target, the region is searched for inside the source item itself.
                    targetScheduledItem = sourceScheduledItem;
                }
                var templateId = addr.TemplateId;
                // The region search runs when the template id matches the source item's UniqueId
                // or when any region id is set. Otherwise only the template-level messages apply.
                if ((templateId == sourceScheduledItem.UniqueId.ToString()) || (addr.RegionId != null))
                {
                    var regionId = addr.RegionId;
                    foreach (ScheduledContent item in targetScheduledItem.ScheduledContents)
                    {
                        if (regionId == item.ContentUniqueId.ToString())
                        {
                            if (addr.IsAdvance || addr.IsRewind)
                            {
                                return GesturePrefix + DescribeAdvanceRewindBehavior(item.Name, addr.IsAdvance);
                            }

                            if (addr.IsStartRegion || addr.IsEndRegion)
                            {
                                return GesturePrefix + DescribeStartEndRegionBehavior(item.Name, addr.IsStartRegion);
                            }

                            // An empty ContentId searches for Guid.Empty, so only an item with an
                            // empty content id would match.
                            var contentId = string.IsNullOrEmpty(addr.ContentId) ? Guid.Empty : new Guid(addr.ContentId);

                            ScheduledContent result = null;

                            item.IterateScheduledContents
                                (
                                    delegate(ScheduledContent schContent, out bool keepGoing)
                                    {
                                        if (schContent.ContentUniqueId == contentId)
                                        {
                                            result = schContent;
                                        }
                                        // Stops the walk at the first match.
                                        keepGoing = result == null;
                                    }
                                );

                            if (result != null)
                            {
                                return GesturePrefix + DescribeBehavior(null, 0, item.Name, result.Name);
                            }
                        }
                    }
                }
                else
                {
                    var emptyStr = Guid.Empty.ToString();
                    // An empty template id, or the text of Guid.Empty, is described as restarting
                    // the current template.
                    if ((emptyStr == templateId) || (String.IsNullOrEmpty(templateId)))
                    {
                        return GesturePrefix + "Restart and play current scheduled template.";
                    }
                    if (templateId == targetScheduledItem.ContentUniqueId.ToString())
                    {
                        return GesturePrefix + "Play template '" + targetScheduledItem.Name + "'.";
                    }
                }
            }
            // Reached when the address or the source is null, when no matching region or content
            // is found, or when the template id matches nothing.
            return "Behavior target invalid.";
        }

        /*
        * Copy a ancient version of fields from given object to this object, but only if they are not equal.
        * Triggers Change if deemed necessary.
        * This is only meant to be used by the datamodel implementations, for purposes of "copy constructor", the clone() and equals() methods.
        * The client SHOULD be using setProperties() instead.
        */

        public override void Assign(Object source)
        {
            if (this == source)
            {
                return;
            }
            base.Assign(source);
            var pccbSource = (PlayContentClickBehavior)source;
            // While Cloning, the address goes through Clone. Otherwise both behaviors refer to the
            // same ContentAddress instance.
            Address = Cloning ? this.Clone(pccbSource.Address) : pccbSource.Address;
            WantPush = pccbSource.WantPush;
        }

        public override bool DeleteContent(string contentId)
        {
            // Returns true when the id equals the template, content or region id of the address.
            return Address.TemplateId == contentId || Address.ContentId == contentId || Address.RegionId == contentId;
        }

        public override bool Equals(Object obj)
        {
            if (!(base.Equals(obj)))
            {
                return false;
            }
            var pccb = (PlayContentClickBehavior)obj;
            if (WantPush != pccb.WantPush)
            {
                return false;
            }
            // When this address is null, the other behavior's address must be null as well.
            if (Address == null)
            {
                return pccb.Address == null;
            }
            return Address.Equals(pccb.Address);
        }

        public override int GetHashCode()
        {
            // The hash uses only the runtime type, so it stays stable when Address or WantPush
            // change.
            return GetType().GetHashCode();
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // The address is listed after the base items when it is set.
                var baseResult = new List<ILevel>(base.DependentPersistentItems);
                if (Address != null)
                {
                    baseResult.Add(Address);
                }
                return baseResult;
            }
        }
    }
}
