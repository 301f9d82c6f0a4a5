/*
 * Records the upper-cased name and scope of an event to trigger, plus any qualification name.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class TriggerInstruction : ScriptInstruction
  {
    public string EventName;
    public string Scope;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          EventName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "SCOPE":
          Scope = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;
      }
      // Every key, unknown ones included, is reported as accepted, and the base TryAddAttribute is
      // never called.
      return true;
    }
  }
}
