/*
 * Maps an instruction keyword to a new instance of the matching ScriptInstruction subclass and
 * stamps it with the given line number. Each call creates a fresh object, so calls share no state.
 * A null or empty name returns null, while any unrecognised keyword still yields an
 * UnknownInstruction.
 */
namespace RENRORIX.ScriptEngineLib.Instructions
{
  internal static class InstructionFactory
  {
    /// <summary>
    /// lineNumber is handed to SetLineNumber unchanged; no range is checked here.
    /// </summary>
    internal static ScriptInstruction CreateInstruction(string instructionName, int lineNumber)
    {
      if (string.IsNullOrEmpty(instructionName))
      {
        // This result carries no line number, so callers must check for null. A whitespace name
        // such as " " is not empty and falls through to UnknownInstruction.
        return null;
      }

      ScriptInstruction si;
      // Matching ignores case. For example, "loop", "Loop" and "LOOP" all give a LoopInstruction.
      // ToUpperInvariant here ignores the current culture.
      switch (instructionName.ToUpperInvariant())
      {
        case "CREATEITEM":
          si = new ItemCreateInstruction();
          break;
        case "ALTERITEM":
          si = new ItemAlterInstruction();
          break;
        case "DESTROYITEM":
          si = new ItemDestroyInstruction();
          break;
        case "TRANSITIONITEM":
          si = new ItemTransitionInstruction();
          break;
        case "CREATEREGION":
          si = new RegionCreateInstruction();
          break;
        case "ALTERREGION":
          si = new RegionAlterInstruction();
          break;
        case "DESTROYREGION":
          si = new RegionDestroyInstruction();
          break;
        case "TRANSITIONREGION":
          si = new RegionTransitionInstruction();
          break;
        case "REGION":
          si = new RegionBlockInstruction();
          break;
        case "WAIT":
          si = new WaitInstruction();
          break;
        case "SCRIPTBLOCK":
          si = new BlockInstruction();
          break;
        case "LOOP":
          si = new LoopInstruction();
          break;
        case "CALL":
          si = new CallInstruction();
          break;
        case "GOTO":
          si = new GotoInstruction();
          break;
        case "RESOURCE":
          si = new ResourceInstruction();
          break;
        case "FONT":
          si = new FontInstruction();
          break;
        case "TRIGGEREVENT":
          si = new TriggerInstruction();
          break;
        case "REGIONDONE":
          si = new RegionDoneInstruction();
          break;
        case "EVENT":
          si = new EventInstruction();
          break;
        case "CATEGORY":
          si = new CategoryInstruction();
          break;
        // EVENTSBLOCK, RESOURCESBLOCK, FONTSBLOCK and DEFINITIONSBLOCK produce helpers whose
        // AddInstruction keeps only one child type. SCRIPTBLOCKS differs from SCRIPTBLOCK by one
        // letter and gives a different class.
        case "EVENTSBLOCK":
          si = new EventSetParsingHelper();
          break;
        case "SCRIPTBLOCKS":
          si = new BlockSetParsingHelper();
          break;
        case "RESOURCESBLOCK":
          si = new ResourceSetParsingHelper();
          break;
        case "FONTSBLOCK":
          si = new FontSetParsingHelper();
          break;
        case "DEFINITIONSBLOCK":
          si = new DefineSetParsingHelper();
          break;
        case "DEFINE":
          si = new DefineParsingHelper();
          break;
        default:
          // An unmatched name such as "PAUSE" still produces an object, so a misspelt keyword
          // yields an UnknownInstruction rather than null.
          si = new UnknownInstruction();
          break;
      }
      
      si?.SetLineNumber(lineNumber);

      return si;
    }
  }
}
