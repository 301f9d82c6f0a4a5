/*
 * Runs a transition-out for one content item before it is destroyed. SetDetails has to be called
 * before Initialize, because Initialize enters the Initialized state only when an item is already
 * set; otherwise Step ends at once. Initialize builds a new running stack on the region that holds
 * a single wait instruction tied to the item. Calling GetItemNeedTransition hands out the item and
 * switches Step to stepping that stack. Dispose resets both stacks and disposes either the region
 * or the item.
 */
using System;
using RENRORIX.Contracts;

using RENRORIX.ScriptEngineLib.StatementStacks;
using RENRORIX.ScriptEngineLib.Instructions;

namespace RENRORIX.ScriptEngineLib.AlternativePaths
{
  public class TransitionOutDestroyPath : IAlternativeActionPathWrapper
  {
    #region TransitionPathState Enumeration
    private enum TransitionPathState
    {
      Unknown = 0,
      Initialized,
      WaitingOnTransitionDone,
    }
    #endregion

    #region Fields
    protected ActionStack _StackCollection = null;
    protected ActionStack _RunningStack = null;
    protected const double MaxWaitForNextItemTime = 1000.0; // 1000 msecs.
    protected DateTime _StartTime = DateTime.UtcNow;

    protected IContentItem _Item;
    protected RegionStack _RegionTransOut;
    #endregion

    #region Properties

    public RegionStack RgnStack { get; protected set; }

    #endregion

    #region Construction
    public TransitionOutDestroyPath()
    {
    }
    #endregion

    #region IAlternativeActionPathWrapper Overrides

    TransitionPathState _State;

    public void Initialize(RegionStack region, ActionStack stackCollection)
    {
      RgnStack = region;
      if (null != _Item)
      {
        _State = TransitionPathState.Initialized;
      }
      else
      {
        _State = TransitionPathState.Unknown;
      }
      _StackCollection = stackCollection;
      // The running stack is always new and separate from the stack passed in, and both are given
      // the TransitionOut function.
      _RunningStack = new ActionStack(RgnStack);
      if (null != _StackCollection) _StackCollection.Function = ActionStack.StackCollectionFunction.TransitionOut;
      _RunningStack.Function = ActionStack.StackCollectionFunction.TransitionOut;
      AddWaitItemStack();
    }
    protected void AddWaitItemStack()
    {
      // The wait is 10000 ms, passed to SetWait as the string "10000".
      int max_wait_in_msecs = 10000;
      string duration = max_wait_in_msecs.ToString();
      WaitInstruction wi = new WaitInstruction();
      wi.SetWait(duration);
      ScriptWaitStack sws = _RunningStack.Add(null, wi) as ScriptWaitStack;
      // Only when Add returns a ScriptWaitStack is that stack told to bypass normal parsing and
      // use _Item.
      if (null != sws)
        sws.BypassNormalParsingForItemTransition(_Item);
    }
    public ScriptRunResults Step()
    {
      ScriptRunResults rc = ScriptRunResults.ScriptReady;
      switch (_State)
      {
        case TransitionPathState.Initialized:
          // Until the item is taken, Step returns ScriptReady for up to 1000 ms after construction
          // and then ScriptEnd.
          if ((DateTime.UtcNow - _StartTime).TotalMilliseconds > MaxWaitForNextItemTime)
            rc = ScriptRunResults.ScriptEnd;
          break;
        case TransitionPathState.WaitingOnTransitionDone:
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
      // The post-decrement do-while allows up to 6 steps per call (the counter runs from 5 down to
      // 0) and stops at the first result that is not ScriptReady. It relies on the _RunningStack
      // that Initialize created.
      int max_ctr = 5;
      ScriptRunResults rc;
      do
      {
        rc = _RunningStack.Step();
        if (ScriptRunResults.ScriptReady != rc)
          break;
      } while (max_ctr-- > 0);
      return rc;
    }
    public void Dispose()
    {
      try
      {
        if (null != _StackCollection) _StackCollection.Reset();
        _StackCollection = null;
        if (null != _RunningStack) _RunningStack.Reset();
        _RunningStack = null;
        // When a region was set, _Item is that region's ParentPanel, so here the region is
        // disposed and _Item is only cleared, not disposed separately.
        if (null != _RegionTransOut)
        {
          _RegionTransOut.Dispose();
          _RegionTransOut = null;
          _Item = null;
        }
        if (null != _Item)
        {
          _Item.Dispose();
          _Item = null;
        }
      }
      catch (Exception)
      {
        _StackCollection = null;
        _RunningStack = null;
      }
    }

    public void SetDetails(IContentItem contentItem)
    {
      // Clears any region from an earlier call, so Dispose disposes this item itself.
      _RegionTransOut = null;
      _Item = contentItem;
    }
    public void SetDetails(RegionStack rgn)
    {
      _RegionTransOut = rgn;
      _Item = rgn.ParentPanel;
    }

    public IContentItem GetItemNeedTransition()
    {
      IContentItem rc = null;
      // The item is handed out only once. The first call in the Initialized state switches to
      // WaitingOnTransitionDone and restarts the timer; every later call returns null.
      if (_State == TransitionPathState.Initialized)
      {
        _State = TransitionPathState.WaitingOnTransitionDone;
        _StartTime = DateTime.UtcNow;
        rc = _Item;
      }
      return rc;
    }
    #endregion
  }
}
