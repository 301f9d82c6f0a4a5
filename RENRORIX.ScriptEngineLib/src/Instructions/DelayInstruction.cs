/*
 * Declares no members; all its behavior comes from ScriptInstruction.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class DelayInstruction : ScriptInstruction
  {
  }
}
