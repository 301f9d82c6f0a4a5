/*
 * Adds nothing to RegionInstruction except accepting sub-element attributes.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class RegionAlterInstruction : RegionInstruction
  {
    public override bool CanAttachSubElementAttributes()
    {
      return true;
    }
  }
}
