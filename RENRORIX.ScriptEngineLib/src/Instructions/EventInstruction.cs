/*
 * Describes an event binding: its name, the block to run, a priority, a trigger type and whether
 * its scope is global. TryAddAttribute fills these from attributes, clamping the priority and
 * reducing the trigger type to Edge or Threshold. Description prints them on one line, followed by
 * any variables.
 */
using System;
using System.Globalization;
using System.Text;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class EventInstruction : ScriptInstruction
  {
    public enum TriggerType
    {
      Edge,

      Threshold
    }
    public const int MinimumEventPriority = 255;
    public string EventName;
    /// <summary>
    /// Defaults to 255 and stays within 0 to 255 after any PRIORITY attribute.
    /// </summary>
    public int Priority = MinimumEventPriority;
    public TriggerType TrigType = TriggerType.Threshold;
    public bool GlobalScope = false;
    public string BlockName;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          EventName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "SCOPE":
          // Only a case-insensitive "GLOBAL" sets this; any other value leaves an earlier true in
          // place.
          if (!string.IsNullOrEmpty(attr.Value) && string.Equals(attr.Value, "GLOBAL", StringComparison.OrdinalIgnoreCase))
          {
            GlobalScope = true;
          }
          break;
        case "SCRIPTBLOCKNAME":
          BlockName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "PRIORITY":
          Priority = attr.lValue;
          // Out-of-range values are not clamped to the nearer bound: both -1 and 300 become 255.
          if (Priority < 0 || Priority > MinimumEventPriority)
          {
            Priority = MinimumEventPriority;
          }
          break;
        case "TRIGGERTYPE":
          // Any value other than "EDGE" after upper-casing, including an empty one, gives
          // Threshold.
          if (!"EDGE".Equals(attr.Value.ToUpper()))
          {
            TrigType = TriggerType.Threshold;
            break;
          }
          TrigType = TriggerType.Edge;
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;
      }
      return true;
    }

    public override void Description(StringBuilder builder, string lineStart)
    {
      builder.AppendFormat("{5}{0}: \"{1}\" Run block: \"{2}\" Priority: {3}  Trigger: {4}\n",
        GetType().Name, EventName, BlockName, Priority, TrigType, lineStart);
      if (null != Variables)
      {
        builder.Append(lineStart + "  ");
        VariablesString(builder);
      }
    }
  }
}
