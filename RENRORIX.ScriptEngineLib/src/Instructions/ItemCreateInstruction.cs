/*
 * Extends the item attributes with a parent name, a type and a format identifier, and reports that
 * it accepts sub-element attributes.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class ItemCreateInstruction : ItemInstruction
  {
    public string ItemType;
    public string ParentName;

    public string FormatGuid
    {
      get;
      set;
    }

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "PARENT":
          ParentName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "TYPE":
          // Stored as given, unlike the other values here, which are upper-cased.
          ItemType = attr.Value;
          break;
        case "FORMATGUID":
          FormatGuid = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          // Returning here skips ItemInstruction, which would otherwise store the same value
          // again.
          return true;
      }
      return base.TryAddAttribute(key, attr);
    }

    public override bool CanAttachSubElementAttributes()
    {
      return true;
    }
  }
}
