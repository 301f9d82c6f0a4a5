namespace ContentManager.DataModel
{
    public struct StorageVersionInfo
    {
        public LogicalVersionData GlobalVersion { get; set; }

        public long GlobalVersionNumber
        {
            get
            {
                // A missing version object counts as version 0.
                return GlobalVersion == null ? 0 : GlobalVersion.Version;
            }
        }

        public LogicalVersionData CompanyVersion { get; set; }

        public long CompanyVersionNumber
        {
            get
            {
                return CompanyVersion == null ? 0 : CompanyVersion.Version;
            }
        }

        /// <summary>
        /// The ID of the last audit entry row used when evaluating the delta sync.
        /// This value is used when normalizing versions on publish, to ensure that
        /// no audit entries are missed.
        /// </summary>
        public long LastAuditEntryId { get; set; }

        /// <summary>
        /// True when this storage state represents an older global version or
        /// an older company version.
        /// </summary>
        public bool LessThan(StorageVersionInfo other)
        {
            // True when either part is older, so a state with newer global but older company
            // version is still less than the other.
            return (GlobalVersionNumber < other.GlobalVersionNumber) ||
                   (CompanyVersionNumber < other.CompanyVersionNumber);
        }

        /// <summary>
        /// Only the two version numbers are compared; LastAuditEntryId is ignored here and in
        /// GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj is StorageVersionInfo)
            {
                var other = (StorageVersionInfo)obj;
                result =
                    (GlobalVersionNumber == other.GlobalVersionNumber) &&
                    (CompanyVersionNumber == other.CompanyVersionNumber);
            }
            return result;
        }

        public override int GetHashCode()
        {
            return GlobalVersionNumber.GetHashCode() ^ CompanyVersionNumber.GetHashCode();
        }

        public override string ToString()
        {
            string cv = CompanyVersion == null ? "(null)" : CompanyVersion.ToString();
            string gv = GlobalVersion == null ? "(null)" : GlobalVersion.ToString();
            return string.Format("{0}, {1}, last auditentry id={2}", gv, cv, LastAuditEntryId);
        }
    }
}
