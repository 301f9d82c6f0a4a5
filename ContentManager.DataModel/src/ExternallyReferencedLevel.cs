using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel.Security;

namespace ContentManager.DataModel
{
   /// <summary>
   /// Helper class that logically groups several directly referenced levels. Facilitates editing of the content management objects.
   /// </summary>
   [XmlInclude(typeof(Channel))]
   [XmlInclude(typeof(Playlist))]
   [XmlInclude(typeof(Subscription))]
   [XmlInclude(typeof(Content))]
   [XmlInclude(typeof(Advertiser))]
   [XmlInclude(typeof(ScheduledContent))]
   [XmlInclude(typeof(Subject))]
   [XmlInclude(typeof(DatabaseSettings))]
   [XmlInclude(typeof(CategoryBase))]
   [XmlInclude(typeof(AccessControlList))]
   [XmlInclude(typeof(Location))]
   public abstract class ExternallyReferencedLevel : BaseLevel
   {
      /// <summary>
      /// Default constructor
      /// </summary>
      public ExternallyReferencedLevel()
      {
      }

      /// <summary>
      /// A name constructor
      /// </summary>
      /// <param name="name">Name of new level</param>
      protected ExternallyReferencedLevel(string name)
         : base(name)
      {
      }	   

      /// <inheritdoc />
      public override Guid UniqueId
      {
         get { return base.UniqueId; }
         set { base.UniqueId = value; }
      }

      /// <inheritdoc />
      public override string ToString()
      {
         return base.ToString() + " [" + UniqueId + "]";
      }

      /// <summary>
      /// Generates new UniqueIds for all items in the object hierarchy starting at the current node and fixes references to 
      /// the relocated entries
      /// </summary>
      public virtual void GenerateUniqueIds(IDictionary<Guid, Guid> idMapping, IDataLookupHelper dataHelper)
      {
         // The old id is recorded before the new one is assigned so callers can later rewrite
         // references that still point at the old id; only this node is renumbered here.
         Guid oldId = UniqueId;
         Guid newId = Guid.NewGuid();
         idMapping[oldId] = newId;
         UniqueId = newId;
      }

      /// <summary>
      /// Used when performing a Move in the enterprise objectbrowser.  This happens when the item is an ExternallyReferencedLevel (hosts multiple BaseLevels) 
      /// and is being moved to the root of the tree.
      /// </summary>
      public virtual void MarkChangedForMoveToRootLevel()
      {
      }

      /// <inheritdoc />
      protected override object CloneIndependent(IDictionary<Guid, Guid> idMap)
      {
         // The base clone leaves children pointing at the source tree's parents, so parent links
         // are rebuilt on the clone before it is returned.
         var clone = base.CloneIndependent(idMap);
         var bl = clone as ILevel;
         if (bl != null)
         {
            FixParentRefsOfKids(bl);
         }
         return clone;
      }

      /// <inheritdoc />
      protected override void MarkChangedForAdd<T>(T item, string propName)
      {
         base.MarkChangedForAdd(item, propName);

         // Only company items get their scheduled-content references registered; every scheduled
         // content found in the added subtree gets an id reference to its content, keyed by its
         // own id.
         var bl = item as BaseLevel;
         if (bl != null && item is ICompanyItem)
         {
            // The walk never stops early because keepGoing is always set to true.
            bl.IterateLevels(delegate(ILevel level, out bool keepGoing)
                                {
                                    keepGoing = true;
                                    var sc = level as ScheduledContent;
                                    if (sc != null && sc.Content != null)
                                    {
                                        sc.AddIdReference(sc.Content, "ScheduledContent", sc.UniqueId.ToString());
                                    }
                                });
         }
      }

      /// <inheritdoc />
      protected override void MarkChangedForDelete<T>(T item, string propName)
      {
         base.MarkChangedForDelete(item, propName);

         // Mirrors MarkChangedForAdd: each scheduled content in the removed subtree drops the id
         // reference it registered against its content.
         var bl = item as BaseLevel;
         if (bl != null && item is ICompanyItem)
         {
            bl.IterateLevels(delegate(ILevel level, out bool keepGoing)
                                 {
                                     keepGoing = true;
                                     var sc = level as ScheduledContent;
                                     if (sc != null && sc.Content != null)
                                     {
                                         sc.DeleteIdReference(sc.Content, "ScheduledContent", sc.UniqueId.ToString());
                                     }
                                 });
         }
      }

