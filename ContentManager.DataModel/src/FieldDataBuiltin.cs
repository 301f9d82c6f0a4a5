/*
 * Base type for built-in data fields, each subtype registered for XML through XmlInclude, with
 * each subclass supplying its own Description.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
   /// <summary>
   /// Builtin free form data items
   /// </summary>
   [Serializable]
   [XmlInclude(typeof(DateBuiltin))]
   [XmlInclude(typeof(RowNumberBuiltin))]
   [XmlInclude(typeof(EnvironmentVariableBuiltin))]
   [XmlInclude(typeof(PageNumberBuiltin))]
   [XmlInclude(typeof(TotalPagesBuiltin))]
   [XmlInclude(typeof(UrlBuiltin))]
   [XmlInclude(typeof(ChannelResourceBuiltin))]
   [XmlInclude(typeof(TotalRowsBuiltin))]
   [XmlInclude(typeof(MachineVariableBuiltin))]
   public abstract class FieldDataBuiltin : BaseLevel
   {
      /// <summary>
      /// Display text for the built-in; FilterRuleBuiltinValue.ToString shows it.
      /// </summary>
      public abstract String Description { get; }

      /// <inheritdoc />
      [XmlIgnore]
      public override bool NameSpecified
      {
         // Always false, so under the XmlSerializer Specified convention the Name is never written
         // for these items.
         get { return false; }
      }
   }
}
