/*
 * Models a gesture behaviour that carries a script together with a template ID, a region ID and a
 * remote flag, and passes each property change to ProcessChange with a readable label. It holds no
 * reference to content items, so reference adjustment and content deletion report success without
 * acting. Equality compares the four settings on top of the base class check.
 */
using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Gesture behavior for executing script.
    /// </summary>
    [Serializable]
    public class ExecuteScriptBehavior : InteractiveClickBehavior
    {
        private string _templateId;
        private string _regionId;
        private string _script = String.Empty;
        private bool _isRemote;

        public ExecuteScriptBehavior()
        {
        }

        public ExecuteScriptBehavior(string templateId, string regionId)
        {
            _templateId = templateId;
            _regionId = regionId;
        }

        /// <summary>
        /// Always returns true and uses none of its arguments, since no field of this behaviour
        /// refers to a scheduled item or playlist.
        /// </summary>
        public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, Playlist sourcePlaylist, Playlist targetPlaylist)
        {
            return true;
        }

        [ExternalProperty("property_templateId")]
        public virtual string TemplateId
        {
            get { return _templateId; }
            set { ProcessChange(ref _templateId, value, "Template ID"); }
        }

        [ExternalProperty("property_regionId")]
        public virtual string RegionId
        {
            get { return _regionId; }
            set { ProcessChange(ref _regionId, value, "Region ID"); }
        }

        [ExternalProperty("property_script")]
        public virtual string Script
        {
            get { return _script; }
            set { ProcessChange(ref _script, value, "Script"); }
        }

        public virtual bool IsRemote
        {
            get { return _isRemote; }
            set { ProcessChange(ref _isRemote, value, "Is sent over multicast"); }
        }

        /// <summary>
        /// The overloads taking a lookup helper or scheduled items all return this same fixed text
        /// and ignore their arguments.
        /// </summary>
        public override string ToString()
        {
            return GesturePrefix + "Execute script";
        }

        public override string ToString(IDataLookupHelper dataHelper)
        {
            return ToString();
        }

        public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
        {
            return ToString();
        }

        public override void Assign(object source)
        {
            if (this == source)
                return;
            base.Assign(source);

            ExecuteScriptBehavior that = (ExecuteScriptBehavior)source;
            TemplateId = that.TemplateId;
            RegionId = that.RegionId;
            Script = that.Script;
            IsRemote = that.IsRemote;
        }

        /// <summary>
        /// Always reports success without looking at contentId, since none of this behaviour's
        /// settings names a content item.
        /// </summary>
        public override bool DeleteContent(string contentId)
        {
            return true;
        }

        /// <summary>
        /// The base comparison must pass first, then the template ID, region ID and script are
        /// compared with ordinal ==, along with the remote flag.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            ExecuteScriptBehavior other = obj as ExecuteScriptBehavior;
            return other != null
                && TemplateId == other.TemplateId
                && RegionId == other.RegionId
                && Script == other.Script
                && IsRemote == other.IsRemote;
        }

        /// <summary>
        /// The hash depends only on the runtime type, so equal behaviours of the same type hash
        /// alike, and changing a property never changes an instance's hash.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
    }
}
