namespace RENRORIX.Contracts
{
  /// <summary>
  /// Scope a script variable or event belongs to.
  /// </summary>
  public enum ScopeType
  {
    Global,
    Script,
    Local,
    // Names used by the script engine and its items. RPC events reach the regions' global events
    // like Script ones; Action (a TRIGGEREVENT without SCOPE) and Screen stay with the raising
    // region; Basic (a TRIGGEREVENT with another SCOPE) is global.
    GLOBAL = Global,
    LOCAL = Local,
    RPC = Script,
    Basic = Global,
    Action = Local,
    Screen = Local
  }
  public interface IScriptEventData
  {
    ScopeType Scope { get; }
    string Name { get; }
  }
}
