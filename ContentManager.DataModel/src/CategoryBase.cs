using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ContentManager.DataModel.Apps;

namespace ContentManager.DataModel
{	
	[XmlInclude(typeof(SignAppCategory))]
	[XmlInclude(typeof(FormatTemplateCategory))]
	public class CategoryBase : ExternallyReferencedLevel, ICategoryChild
	{
		#region Properties
		DateTime? _creationTime;
		public virtual DateTime? CreationTime
		{
			get { return _creationTime; }
			set { _creationTime = value; }
		}
		/// <summary>
		/// Always true, so the parent id is always treated as present for categories.
		/// </summary>
		public override bool ParentIdSpecified
		{
			get
			{
				return true;
			}
		}

		string _description;
		[ExternalProperty("property_description", 3)]
		public virtual string Description
		{
			get { return _description; }
			// Description has its property name passed so the change log records it by name.
			set { this.ProcessChange(ref _description, value, "Description"); }
		}
		#endregion

		#region Update Support Functions
		ICollection<ExternallyReferencedLevel> _items = new HashSet<ExternallyReferencedLevel>();
		ICollection<CategoryBase> _categories = new HashSet<CategoryBase>();

		/// <summary>
		/// Ids are regenerated for direct items only; child categories are not visited here.
		/// </summary>
		public override void GenerateUniqueIds(IDictionary<Guid, Guid> idMapping, IDataLookupHelper dataHelper)
		{
			base.GenerateUniqueIds(idMapping, dataHelper);
			foreach(var item in Items)
				item.GenerateUniqueIds(idMapping, dataHelper);
		}
		#endregion

		#region ICategory Implementation

		#region Reading methods
		/// <summary>
		/// Returns recursive list of subcategories.
		/// </summary>
		public virtual IEnumerable<CategoryBase> DescendentCategories
		{
			get { return ScanCategories(); }
		}
		
		/// <summary>
		/// Returns recursive list of assets.
		/// </summary>
		public virtual IEnumerable<ExternallyReferencedLevel> DescendantItems
		{
			get { return ScanItems(); }
		}
		#endregion

		#region Modification Methods
		/// <summary>
		/// The last argument to AddToSet is true for ordinary adds and false for the ForMove
		/// variants, which keeps moves apart from fresh additions.
		/// </summary>
		public virtual bool AddCategory(CategoryBase category)
		{
			return this.AddToSet(category, _categories, "Categories", true);
		}

		public virtual bool AddCategoryForMove(CategoryBase category)
		{
			return this.AddToSet(category, _categories, "Categories", false);
		}

		public virtual bool AddItem(ExternallyReferencedLevel item)
		{
			return this.AddToSet(item, _items, ItemPropertyName, true);
		}

		public virtual bool AddItemForMove( ExternallyReferencedLevel item ) 
		{
			return this.AddToSet(item, _items, ItemPropertyName, false);
		}

		public virtual void DeleteCategory(CategoryBase category)
		{
			this.Delete(category, _categories, "Categories");
		}
		public virtual void DeleteItem(ExternallyReferencedLevel item)
		{
			this.Delete(item, _items, ItemPropertyName);
		}

		public virtual CategoryBase FindDescendantCategory(Guid id)
		{
			CategoryBase result = null;
			// Direct child categories are checked first; deeper levels fall back to
			// FindDescendentItem, and a match that is not a CategoryBase comes back null.
			result = ChildCategories.FirstOrDefault(x => x.UniqueId == id);
			if (result == null)
				result = FindDescendentItem(id) as CategoryBase;
			return result;
		}
		public virtual ExternallyReferencedLevel FindItem(Guid id)
		{
			ExternallyReferencedLevel result = null;
			// Direct items are checked first before the deeper search; null means no match at any
			// level.
			result = Items.FirstOrDefault(x => x.UniqueId == id);
			if (result == null)
				result = FindDescendentItem(id) as ExternallyReferencedLevel;
			return result;
		}

		
		#endregion

		///<summary>
		/// Intended to compare <param name="other"/> to this with a weaker
		/// equality test that does not include things like parents.
		/// Used by CDPL materialize checks to see if a local instance is 
		/// remote-up-to-date.  No default implementation is provided
		/// for DataComponents, but this (re-)definition can be used by
		/// lower classes.
		///</summary>
		public override bool MatchesChildren(ExternallyReferencedLevel other)
		{
			var rV = false;
			if (other is CategoryBase)
			{
				// Only the sets of child ids are compared, so order, content and parentage of
				// children are ignored. A non-category argument always gives false.
				var myChildren = new HashSet<Guid>(Nodes.Select(x => x.UniqueId));
				var otherChildren = new HashSet<Guid>(((other as CategoryBase).Nodes).Select(x => x.UniqueId));
				rV = myChildren.SetEquals(otherChildren);
			}

			return rV;
		}

		public override bool MatchesMoveableChildren(ExternallyReferencedLevel other)
		{
			return MatchesChildren(other);
		}
		#endregion


		#region ILevel Implementation
		

		[XmlIgnore]
		public override bool IsNew
		{
			get { return base.IsNew; }
			// Setting IsNew does not spread to children.
			set { SetNewNonRecursive(value); }
		}

