/*
 * Defines a container that accepts only block instructions, silently dropping null and every other
 * instruction passed to AddInstruction.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
    public class BlockSetParsingHelper : ContainerInstruction
    {
        public override void AddInstruction(ScriptInstruction instruction)
        {
            if (null != instruction && instruction is BlockInstruction)
            {
                base.AddInstruction(instruction);
            }
        }
    }
}
