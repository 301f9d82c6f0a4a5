/*
 * Adds nothing to LoopInstruction, so loop content searches treat it as a loop.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class CategoryInstruction : LoopInstruction
  {
  }
}
