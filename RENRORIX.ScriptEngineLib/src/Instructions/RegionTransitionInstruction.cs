/*
 * Adds a PAUSEREGION flag to the region attributes and reports that it accepts sub-element
 * attributes.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class RegionTransitionInstruction : RegionInstruction
  {
    public bool PauseRegion;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "PAUSEREGION":
          bool result = false;
          // The flag changes only when TryParse reports success, so a value that does not parse
          // keeps the earlier setting.
          if (attr.TryParse(ref result))
          {
            PauseRegion = result;
          }

          break;
      }

      return base.TryAddAttribute(key, attr);
    }

    public override bool CanAttachSubElementAttributes()
    {
      return true;
    }
  }
}
