/*
 * Base for instructions that own an ordered list of children. AddInstruction appends to
 * ProceduralList, and subclasses may filter what they accept. Description recurses into each child
 * with a deeper indent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public abstract class ContainerInstruction : ScriptInstruction
  {
    /// <summary>
    /// Children in the order added; loop index lookups count positions in this list.
    /// </summary>
    public List<ScriptInstruction> ProceduralList = new List<ScriptInstruction>();

    protected ContainerInstruction()
    {
    }

    public virtual void AddInstruction(ScriptInstruction instruction)
    {
      ProceduralList.Add(instruction);
    }

    public override bool CanAttachSubInstructions()
    {
      return true;
    }

    public ScriptInstruction FirstInstruction()
    {
      // Returns null rather than throwing when the list is empty.
      ScriptInstruction instruction = null;
      if (ProceduralList.Any())
      {
        instruction = ProceduralList[0];
      }
      return instruction;
    }

    public override string ToString()
    {
      return string.Format("{0}:  Collection has {1} items.", GetType().Name, ProceduralList.Count);
    }

    public override void Description(StringBuilder builder, string lineStart)
    {
      builder.AppendFormat("{0}{1}:  Collection has {2} items.\n", lineStart, GetType().Name, ProceduralList.Count);
      lineStart += IndentString;
      foreach (var instruction in ProceduralList)
      {
        // Each child description starts after a line break.
        builder.Append("\n");
        instruction.Description(builder, lineStart);
      }
      if (null != Variables)
      {
        builder.Append(lineStart + "  ");
        VariablesString(builder);
      }
    }
  }
}
