/*
 * SignAppCategory is a CategoryBase whose items are SignApps and whose child categories are
 * SignAppCategories. Apps and Categories recast the base Items and ChildCategories as typed
 * sequences; the array properties feed XML and the HashSet properties feed the database. Both
 * setters of each pair hand the incoming collection to the base SetSerializable helper, and add,
 * delete and find calls wrap the base item methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Apps
{
    public class SignAppCategory : CategoryBase
    {
        #region Child items

        [XmlArray("Apps")]
        public virtual SignApp[] SerializableApps
        {
            get
            {
                // ToArray gives a fresh snapshot on each get, so later changes to the category do
                // not show in an array already read.
                return Apps.ToArray();
            }
            set
            {
                SetSerializableItems(value);
            }
        }

        [XmlIgnore]
        public virtual ICollection<SignApp> DbSerializableApps
        {
            get
            {
                // A new HashSet is built on each get; its order is unspecified, and apps that
                // compare equal collapse into one entry.
                return new HashSet<SignApp>(Apps);
            }
            set
            {
                SetSerializableItems(value);
            }
        }

        /// <summary>
        /// Returns the same name as the Apps property and the XmlArray element above.
        /// </summary>
        protected override string ItemPropertyName
        {
            get
            {
                return "Apps";
            }
        }

        public virtual IEnumerable<SignApp> Apps
        {
            get
            {
                // Cast is lazy and does not filter: an item that is not a SignApp throws
                // InvalidCastException only when enumeration reaches it.
                return Items.Cast<SignApp>();
            }
        }

        /// <summary>
        /// Gets all descendants that are actually sign apps.
        /// </summary>
        public virtual IEnumerable<SignApp> DescendentApps
        {
            get
            {
                // As with Apps, the cast happens lazily during enumeration of the ScanItems
                // result.
                return ScanItems().Cast<SignApp>();
            }
        }

        public virtual bool AddApp(SignApp app)
        {
            return AddItem(app);
        }

        /// <summary>
        /// Adds an item during a move operation. See AddItemForMove for more information.
        /// </summary>
        public virtual bool AddAppForMove(SignApp app)
        {
            return AddItemForMove(app);
        }

        public virtual void DeleteApp(SignApp app)
        {
            DeleteItem(app);
        }

        public virtual SignApp FindApp(Guid id)
        {
            // The as operator yields null both when no item has the id and when the item found is
            // not a SignApp.
            return FindItem(id) as SignApp;
        }

        #endregion

        #region Category children

        [XmlArray("Categories")]
        public virtual SignAppCategory[] SerializableCategories
        {
            get
            {
                return Categories.ToArray();
            }
            set
            {
                SetSerializableCategories(value);
            }
        }

        [XmlIgnore]
        public virtual ICollection<SignAppCategory> DbSerializableCategories
        {
            get
            {
                return new HashSet<SignAppCategory>(Categories);
            }
            set
            {
                SetSerializableCategories(value);
            }
        }

        public virtual IEnumerable<SignAppCategory> Categories
        {
            get
            {
                return ChildCategories.Cast<SignAppCategory>();
            }
        }

        public virtual SignAppCategory FindCategory(Guid id)
        {
            // Returns null when the descendant found is not a SignAppCategory, as well as when
            // none matches.
            return FindDescendantCategory(id) as SignAppCategory;
        }

        #endregion
    }
}
