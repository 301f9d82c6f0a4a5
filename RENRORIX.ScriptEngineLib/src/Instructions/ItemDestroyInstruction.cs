/*
 * Adds a flag read from WAITNEXTTRANSITION, then passes every key on to ItemInstruction for name
 * handling.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class ItemDestroyInstruction : ItemInstruction
  {
    public bool WaitDestroyForTransition;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "WAITNEXTTRANSITION":
          bool result = false;
          // The flag changes only when TryParse reports success; otherwise the earlier value is
          // kept.
          if (attr.TryParse(ref result))
          {
            WaitDestroyForTransition = result;
          }

          break;
      }

      return base.TryAddAttribute(key, attr);
    }
  }
}