      /// <summary>
      /// Convenience method for TryGetValue that handles null attributes
      /// </summary>
      protected static bool TryGetAttribute(IDictionary<string, string> attributes, string attName, out string val)
      {
         // A null dictionary is treated as "attribute absent", and a present key whose value is
         // null also reports false.
         if (attributes != null)
         {
            return attributes.TryGetValue(attName, out val) &&
                   val != null;
         }
         val = null;
         return false;
      }

      /// <summary>
      /// Convenience method for fixing the parent references after a deserialization.
      /// </summary>
      public static void FixParentRefsOfKids(ILevel level)
      {
          // Starts with an empty ancestor set; the set is shared across the whole recursive walk.
          FixParentRefsOfKids(level, new HashSet<Guid>());
      }

      /// <summary>
      /// Fixes heirarchical references, iterating parents and children recursively.  Also identifies broken links and null
      /// references resulting from Xml deserialization, and raises exceptions.
      /// </summary>
      /// <param name="level"> ILevel to fix references.  </param>
      /// <param name="ancestors"> Each node must keep track of its ancestors </param>
      private static void FixParentRefsOfKids(ILevel level, ISet<Guid> ancestors)
      {
          IList<ILevel> ksWeGotEm = level.Nodes;
          // A leaf never enters the ancestor set, so it cannot be reported as its own ancestor.
          if (ksWeGotEm != null && ksWeGotEm.Count > 0)
          {
              ancestors.Add(level.UniqueId);
              foreach (ILevel kid in ksWeGotEm)
              {
                  if (kid != null)
                  {
                      // A child whose id is already on the current path would make the recursion
                      // loop forever, so the walk stops with an exception instead. The logged id,
                      // name and type are those of the parent, not the child.
                      if (ancestors.Contains(kid.UniqueId))
                      {
                          Logging.Logger.Error(
                              string.Format("FixParentRefsOfKids: child node (id={0}, name={1}, type={2}) is an ancestor to itself.",
                              level.UniqueId, level.Name, level.GetType().Name));
                          throw new Exception("Cannot continue because a child node has been found that is an ancestor to itself.");
                      }
                      // The parent link is set before recursing so each level's Parent is correct
                      // by the time its own children are visited.
                      kid.Parent = level;
                      FixParentRefsOfKids(kid, ancestors);
                  }
                  else
                  {
                      Logging.Logger.Error(
                          string.Format("FixParentRefsOfKids: null child found of item (id={0}, name={1}, type={2}).",
                          level.UniqueId, level.Name, level.GetType().Name));
                      throw new Exception("Cannot continue because a null child node has been found.");
                  }
              }                
              // The id is removed on the way back up, so the set holds only the current path; the
              // same item under two different branches is not treated as a cycle.
              ancestors.Remove(level.UniqueId);
          }
      }

      /// <summary>
      /// Special select list container that holds ExternallyReferencedLevel's
      /// </summary>
      /// <param name="avail">Specifies the list of available items for this selection</param>
      public static List<T> AvailablePlusNone<T>(IEnumerable<T> avail) where T : ExternallyReferencedLevel, new()
      {
         return AvailablePlusNone(avail, delegate(T s) { return s.Name; });
      }

      /// <summary>
      /// Special select list container that holds ExternallyReferencedLevel's
      /// </summary>
      /// <param name="avail">Specifies the list of available items for this selection</param>
      /// <param name="selector">Function that specifies the basis for sorting the list</param>
      public static List<T> AvailablePlusNone<T>(IEnumerable<T> avail, Func<T, String> selector) where T : ExternallyReferencedLevel, new()
      {
         List<T> result = NoSelectionList<T>();

         var sorted = avail.OrderBy(selector);

         result.AddRange(sorted);

         return result;
      }

