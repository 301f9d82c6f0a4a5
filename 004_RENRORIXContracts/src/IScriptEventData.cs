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
<<<<<<< HEAD

    GLOBAL = Global,
    // A trigger with a scope other than SCRIPT.
    Basic = Global,
    // Reaches the global events of every region of the script, but not the system.
    RPC = Script,
    LOCAL = Local,
    // A trigger without a scope, and an event received for its own screen.
=======
    // Names used by the script engine and its items. RPC events reach the regions' global events
    // like Script ones; Action (a TRIGGEREVENT without SCOPE) and Screen stay with the raising
    // region; Basic (a TRIGGEREVENT with another SCOPE) is global.
    GLOBAL = Global,
    LOCAL = Local,
    RPC = Script,
    Basic = Global,
>>>>>>> part-017
    Action = Local,
    Screen = Local
  }
  public interface IScriptEventData
  {
    ScopeType Scope { get; }
    string Name { get; }
  }
}
