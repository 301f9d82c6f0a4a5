/*
 * Records the upper-cased name of the block to call and any qualification name, and describes
 * itself as one line followed by any variables.
 */
using System;
using System.Globalization;
using System.Text;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class CallInstruction : ScriptInstruction
  {
    public string BlockName;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          BlockName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;
      }
      // Every key, known or not, is reported as accepted, and the base TryAddAttribute is never
      // consulted.
      return true;
    }

    public override string ToString()
    {
      return String.Format("Call ScriptBlock {0}", BlockName);
    }

    public override void Description(StringBuilder builder, string lineStart)
    {
      builder.AppendFormat("{0}Call ScriptBlock {1}\n", lineStart, BlockName);
      if (null != Variables)
      {
        // Variables go on their own line, set apart by line breaks before and after.
        builder.Append("\n" + lineStart + "  ");
        VariablesString(builder);
        builder.Append("\n");
      }
    }
  }
}
