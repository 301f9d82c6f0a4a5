/*
 * Records an upper-cased resource name and whether the engine should download the resource, and
 * reports that it accepts sub-element attributes.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  class ResourceInstruction : ScriptInstruction
  {
    public string ResourceName;
    public bool EngineDownloadResource;
    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          ResourceName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;

        case "ENGINEDOWNLOAD":
          {
            bool resourceDownload;
            // bool.TryParse accepts "true" or "false" in any case, with surrounding spaces. "yes"
            // or "1" fail and leave the flag as it was.
            if (bool.TryParse(attr.Value, out resourceDownload))
            {
              EngineDownloadResource = resourceDownload;
            }

          }
          // NAME and ENGINEDOWNLOAD still reach the base call.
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
