/*
 * Base for item instructions: stores the upper-cased name and friendly name, records any
 * qualification name, and forwards every other key to ScriptInstruction.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class ItemInstruction : ScriptInstruction
  {
    /// <summary>
    /// Starts as an empty string, not null, when no NAME attribute is given.
    /// </summary>
    public string Name = string.Empty;

    public string FriendlyName = string.Empty;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          Name = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "FRIENDLYNAME":
          FriendlyName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;
      }
      return base.TryAddAttribute(key, attr);
    }
  }
}