		#region Child Nodes Implementation

		// For CategoryBases (folder types) we redefine these to use
		// the colleciton access methods defined just above
		// for storage of children.  The use of reflection from above
		// may require the use of different names, visibility or object storage
		// than the defaults.

		protected IEnumerable<ExternallyReferencedLevel> Items
		{
			get { return _items; }
			// The private setter merges the given items into the existing set through
			// ReplaceMineWithTheirs rather than swapping the collection, so Assign keeps the same
			// set instance.
			private set { this.ReplaceMineWithTheirs(_items, value); }
		}
		protected void SetSerializableItems(IEnumerable<ExternallyReferencedLevel> items)
		{
			// Unlike the Items setter, this replaces the set outright, and duplicates in the input
			// collapse because it is a HashSet.
			_items = new HashSet<ExternallyReferencedLevel>(items);
		}
		
		
		protected IEnumerable<CategoryBase> ChildCategories
		{
			get { return _categories; }
			private set { this.ReplaceMineWithTheirs(_categories, value); }
		}
		protected void SetSerializableCategories(IEnumerable<CategoryBase> categories)
		{
			_categories = new HashSet<CategoryBase>(categories);
		}


		public override void AddChildLevel(ILevel child)
		{
			if (child is CategoryBase)
				AddCategory(child as CategoryBase);
			else if (child is ExternallyReferencedLevel)
				AddItem(child as ExternallyReferencedLevel);
		}

		/// <summary>
		/// Categories keep children in unordered sets, so sibling position and index are ignored.
		/// </summary>
		public override void AddChildLevel(ILevel child, Guid nextSiblingId)
		{
			AddChildLevel(child);
		}

		public override void AddChildLevel(ILevel child, int index)
		{
			AddChildLevel(child);
		}

		public override void DeleteChildLevel(ILevel child)
		{
			if (child is CategoryBase)
				DeleteCategory(child as CategoryBase);
			else if (child is ExternallyReferencedLevel)
				DeleteItem(child as ExternallyReferencedLevel);
		}

		public override void ReplaceChildLevel(ILevel child)
		{
			// This is not an else-if, so a child matching both types would be replaced in both
			// sets.
			if (child is CategoryBase)
				this.ReplaceInSet(child as CategoryBase, _categories, "Categories");
			if (child is ExternallyReferencedLevel)
				this.ReplaceInSet(child as ExternallyReferencedLevel, _items, ItemPropertyName);
		}

		[XmlIgnore]
		public override IList<ILevel> Nodes
		{
			get
			{
				// Items come before categories. The list is rebuilt on every get and returned
				// read-only, so callers cannot change children through it.
				var rV = new System.Collections.Generic.List<ILevel>();
				foreach (var j in Items)
					rV.Add(j);
				foreach (var event_dir in ChildCategories)
					rV.Add(event_dir);
				return rV.AsReadOnly();
			}
		}
		#endregion

		#endregion
		#region DataObjectInterface

		// Assign: For versioned levels Assign() must make it so that the RemoteMaterialize() method may be used 
		// on the 'this' level to assimilate the contents of the 'source' level into the versioning system and 
		// share the event with other peers.  RemoteMaterialize() will test semantic equality between 'this' and 
		// 'source' *except* for changes in parentage.  Thus, for example, if 'this' and 'source' have a 
		// different parent the RemoteMaterialize() call will cause a move in addition to a possible content change.
		public override void Assign(object source)
		{
			if (this == source) return;
			base.Assign(source);
			var copy = (CategoryBase)source;

			CreationTime = copy.CreationTime;
			Description = copy.Description;
			// Items and categories are cloned deeply when Cloning; otherwise the source children
			// are merged in by reference.
			Items = Cloning ? this.CloneEnumerable(copy.Items) : copy.Items;
			ChildCategories = Cloning ? this.CloneEnumerable(copy.ChildCategories) : copy.ChildCategories;
		}

		/// <summary>
		/// Returns assets and subcategories
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				var dependents = new List<ILevel>(base.DependentPersistentItems);
				dependents.AddRange(Items);
				dependents.AddRange(ChildCategories);
				return dependents;
			}
		}
		#endregion

		#region Protected / private methods here
		protected override string DefaultName() { return string.Empty; }
		/// <summary>
		/// Empty by default, so item changes are logged under an empty name unless a subclass
		/// overrides this; AddChange then only marks the tracker dirty.
		/// </summary>
		protected virtual string ItemPropertyName { get { return string.Empty; } }
		/// <summary>
		/// Depth-first: a category's own items come before those of its subcategories, and results
		/// are produced lazily.
		/// </summary>
		protected IEnumerable<ExternallyReferencedLevel> ScanItems()
		{
			foreach (var item in Items)
				yield return item;
			foreach (CategoryBase childCategory in ChildCategories)
				foreach (var item in childCategory.ScanItems())
					yield return item;
		}

		IEnumerable<CategoryBase> ScanCategories()
		{
			// Pre-order: each category is yielded before its descendants.
			foreach (var catCategory in ChildCategories)
			{
				yield return catCategory;
				foreach (var childInList in catCategory.ScanCategories())
					yield return childInList;
			}
		}
		#endregion
	}
}
