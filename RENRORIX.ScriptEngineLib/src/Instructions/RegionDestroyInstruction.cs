/*
 * Adds two flags, read from WAITNEXTTRANSITION and PAUSEREGION, then forwards every key to
 * RegionInstruction.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class RegionDestroyInstruction : RegionInstruction
  {
    public bool WaitDestroyForTransition;
    public bool PauseRegion;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      // One parse target serves both keys, since only one case runs per call.
      bool result = false;
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "WAITNEXTTRANSITION":
          // A flag changes only when TryParse reports success.
          if (attr.TryParse(ref result))
          {
            WaitDestroyForTransition = result;
          }
          break;
        case "PAUSEREGION":
          if (attr.TryParse(ref result))
          {
            PauseRegion = result;
          }
          break;
      }
      return base.TryAddAttribute(key, attr);
    }
  }
}