      private static List<T> NoSelectionList<T>() where T : ExternallyReferencedLevel, new()
      {
         return new List<T> { NoSelection<T>() };
      }

      /// <summary>
      /// Special "none" element in the selection list of other lists that the user can also choose.
      /// </summary>
      private static T NoSelection<T>() where T : ExternallyReferencedLevel, new()
      {
         // The placeholder uses Guid.Empty as its id, so by Equals every such placeholder compares
         // equal to every other.
         T result = new T();
         result.UniqueId = Guid.Empty;
         result.Name = "<none>";
         return result;
      }

      /// <inheritdoc />
      public override bool Equals(object obj)
      {
         // Equality is by UniqueId alone, across all subtypes; a Channel and a Playlist with the
         // same id count as equal. GetHashCode matches this.
         return obj is ExternallyReferencedLevel && UniqueId == ((ExternallyReferencedLevel)obj).UniqueId;
      }

      /// <summary>
      /// Called after a deep copy of an ExternallyReferencedLevel
      /// </summary>
      /// <param name="dataHelper"></param>
      /// <param name="sourceLevel"></param>
      protected internal virtual void PostCopy(IDataLookupHelper dataHelper, ExternallyReferencedLevel sourceLevel)
      {
         // The logic of this method is to apply the "PostCopy" to all contained levels (the "nodes") if the
         // parent-child hierarchies are the same.
         if (sourceLevel.Nodes.Count != Nodes.Count)
         {
            Logging.Logger.Warn("PostCopy: source and target do not have the same number of child nodes. Source level: " +
                    sourceLevel + " Target level: " + this);
            return;
         }
         for (int i = 0; i < sourceLevel.Nodes.Count; i++)
         {
            ILevel source = sourceLevel.Nodes[i];
            ILevel target = Nodes[i];
            // A pair whose types differ is skipped but the remaining pairs are still processed.
            if (source.GetType() != target.GetType())
            {
               Logging.Logger.Warn("PostCopy. Source children and corresponding target children must have the same type. Source level: " +
                        sourceLevel + " Source child: " + source + " Target level: " + this + " Target child: " + target);
               continue;
            }
            ExternallyReferencedLevel sourceER = source as ExternallyReferencedLevel;
            ExternallyReferencedLevel targetER = target as ExternallyReferencedLevel;
            if (sourceER != null && targetER != null)
            {
               targetER.PostCopy(dataHelper, sourceER);
            }
         }
      }

      public override int GetHashCode()
      {
         return UniqueId.GetHashCode();
      }

      /// <summary>
      ///Detects version conflicts
      /// </summary>
      public virtual bool IsInConflict(ExternallyReferencedLevel dbNode, out bool ignoreOnly)
      {
         // The base rule never reports an ignore-only conflict; a conflict is purely an older
         // version.
         ignoreOnly = false;
         return IsOlderVersion(dbNode);
      }

      /// <summary>
      /// Find a descendent item based on its uniqueId
      /// </summary>
      public virtual ILevel FindDescendentItem(Guid uniqueId)
      {
         ILevel descendent = null;
         if (UniqueId == uniqueId)
         {
            descendent = this;
         }

         // The first match in child order wins, and the search only descends through
         // ExternallyReferencedLevel children.
         if (descendent == null)
         {
            foreach (var kid in Nodes)
            {
               var er = kid as ExternallyReferencedLevel;
               if (er != null)
               {
                  descendent = er.FindDescendentItem(uniqueId);
               }
               if (descendent != null)
               {
                  break;
               }
            }
         }

         return descendent;
      }

      /// <summary>
      /// Sets the RowVersion of this node and all child nodes to what is specified in the passed in dictionary
      /// </summary>
      /// <param name="versionData"></param>
      public override void SetRowVersion(IDictionary<Guid, int> versionData)
      {
         // Only ExternallyReferencedLevel children are visited; other nodes below them are not
         // updated here.
         base.SetRowVersion(versionData);
         foreach (var node in Nodes)
         {
            var er = node as ExternallyReferencedLevel;
            if (er != null)
            {
               er.SetRowVersion(versionData);
            }
         }
      }

