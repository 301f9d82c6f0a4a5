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

    GLOBAL = Global,
    // A trigger with a scope other than SCRIPT.
    Basic = Global,
    // Reaches the global events of every region of the script, but not the system.
    RPC = Script,
    LOCAL = Local,
    // A trigger without a scope, and an event received for its own screen.
    Action = Local,
    Screen = Local
  }
  public interface IScriptEventData
  {
    ScopeType Scope { get; }
    string Name { get; }
  }
}
