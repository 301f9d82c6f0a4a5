/*
 * Accepts every attribute key and stores none of them.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class RegionDoneInstruction : ScriptInstruction
  {
    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      return true;
    }
  }
}