      /// <summary>
      /// Copies itself and all children
      /// </summary>
      public virtual T CopyTo<T>(ExternallyReferencedLevel parent, int index, IDataLookupHelper dataHelper, IDictionary<Guid, Guid> idMap = null)
          where T : ExternallyReferencedLevel
      {
         // The order matters: the copy is attached to its new parent before PostCopy runs, so
         // PostCopy sees the copy in place. If this is not a T, CopyLevel gets null.
         var result = CopyLevel(this as T, idMap);
         parent.AddChildLevel(result, index);
         result.PostCopy(dataHelper, this);
         return result;
      }

      /// <summary>
      /// Adds a child level
      /// </summary>
      public virtual void AddChildLevel(ILevel child, int index)
      {
         // The index is ignored in this base version; the child goes where AddChildLevel(child)
         // puts it.
         AddChildLevel(child);
      }

      /// <summary>
      /// Adds a child level without making the parent dirty
      /// </summary>
      public virtual void AddChildLevelWithoutMakingDirty(ExternallyReferencedLevel child)
      {
      }

      /// <summary>
      /// Adds a child level in an order defined by nextSiblingId.
      /// </summary>
      public virtual void AddChildLevelWithoutMakingDirty(ExternallyReferencedLevel child, Guid nextSiblingId)
      {
          base.AddChildLevel(child, nextSiblingId);
      }

      /// <summary>
      /// Deletes a child level without making the parent dirty
      /// </summary>
      public virtual void DeleteChildLevelWithoutMakingDirty(ExternallyReferencedLevel child)
      {
         DeleteChildLevel(child);
      }

      /// <summary>
      /// Replaces a child level without making the parent dirty
      /// </summary>
      public virtual void ReplaceChildLevelWithoutMakingDirty(ExternallyReferencedLevel child)
      {
         ReplaceChildLevel(child);
      }

      /// <summary>
      /// Captures the database version of children
      /// </summary>
      public virtual IDictionary<Guid, int> GetDatabaseVersionData()
      {
         var versionData = new Dictionary<Guid, int>();
         IterateLevels(delegate(ILevel level, out bool keepGoing)
                          {
                              keepGoing = true;
                              // Later entries for a duplicate id overwrite earlier ones.
                              versionData[level.UniqueId] = level.RowVersion;
                          });
         return versionData; 
      }

      /// <summary>
      /// Returns whether the this item and the passed in item both have this same immediateChildren
      /// </summary>
      /// <param name="other"></param>
      public virtual bool MatchesChildren(ExternallyReferencedLevel other)
      {
         bool result = false;
         // Items with different ids never match, even if their children are equal.
         if (other != null && other.UniqueId == UniqueId)
         {
            result = EqualsHelpers.ListEquals(Nodes, other.Nodes);
         }
         return result;
      }

      /// <summary>
      /// Returns whether the this item and the passed in item's children, not including fixed children, are the same, but in a different order
      /// </summary>
      /// <param name="other"></param>
      public virtual bool MatchesMoveableChildren(ExternallyReferencedLevel other)
      {
         return true;
      }

      /// <summary>
      /// Returns a text representation of the audit information for this element.  This is normally included with
      /// ToString()
      /// </summary>
      protected string AuditText
      {
         get
         {
            var sb = new System.Text.StringBuilder();
            IEnumerable<KeyValuePair<string, string>> props = ChangeLog;
            int count = props.Count();
            if (count > 0)
            {
               int ctr = 1;
               foreach (var kv in props)
               {
                  sb.Append(kv.Key).Append(":").Append(kv.Value);
                  // Commas go between entries only, so "a:1, b:2" has no trailing separator.
                  if (ctr++ < count)
                  {
                      sb.Append(", ");
                  }
               }
            }
            // Produces e.g. "Created (a:1)" for a new item or "Updated ()" with no change log.
            return (IsNew ? "Cre" : "Upd") + "ated (" + sb + ")";
         }
      }
   }
}
