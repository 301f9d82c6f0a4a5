/*
 * Adds nothing to ItemInstruction except accepting sub-element attributes.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class ItemTransitionInstruction : ItemInstruction
  {
    public override bool CanAttachSubElementAttributes()
    {
      return true;
    }
  }
}
