/*
 * Filter rule whose value is a built-in data field. Equality, hashing, display text and copying
 * all go through that one Builtin reference.
 */
using System;

namespace ContentManager.DataModel
{
   /// <summary>
   /// Builtin filter rule
   /// </summary>
   public class FilterRuleBuiltinValue : FilterRuleValue
   {
      private FieldDataBuiltin _builtin;

      /// <summary>
      /// Gets/sets the builtin being filtered
      /// </summary>
      [ExternalProperty("property_builtInData")]
      public virtual FieldDataBuiltin Builtin
      {
         get { return _builtin; }
         set { _builtin = value; }
      }

      /// <summary>
      /// Default constructor
      /// </summary>
      public FilterRuleBuiltinValue()
      {
      }

      /// <summary>
      /// Custom constructor
      /// </summary>
      /// <param name="builtin"></param>
      public FilterRuleBuiltinValue(FieldDataBuiltin builtin)
      {
         Builtin = builtin;
      }

      /// <inheritdoc />
      public override bool Equals(object obj)
      {
         var that = obj as FilterRuleBuiltinValue;
         if (that == null)
         {
            return false;
         }
         if (ReferenceEquals(this, obj))
         {
            return true;
         }
         // Two rules match when EqualsHelpers.ObjectEquals accepts their builtins. obj must be a
         // FilterRuleBuiltinValue or a type derived from it to get this far.
         return EqualsHelpers.ObjectEquals(Builtin, that.Builtin); 
      }

      /// <inheritdoc />
      public override int GetHashCode()
      {
         return EqualsHelpers.ObjectGetHashCode(Builtin);
      }

      /// <inheritdoc />
      public override String ToString()
      {
         // Empty when Builtin is null.
         return Builtin != null ? Builtin.Description : String.Empty;
      }

      /// <inheritdoc />
      public override void Assign(object source)
      {
         if (this == source) { return; }
         base.Assign(source);
         var s = (FilterRuleBuiltinValue) source; 
         // The cast throws InvalidCastException for other types. The builtin is cloned while
         // Cloning is set, and shared otherwise.
         Builtin = Cloning ? Clone(s.Builtin) : s.Builtin;
      }
   }
}
