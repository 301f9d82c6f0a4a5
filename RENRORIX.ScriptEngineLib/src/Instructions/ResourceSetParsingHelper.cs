/*
 * Collects only ResourceInstruction children; every other instruction passed to AddInstruction is
 * dropped without notice.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class ResourceSetParsingHelper : ContainerInstruction
  {
    public override void AddInstruction(ScriptInstruction instruction)
    {
      var resource = instruction as ResourceInstruction;
      if (null != resource)
      {
        base.AddInstruction(instruction);
      }
    }
  }
}
