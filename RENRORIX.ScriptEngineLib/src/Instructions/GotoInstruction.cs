/*
 * Records the upper-cased name of the block to jump to and any qualification name. Every attribute
 * key is reported as accepted, and the base TryAddAttribute is never called.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class GotoInstruction : ScriptInstruction
  {
    public string BlockName;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          BlockName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;
      }
      return true;
    }
  }
}
