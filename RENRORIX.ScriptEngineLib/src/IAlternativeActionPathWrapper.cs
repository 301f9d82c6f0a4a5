/*
 * Defines the result codes returned by the engine's stepping methods, and the contract for
 * alternative action paths: initialize them with a region and a stack, step them repeatedly, then
 * dispose them.
 */
using RENRORIX.ScriptEngineLib.StatementStacks;

namespace RENRORIX.ScriptEngineLib
{
  public enum ScriptRunResults
  {
    ScriptNotLoaded = -1,
    ScriptReady = 0,
    ScriptWaiting = 0x02,
    ScriptMajorError = -0x03,
    ScriptEnd = 0xff,
    // Names used by the hosts of the engine.
    ScriptNextBlock = ScriptReady,
    Running = ScriptWaiting,
    ParseError = ScriptNotLoaded,
    IllegalOperation = ScriptMajorError,
    DeletedResourceError = ScriptMajorError,
    EndOfScript = ScriptEnd,
    ScriptReset = ScriptEnd
  }
}

namespace RENRORIX.ScriptEngineLib.AlternativePaths
{
  public interface IAlternativeActionPathWrapper : System.IDisposable
  {
    void Initialize(RegionStack region, ActionStack stackCollection);
    ScriptRunResults Step();
  }
}
