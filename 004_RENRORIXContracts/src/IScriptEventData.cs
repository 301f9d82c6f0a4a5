namespace RENRORIX.Contracts
{
  /// <summary>
  /// Scope a script variable or event belongs to.
  /// </summary>
  public enum ScopeType
  {
    Global,
    Script,
    Local
  }
  public interface IScriptEventData
  {
    ScopeType Scope { get; }
    string Name { get; }
  }
}
