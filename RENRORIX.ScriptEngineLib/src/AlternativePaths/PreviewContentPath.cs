/*
 * Runs a preview of an action stack for a region. Initialize stores the region and stack and sets
 * the stack's function to Preview. Each Step then advances that stack in bursts until it stops
 * reporting ScriptReady. GetContentItem returns the stack's first controlled content item, and
 * Dispose resets and releases the stack.
 */
using System;

using RENRORIX.Contracts;

using RENRORIX.ScriptEngineLib.StatementStacks;

namespace RENRORIX.ScriptEngineLib.AlternativePaths
{
  public class PreviewContentPath : IAlternativeActionPathWrapper
  {
    /// <summary>
    /// Time limit for the Initialized state, measured from _StartTime, which is set when the object
    /// is constructed.
    /// </summary>
    protected const double MaxWaitForNextItemTime = 1000.0; // 1000 msecs.
    protected DateTime _StartTime = DateTime.UtcNow;

    #region PreviewPathState Enumeration
    private enum PreviewPathState
    {
      Unknown = 0,
      Initialized,
      WaitingOnDone,
    }
    #endregion

    #region Properties

    public ActionStack RunningStack { get; protected set; }

    public RegionStack RgnStack { get; protected set; }
    public string ShelfName { get; protected set; }

    #endregion

    #region Construction
    public PreviewContentPath()
    {
    }
    #endregion

    #region IAlternativeActionPathWrapper Overrides

    private PreviewPathState _State;

    public void Initialize(RegionStack region, ActionStack stackCollection)
    {
      RgnStack = region;
      RunningStack = stackCollection;
      // Initialize goes straight to WaitingOnDone, so the first Step call already processes the
      // stack.
      _State = PreviewPathState.WaitingOnDone;
      if (RunningStack != null)
        RunningStack.Function = ActionStack.StackCollectionFunction.Preview;
    }
    public ScriptRunResults Step()
    {
      ScriptRunResults rc = ScriptRunResults.ScriptReady;
      switch (_State)
      {
        case PreviewPathState.Initialized:
          // Before one second has passed since construction, Step returns ScriptReady; after that
          // it returns ScriptEnd.
          if ((DateTime.UtcNow - _StartTime).TotalMilliseconds > MaxWaitForNextItemTime)
            rc = ScriptRunResults.ScriptEnd;
          break;
        case PreviewPathState.WaitingOnDone:
          rc = ProcessRunningStack();
          break;
        default:
          rc = ScriptRunResults.ScriptEnd;
          break;
      }
      return rc;
    }
    public ScriptRunResults ProcessRunningStack()
    {
      // Because the do-while tests max_ctr-- > 0 after the body, one call makes up to 21 stack
      // steps (the counter runs from 20 down to 0). It stops early on any result other than
      // ScriptReady and returns that result; a null stack gives ScriptEnd.
      int max_ctr = 20;
      ScriptRunResults rc = ScriptRunResults.ScriptEnd;
      if (RunningStack != null)
        do
        {
          rc = RunningStack.Step();
          if (ScriptRunResults.ScriptReady != rc)
            break;
        } while (max_ctr-- > 0);
      return rc;
    }
    public void Dispose()
    {
      try
      {
        // If Reset throws, the exception is swallowed and the reference is still cleared.
        if (RunningStack != null) RunningStack.Reset();
        RunningStack = null;
      }
      catch (Exception)
      {
        RunningStack = null;
      }
    }
    public void SetDetails(string shelfName)
    {
      ShelfName = shelfName;
    }

    public IContentItem GetContentItem()
    {
      IContentItem rc = null;
      if (RunningStack != null)
        rc = RunningStack.GetFirstControlledContentItem();
      return rc;
    }
    #endregion
  }
}
