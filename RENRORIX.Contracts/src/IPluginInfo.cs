namespace RENRORIX.Contracts
{
  /// <summary>
  /// Describes a plugin assembly and whether it is enabled, loaded and present on disk.
  /// </summary>
  public interface IPluginInfo
  {
    string Description { set; get; }

    string FriendlyName { set; get; }

    string DLLName { set; get; }

    bool Enabled { set; get; }

    bool Loaded { set; get; }

    bool FileExists { set; get; }

    bool ShowInMenu { set; get; }

    /// <summary>
    /// Game interface created from the plugin once it is loaded.
    /// </summary>
    IMCPGameInterface GameInterface { get; set; }
  }
}
