/*
 * Filter rule holding a time offset from the current moment, where zero means now. The offset is
 * kept in one TimeSpan field and exposed three ways: as a TimeSpan for code, as a tick count for
 * XML, and as a tick string for text input. All three read and write that same field.
 */
using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
   /// <summary>
   /// Rule that filters based on a date
   /// </summary>
   public class FilterRuleDateValue : FilterRuleValue
   {
      private TimeSpan _offset = TimeSpan.Zero;

      /// <summary>
      /// Returns offset parameter value based on DateTime.Now
      /// </summary>
      [XmlIgnore]
      [ExternalProperty("property_timeOffset")]
      public virtual TimeSpan Offset
      {
         get { return _offset; }
         set { _offset = value; }
      }

      /// <summary>
      /// Time offset ticks
      /// </summary>
      [XmlElement("Offset")]
      public virtual long OffsetTicks
      {
         // The TimeSpan Offset carries XmlIgnore, so XML stores its tick count under the element
         // Offset instead, e.g. one hour is 36000000000 ticks.
         get { return _offset.Ticks; }
         set { _offset = TimeSpan.FromTicks(value); }
      }

      /// <summary>
      /// The string version of the time offset ticks
      /// </summary>
      [XmlIgnore]
      public virtual String OffsetTicksString
      {
         get { return OffsetTicks.ToString(); }
         set
         {
            long v = 0;
            // Text that does not parse as a long is ignored and the offset is left unchanged, e.g.
            // "abc" does nothing.
            if (long.TryParse(value, out v))
            {
               OffsetTicks = v;
            }
         }
      }

      /// <inheritdoc />
      public override bool Equals(object obj)
      {
         var that = obj as FilterRuleDateValue;
         if (that == null)
         {
            return false;
         }
         if (ReferenceEquals(this, obj))
         {
            return true;
         }
         return Offset == that.Offset;
      }

      /// <inheritdoc />
      public override int GetHashCode()
      {
         return Offset.GetHashCode();
      }

      /// <inheritdoc />
      public override String ToString()
      {
          String result;
          // The sign picks the wording: zero gives "Now", a positive offset "from now", a negative
          // one "before now". The span is passed to FriendlyTimeSpan with its sign.
          if (Offset == TimeSpan.Zero)
         {
            result = "Now";
         }
         else if (Offset > TimeSpan.Zero)
         {
            result = TimeUtil.FriendlyTimeSpan(Offset) + " from now";
         }
         else
         {
            result = TimeUtil.FriendlyTimeSpan(Offset) + " before now";
         }
         return result;
      }

      /// <inheritdoc />
      public override void Assign(object source)
      {
         if (this == source) { return; }
         base.Assign(source);
         var s = (FilterRuleDateValue) source;
         // Copies the field directly. TimeSpan is a value type, so no clone is needed even while
         // Cloning is set.
         _offset = s._offset;
      }
   }
}
