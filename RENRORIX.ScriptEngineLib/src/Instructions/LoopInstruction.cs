/*
 * Holds a loop of child instructions with raw count and duration text, plus a format identifier
 * and friendly name used to locate nested loops. GetContentIndices searches the loop tree depth
 * first. It decrements one shared counter at each loop whose identifier or friendly name matches,
 * and records the child positions that lead to the chosen match. GetInstruction follows such
 * positions back down to an instruction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RENRORIX.ScriptEngineLib.Instructions
{
  public class LoopInstruction : ContainerInstruction
  {
    public string Count;
    public string Duration;
    public bool CheckForOtherItems;
    public string FormatGuid;
    public string FriendlyName;

    public override bool TryAddAttribute(string key, Contracts.IScriptAttribute attr)
    {
      switch (key.ToUpper(CultureInfo.InvariantCulture))
      {
        case "COUNT":
          Count = attr.Value;
          break;
        case "DURATION":
          Duration = attr.Value;
          break;
        case "CHECKMOREITEMSONDONE":
          CheckForOtherItems = attr.bValue;
          break;
        case "FORMATGUID":
          FormatGuid = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "FRIENDLYNAME":
          FriendlyName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          break;
        case "QUALIFICATION":
          QualificationName = attr.Value.ToUpper(CultureInfo.InvariantCulture);
          return true;
      }
      // Every key is reported as accepted without calling the base.
      return true;
    }

    /// <summary>
    /// The counter sets how many matches to skip. With 1: if this loop matches (1 to 0) and the
    /// loop at child position 2 matches (0 to -1), the result is true and the stack holds 2. A null
    /// or empty name returns false at once.
    /// </summary>
    public bool GetContentIndices(string contentName, ref int contentMultiplesLeft, ref Stack<int> instructionIndices)
    {
      bool foundContent = (!string.IsNullOrEmpty(contentName));

      if (foundContent && !GetLocalIndices(contentName, ref contentMultiplesLeft, ref instructionIndices))
      {
        foundContent = GetChildIndices(contentName, ref contentMultiplesLeft, ref instructionIndices);
      }

      return foundContent;
    }

    protected bool GetLocalIndices(string contentName, ref int contentMultiplesLeft, ref Stack<int> instructionIndices)
    {
      if (String.Equals(contentName, FormatGuid, StringComparison.OrdinalIgnoreCase) ||
          String.Equals(contentName, FriendlyName, StringComparison.OrdinalIgnoreCase))
      {
        contentMultiplesLeft--;
      }

      // Success means the counter went below zero, not merely that a match was seen.
      return (contentMultiplesLeft < 0);
    }

    protected bool GetChildIndices(string contentName, ref int contentMultiplesLeft, ref Stack<int> instructionIndices)
    {
      var instructionIndex = 0;

      foreach (var scriptInstruction in ProceduralList)
      {
        var loopInstruction = scriptInstruction as LoopInstruction;
        if (null != loopInstruction)
        {
          // Pushed before recursing and popped on failure, so on success the stack holds just the
          // path, with the deepest position on top.
          instructionIndices.Push(instructionIndex);
          if (loopInstruction.GetContentIndices(contentName, ref contentMultiplesLeft, ref instructionIndices))
          {
            break;
          }
          instructionIndices.Pop();
        }
        // Counts every child, not just loops, so the indices match positions in ProceduralList.
        instructionIndex++;
      }

      return (contentMultiplesLeft < 0);
    }

    public ScriptInstruction GetInstruction(int[] indexArray, int startIndex)
    {
      ScriptInstruction instruction = null;
      // Positions run outermost first: {2, 0} gives child 0 of the loop at position 2. An
      // out-of-range position, or a non-loop before the last position, gives null.
      if (startIndex >= 0 && startIndex < indexArray.Length)
      {
        if (indexArray[startIndex] >= 0 && indexArray[startIndex] < ProceduralList.Count)
        {
          instruction = ProceduralList[indexArray[startIndex]];

          if (startIndex + 1 < indexArray.Length)
          {
            var loopInstruction = instruction as LoopInstruction;
            if (null != loopInstruction)
            {
              instruction = loopInstruction.GetInstruction(indexArray, startIndex + 1);
            }
            else
            {
              instruction = null;
            }
          }
        }
      }

      return instruction;
    }
  }
}
