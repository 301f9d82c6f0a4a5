/*
 * Collects only FontInstruction children; AddInstruction drops any other instruction without
 * reporting it.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class FontSetParsingHelper : ContainerInstruction
  {
    public override void AddInstruction(ScriptInstruction instruction)
    {
      var font = instruction as FontInstruction;
      if (null != font)
      {
        base.AddInstruction(instruction);
      }
    }
  }
}
