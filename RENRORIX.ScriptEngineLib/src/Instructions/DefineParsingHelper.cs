/*
 * Captures a DEFINENAME attribute, upper-cased, and passes every other key to the base
 * TryAddAttribute.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class DefineParsingHelper : ScriptInstruction
  {
    public string DefineName;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "DEFINENAME":
          DefineName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          // Returns early so the base never sees this key.
          return true;
      }
      return base.TryAddAttribute(key, attr);
    }
  }
}
