using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using ContentManager.Util;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This class details the location for channel content.  It stores the login credentials to access this location, as well as the array of channels stored
    /// at this location.  This class contains the locking mechanism for this company.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DeploymentCompany))]
    public class Company : Location
    {
        #region Design

        /// <summary>
        /// Gets/sets the content manager version of the company, or what version of the content manager first made this company instance in the code database.
        /// </summary>
        public virtual string ContentManagerVersion
        {
            get { return _contentManagerVersion; }
            set { _contentManagerVersion = value; }
        }
        /// <summary>
        /// Holds the value of CMVersion.
        /// </summary>
        string _contentManagerVersion = String.Empty;

        /// <summary>
        /// Upcasts this instance to a location.
        /// </summary>
        /// <returns>A derivation of the parent type excluding the company specialized properties.</returns>
        public virtual Location ToLocation()
        {
            // Only address info is carried over. The version, staging path and logical version
            // stay with the company.
            Location retval = new Location();
            AssignAddressInfo(retval);
            return retval;
        }

        /// <summary>
        /// Gets/sets the local staging path.  This also adds this staging path to the dynamic url's default path.
        /// </summary>
        [ExternalProperty("property_defaultContentPath")]
        public virtual string LocalStagingPath
        {
            get { return _localStagingPath; }
            set
            {
                // A blank or whitespace path is still stored but is not added as a search path.
                // The search path is added before ProcessChange.
                if (!string.IsNullOrWhiteSpace(value)) DynamicUrl.AddSearchPath(value);
                ProcessChange(ref _localStagingPath, value, "Local Staging Path");
            }
        }
        /// <summary>
        /// Holds the value for LocalStagingPath.
        /// </summary>
        string _localStagingPath = string.Empty;

        /// <summary>
        /// This method clones the source and then copies this cloned content into the target.  This works well for assigning different companies
        /// together when the target is already persisted in the database.  Sets target.IsNew to true.  Also fixes up parent references.
        /// </summary>
        /// <param name="source">The source company.</param>
        /// <param name="target">The target company which is destroyed and then filled with the CloneThenAssign version of the source.</param>
        public static void CloneThenCopyCompany(Company source, Company target)
        {
            // The source is cloned first so the target ends up sharing no objects with it.
            Company sourceClone = (Company)source.Clone();
            // The target takes the clone's id before Assign, so both describe the same UniqueId.
            target.UniqueId = sourceClone.UniqueId;
            target.Assign(sourceClone);
            // This must follow Assign. Setting IsNew to true clears the logical version Assign
            // just copied, and the next read rebuilds it from the target's UniqueId.
            target.IsNew = true;
            // Parent references are fixed last, once all children have been replaced.
            ExternallyReferencedLevel.FixParentRefsOfKids(target);
        }
        #endregion

        #region Initialization / Clean-up
        /// <summary>
        /// Indicates this instance's true nature.
        /// </summary>
        public override bool IsNew
        {
            set
            {
                base.IsNew = value;
                // Clearing the field makes the next LogicalVersion read create a fresh instance
                // for the current UniqueId.
                if (value) _logicalVersion = null;
            }
        }

        /// <summary>
        /// Holds the value of LogicalVersion.
        /// </summary>
        private LogicalVersionData _logicalVersion = null;

        /// <summary>
        /// Gets/sets the logical version.
        /// </summary>
        public virtual LogicalVersionData LogicalVersion
        {
            get
            {
                // The instance is created lazily, so this getter never returns null.
                if (_logicalVersion == null)
                    _logicalVersion = new LogicalVersionData(UniqueId, LogicalVersionType.Company);
                return _logicalVersion;
            }
            set
            {
                // Assigning null resets to a fresh company version rather than storing null.
                if (value == null)
                    _logicalVersion = new LogicalVersionData(UniqueId, LogicalVersionType.Company);
                else
                    _logicalVersion = value;
            }
        }
        #endregion

        /// <summary>
        /// This method returns a list of all database persistable content items that are INSIDE of this instance directly OR indirectly.  For example if this instance knows about a list,
        /// which itself knows about some buttons, this method would return BOTH the list instance and the array of buttons from the get go.  The list is traversed via a depth-first
        /// search.
        /// </summary>
        /// <returns>A enumerable that returns all the database persistable items inside this instance (directly or indirectly) in a depth first search.</returns>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                return new List<ILevel>(base.DependentPersistentItems);
            }
        }

        /// <summary>
        /// Copies the specified source into this instance.
        /// </summary>
        /// <param name="source">The source to copy.</param>
        public override void Assign(object source)
        {
            if (source != this)
            {
                base.Assign(source);

                Company trueSource = (Company)source;
                SerializationFlags = trueSource.SerializationFlags;
                // Reading trueSource.LogicalVersion creates one on the source if it had none, so
                // the target never receives null here.
                _logicalVersion = Cloning ? Clone(trueSource.LogicalVersion) : trueSource.LogicalVersion;
                // This goes through the setter, so the source's non-blank path is also added as a
                // search path.
                LocalStagingPath = trueSource.LocalStagingPath;
                ContentManagerVersion = trueSource.ContentManagerVersion;
            }
        }
    }
}
