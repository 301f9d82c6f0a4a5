/*
 * Collects only EventInstruction children; anything else passed to AddInstruction is silently
 * discarded.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class EventSetParsingHelper : ContainerInstruction
  {
    public override void AddInstruction(ScriptInstruction instruction)
    {
      var e = instruction as EventInstruction;
      if (null != e)
      {
        base.AddInstruction(instruction);
      }
    }
  }
}
