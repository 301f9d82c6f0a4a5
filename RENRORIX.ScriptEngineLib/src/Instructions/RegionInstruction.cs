/*
 * Base for region instructions: stores the upper-cased NAME, records a qualification name and
 * returns true for it, and forwards every other key to ScriptInstruction.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class RegionInstruction : ScriptInstruction
  {
    /// <summary>
    /// Starts empty, not null.
    /// </summary>
    public string Name = string.Empty;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          Name = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;
      }
      return base.TryAddAttribute(key, attr);
    }
  }
}
