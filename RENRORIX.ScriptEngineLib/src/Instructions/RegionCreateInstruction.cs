/*
 * Adds an upper-cased parent name to the region attributes and reports that it accepts sub-element
 * attributes.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class RegionCreateInstruction : RegionInstruction
  {
    public string ParentName;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "PARENT":
          ParentName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          // Returns here, so RegionInstruction does not see QUALIFICATION, which it would store
          // the same way; PARENT is still forwarded.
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
