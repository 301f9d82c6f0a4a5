/*
 * An access rule that ties one subject, stored only by its UniqueId, to one Operation and an
 * OperationAccess value; AccessControlList scans these entries to resolve what a subject may do.
 * The two enum properties each have a string twin that converts with ToString and Enum.Parse.
 * Equality and hashing use only subject, operation and access.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Security
{
    [Serializable]
    public class AccessControlEntry: BaseLevel
    {
        /// <summary>
        /// Only the subject's id is kept, not the Subject object, so AccessControlList finds the
        /// matching group from it through its data helper.
        /// </summary>
        private System.Guid _subjectId;
        [XmlElement("Subject")]
        public virtual System.Guid SubjectId
        {
            get { return _subjectId; }
            set { _subjectId = value; }
        }
   
        /// <summary>
        /// Designated task
        /// </summary>
		private Operation _operation;
        public virtual Operation Operation
		{
            get { return _operation; }
            set { _operation = value; }
		}

        /// <summary>
        /// Provide a proper NameSpecified property to avoid saving invalid
        /// AccessControleEntry doc. such as,
        ///    <Subjext><SecurityOperation>Read</SecurityOperation>
        ///       <SecurityOperationAccess>Allow</SecurityOperationAccess>
        ///    </Subjext>
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                return false;
            }
        }

        [XmlIgnore]
        public virtual string SerializableOperation
        {
            get
            {
                return Operation.ToString();
            }
            
            set
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for a name that
                // is not an Operation member.
                Operation = (Operation)Enum.Parse(typeof(Operation), value);
            }
        }

        private OperationAccess _access;
        /// <summary>
        /// Specific permission designator
        /// </summary>
    	public virtual OperationAccess Access
    	{
            get { return _access; }
            set { _access = value; }
    	}

        [XmlIgnore]
        public virtual string SerializableOperationAccess
        {
            get
            {
                return Access.ToString();
            }

            set
            {
                Access = (OperationAccess)Enum.Parse(typeof(OperationAccess), value);
            }
        }

        /// <summary>
        /// Property that indicates if this access control entry belonging to a level
        /// is visible by virtue of spacial relationship as opposed to possession.
        /// </summary>
        public virtual bool Inherited { get; set; }

        public AccessControlEntry()
        { }

        public AccessControlEntry(Subject subject, Operation operation, OperationAccess access)
        {
            // Only the subject's UniqueId is copied; Inherited keeps its default of false.
            SubjectId = subject.UniqueId;
            Operation = operation;
            Access = access;
        }

		#region ILevel Members
		public override void Assign(object source)
		{
			// Self-assignment is skipped; the source must be an AccessControlEntry, and the cast
			// runs only after base.Assign has already copied the base state.
			if (this != source)
			{
				base.Assign(source);
				AccessControlEntry  entry = (AccessControlEntry)source;
                SubjectId = entry.SubjectId;
                Operation = entry.Operation;
                Access = entry.Access;
                Inherited = entry.Inherited;
			}
        }
        #endregion ILevel Members
        
        public override bool Equals(object obj)
        {
            bool  equal = false;
            if (obj != null)
            {
                if (obj is AccessControlEntry)
                {
                    AccessControlEntry  subject = (AccessControlEntry)obj;
                    // Inherited is left out, so a direct entry and an inherited entry with the
                    // same subject, operation and access compare equal.
                    equal = SubjectId == subject.SubjectId
                        && Operation.Equals(subject.Operation)
                        && Access.Equals(subject.Access);
                                        
                }
            }
            return equal;            
        }

        public override int GetHashCode()
        {
            // XOR of the same three values that Equals compares, so equal entries always hash
            // alike.
            return SubjectId.GetHashCode()
                ^ Operation.GetHashCode()
                ^ Access.GetHashCode();
        }
    }
}
