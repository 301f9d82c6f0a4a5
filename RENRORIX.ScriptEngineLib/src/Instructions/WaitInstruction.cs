/*
 * Describes a wait: for a duration, for a named object reaching a state, or both. TryAddAttribute
 * maps the INCIDENT text to a WaitObjectType and keeps DURATION as raw text. SetWait and
 * SetWaitOnParent set these fields directly. Description prints whichever of the two are present.
 */
using System;
using System.Globalization;
using System.Text;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class WaitInstruction : ScriptInstruction
  {
    public enum WaitObjectType
    {
      Unknown = 0,

      Item = 1,

      Region = 2,

      QualifiedRegion = 3,

      ParentRegion = 4,

      ItemTransition = 5,

      RegionTransition = 6
    }
    public string WaitObjectName;
    public string Duration;
    /// <summary>
    /// Unknown, the default zero value, also tells Description that no wait object applies.
    /// </summary>
    public WaitObjectType WaitType;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "NAME":
          WaitObjectName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "INCIDENT":
          // The value is trimmed and upper-cased first, so " onItemDone " gives Item. Any unlisted
          // text gives Unknown, even replacing an earlier known type.
          switch (attr.Value.ToUpper().Trim())
          {
            case "ONITEMDONE":
              WaitType = WaitObjectType.Item;
              break;
            case "ONREGIONDONE":
              WaitType = WaitObjectType.Region;
              break;
            case "ONQUALIFIEDREGIONDONE":
              WaitType = WaitObjectType.QualifiedRegion;
              break;
            case "ONPARENTRUNNING":
              WaitType = WaitObjectType.ParentRegion;
              break;
            case "ONITEMTRANSITIONDONE":
              WaitType = WaitObjectType.ItemTransition;
              break;
            case "ONREGIONTRANSITIONDONE":
              WaitType = WaitObjectType.RegionTransition;
              break;
            default:
              WaitType = WaitObjectType.Unknown;
              break;
          }
          break;
        case "DURATION":
          // Kept as given, not upper-cased.
          Duration = attr.Value;
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;
      }
      // Every key is reported as accepted without calling the base.
      return true;
    }

    public override void Description(StringBuilder builder, string lineStart)
    {
      // With neither a duration nor a known type, no header line is written, but variables still
      // are.
      if (null != Duration && (WaitType != WaitObjectType.Unknown))
      {
        builder.AppendFormat("{0}{1}: Duration: {2}, Wait Type {3}, Wait Object: \"{4}\"\n",
          lineStart, GetType().Name, Duration, WaitType, WaitObjectName);
      }
      else if (null != Duration)
      {
        builder.AppendFormat("{0}{1}: Duration: {2}\n", lineStart, GetType().Name, Duration);
      }
      else if (WaitType != WaitObjectType.Unknown)
      {
        builder.AppendFormat("{0}{1}: Wait Type {2}, Wait Object: \"{3}\"\n",
          lineStart, GetType().Name, WaitType, WaitObjectName);
      }

      if (null != Variables)
      {
        builder.Append(lineStart + "  ");
        VariablesString(builder);
      }
    }

    public void SetWait(string duration)
    {
      // Leaves WaitType as it is, so an earlier incident still applies.
      Duration = duration;
    }

    public void SetWaitOnParent(string duration)
    {
      // Sets both fields, overriding any earlier type and duration.
      WaitType = WaitObjectType.ParentRegion;
      Duration = duration;
    }

    public override bool CanAttachSubElementAttributes()
    {
      return true;
    }
  }
}
