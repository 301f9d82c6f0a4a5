/*
 * Represents a named script block that holds child instructions, and classifies it by name when
 * the NAME attribute arrives. TryAddAttribute upper-cases the name and picks a BlockReason from
 * it. Description writes the block header, then each child's description one indent deeper, then
 * any variables.
 */
using System;
using System.Globalization;
using System.Text;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class BlockInstruction : ContainerInstruction
  {
    public string BlockName;

    /// <summary>
    /// Stays Normal until a NAME attribute is seen.
    /// </summary>
    public BlockReason BlockType = BlockReason.Normal;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          // The checks below compare the upper-cased value exactly, so "construct" and "Construct"
          // both give Constructor. Any other name, such as "INIT", resets the type to Normal.
          BlockName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          if ("CONSTRUCT".Equals(BlockName))
          {
            BlockType = BlockReason.Constructor;
          }
          else if ("MAIN".Equals(BlockName))
          {
            BlockType = BlockReason.Main;
          }
          else if ("ERROR".Equals(BlockName))
          {
            BlockType = BlockReason.Error;
          }
          else
          {
            BlockType = BlockReason.Normal;
          }
          // NAME goes on to the base call after the switch, while QUALIFICATION returns before it.
          break;

        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;
      }
      return base.TryAddAttribute(key, attr);
    }

    public override string ToString()
    {
      return String.Format("ScriptBlock {0}:  Collection has {1} items.", BlockName, ProceduralList.Count);
    }

    public override void Description(StringBuilder builder, string lineStart)
    {
      builder.AppendFormat("{0}ScriptBlock {1}:  Collection has {2} items.\n", lineStart, BlockName, ProceduralList.Count);
      lineStart += IndentString;
      foreach (var instruction in ProceduralList)
      {
        instruction.Description(builder, lineStart);
      }
      if (null != Variables)
      {
        builder.Append(lineStart + "  ");
        VariablesString(builder);
      }
    }

    public enum BlockReason
    {
      Constructor = 0,

      Main = 1,

      Error = 2,

      Normal = 3
    }
  }
}
