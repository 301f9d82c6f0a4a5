namespace RENRORIX.Contracts
{
  /// <summary>
  /// Script command addressed to a list of regions and a template index.
  /// </summary>
  public interface IScriptEngineCommand
  {
    string[] RegionList { get; set; }
    int TemplateIndex { get; set; }

    void Process();
    /// <summary>
    /// Builds the part of this command that applies from the given region index onward.
    /// </summary>
    IScriptEngineCommand GetPartialCommand(int regionIndexCurrentLookup);
  }
}
