/*
 * Returned by InstructionFactory for any unrecognised keyword; it adds no members.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class UnknownInstruction : ScriptInstruction
  {
  }
}
