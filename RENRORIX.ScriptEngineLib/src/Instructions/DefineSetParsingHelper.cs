/*
 * Collects only DefineParsingHelper children; any other instruction passed to AddInstruction is
 * dropped without error.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class DefineSetParsingHelper : ContainerInstruction
  {
    public override void AddInstruction(ScriptInstruction instruction)
    {
      var define = instruction as DefineParsingHelper;
      if (null != define)
      {
        base.AddInstruction(instruction);
      }
    }
  }
}
