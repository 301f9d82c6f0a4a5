/*
 * Describes a region block with a name, a format identifier, a friendly name and a kind chosen by
 * PANELTYPE. The Template and Playlist properties are derived from that kind and are never set
 * directly.
 */
using System;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class RegionBlockInstruction : ScriptInstruction
  {
    public enum ScriptRegionType
    {
      Playlist = 1,

      Template = 2,

      Region = 3
    }
    public string Name = string.Empty;
    public string FormatGuid;
    public string FriendlyName;
    /// <summary>
    /// Region is both the default and the result of any unrecognised PANELTYPE.
    /// </summary>
    public ScriptRegionType RegionType = ScriptRegionType.Region;

    public bool Template
    {
      get { return RegionType == ScriptRegionType.Template; }
    }

    public bool Playlist
    {
      get { return RegionType == ScriptRegionType.Playlist; }
    }

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          Name = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "FORMATGUID":
          FormatGuid = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "FRIENDLYNAME":
          FriendlyName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "PANELTYPE":
          // For example, "playlist" gives Playlist, while "grid" or an empty value gives Region.
          switch (attr.Value.ToUpper())
          {
            case "PLAYLIST":
              RegionType = ScriptRegionType.Playlist;
              break;
            case "TEMPLATE":
              RegionType = ScriptRegionType.Template;
              break;
            default:
              RegionType = ScriptRegionType.Region;
              break;
          }
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          // Returns before the base call, so QUALIFICATION is not passed on; every other key,
          // including those stored above, is.
          return true;
      }
      return base.TryAddAttribute(key, attr);
    }
  }
}
