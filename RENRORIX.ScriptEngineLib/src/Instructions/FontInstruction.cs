/*
 * Stores a font's family, weight, style and stretch from attributes, each upper-cased, and reports
 * that it accepts sub-element attributes.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class FontInstruction : ScriptInstruction
  {
    /// <summary>
    /// Null until a FONT attribute arrives.
    /// </summary>
    public string Family;
    public string Weight;
    public string Style;
    public string Stretch;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "FONT":
          Family = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "FONTWEIGHT":
          Weight = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "FONTSTYLE":
          Style = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "FONTSTRETCH":
          Stretch = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
      }

      // Every key, including the four font keys already stored above, is also handed to the base,
      // whose result is returned.
      return base.TryAddAttribute(key, attr);
    }

    public override bool CanAttachSubElementAttributes()
    {
      return true;
    }
  }
}
