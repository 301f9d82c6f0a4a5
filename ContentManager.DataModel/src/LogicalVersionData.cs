/*
 * Describes a versioned entity by its unique id, entity type and version number, with
 * identity-based equality. Equals and GetHashCode use only UniqueId, so two instances with
 * different Version or EntityType still compare equal and hash alike. Assign copies the base
 * fields and then Version and EntityType.
 */
using System;

namespace ContentManager.DataModel
{
    public class LogicalVersionData : BaseLevel
    {
        public override bool Equals(Object obj)
        {
            var v = obj as LogicalVersionData;
            if (v == null)
            {
                return false;
            }

            return v.UniqueId == UniqueId;
        }

        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }

        public override string ToString()
        {
            return $"({UniqueId}, {EntityType}, {Version})";
        }

        public LogicalVersionData()
        {
        }

        public LogicalVersionData(Guid uniqueId, LogicalVersionType type)
        {
            UniqueId = uniqueId;
            EntityType = type;
            // A new entity built from an id and a type starts at version 1, while the
            // parameterless constructor leaves Version at 0.
            Version = 1;
        }

        public virtual long Version { get; set; }

        public virtual LogicalVersionType EntityType { get; set; }

        #region Overrides of BaseLevel

        public override Guid UniqueId
        {
            get { return base.UniqueId; }
            set { base.UniqueId = value; }
        }

        public override void Assign(Object source)
        {

            if (this == source)
            {
                return;
            }
            base.Assign(source);
            var vs = (LogicalVersionData)source;
            Version = vs.Version;
            EntityType = vs.EntityType;
        }
        #endregion
    }
}
