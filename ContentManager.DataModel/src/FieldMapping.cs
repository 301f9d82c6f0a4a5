/*
 * Pairs a master field name with a detail field name, each with an optional filter rule, and
 * handles copying, equality and the rule objects that persist with the mapping. Rules are set
 * through ProcessChange, while the names are stored directly.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
   /// <summary>
   /// FieldMapping
   /// </summary>
   [Serializable]
   public class FieldMapping : BaseLevel
   {
      private string _masterFieldName;
      private FilterRuleValue _masterRule;
      private string _detailFieldName;
      private FilterRuleValue _detailRule;

      /// <inheritdoc />
      [XmlIgnore]
      public override bool NameSpecified
      {
         // Always false, so Name is not written to XML under the Specified convention; ToString
         // builds the display text from the two field names instead.
         get { return false; }
      }

      /// <summary>
      /// Gets/sets the master field name
      /// </summary>
      [ExternalProperty("property_masterFieldName")]
      public virtual string MasterFieldName
      {
         get { return _masterFieldName; }
         set { _masterFieldName = value; }
      }

      /// <summary>
      /// Gets/sets the master rule
      /// </summary>
      [ExternalProperty("property_masterRule")]
      public virtual FilterRuleValue MasterRule
      {
         get { return _masterRule; }
         set { this.ProcessChange(ref _masterRule, value); }
      }

      /// <summary>
      /// Gets/sets the detail field name
      /// </summary>
      [ExternalProperty("property_detailFieldName")]
      public virtual string DetailFieldName
      {
         get { return _detailFieldName; }
         set { _detailFieldName = value; }
      }

      /// <summary>
      /// Gets/sets the detail rule
      /// </summary>
      [ExternalProperty("property_detailRule")]
      public virtual FilterRuleValue DetailRule
      {
         get { return _detailRule; }
         set { this.ProcessChange(ref _detailRule, value); }
      }

      /// <inheritdoc />
      public override string ToString()
      {
         // Null names become empty text in string concatenation, e.g. master OrderId with a null
         // detail gives "OrderId -> ".
         return MasterFieldName + " -> " + DetailFieldName; 
      }

      /// <inheritdoc />
      public override void Assign(object source)
      {
         if (this == source) { return; }
         base.Assign(source);
         // Throws InvalidCastException if source is not a FieldMapping. Rules are cloned only
         // while Cloning is set, otherwise they are shared with the source.
         var s = (FieldMapping) source;
         MasterRule = Cloning ? Clone(s.MasterRule) : s.MasterRule;
         MasterFieldName = s.MasterFieldName;
         DetailRule = Cloning ? Clone(s.DetailRule) : s.DetailRule;
         DetailFieldName = s.DetailFieldName;
      }

      /// <inheritdoc />
      public override bool Equals(object obj)
      {
         var result = false;
         if (obj is FieldMapping)
         {
            var other = (FieldMapping) obj;
            // Names are compared with string ==, which compares by value and treats two nulls as
            // equal.
            result = EqualsHelpers.ObjectEquals(MasterRule, other.MasterRule) &&
                     MasterFieldName == other.MasterFieldName &&
                     EqualsHelpers.ObjectEquals(DetailRule, other.DetailRule) &&
                     DetailFieldName == other.DetailFieldName;
         }
         return result;
      }

      /// <inheritdoc />
      public override int GetHashCode()
      {
         // Only the names feed the hash. This stays consistent with Equals, because equal mappings
         // have equal names. A null name adds 0.
         return (MasterFieldName == null ? 0 : MasterFieldName.GetHashCode()) + 
            (DetailFieldName == null ? 0 : DetailFieldName.GetHashCode()); 
      }

      /// <inheritdoc />
      protected override IList<ILevel> DependentPersistentItems
      {
         get
         {
            // Adds each non-null rule to the base class list.
            var result = new List<ILevel>(base.DependentPersistentItems);
            if (MasterRule != null)
            {
               result.Add(MasterRule);
            }
            if (DetailRule != null)
            {
               result.Add(DetailRule);
            }
            return result;
         }
      }
   }
}
