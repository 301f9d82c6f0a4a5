using ContentManager.DataModel;

namespace AlvoNo
{
  #region Using Directives

  using System;

  #endregion Using Directives

  /// <summary>
  /// Tracks how an advertisement is paginated when shared.
  /// </summary>
  public class AutoPaginationData
  {
    #region Fields (5) 

    private LiveDataReceiverComponent _LiveDataParent;

    /// <summary>
    /// Set by the pagination update path. Two cases: after an AdvancePaginationData call, a wrap
    /// back to 0 clears FirstRun; otherwise, during the first run, any forward step past 0 restarts
    /// the parent's page timer. Either way UpdateFieldIndex is then forced back to the stored index
    /// and _Advanced is cleared.
    /// </summary>
    public int CurrentFieldIndex
    {
      get
      {
        return _CurrentFieldIndex;
      }
      set
      {
        // Only a wrap to 0 that follows an advance counts as a completed loop. Setting 0 while at
        // 0 also matches, since value <= current holds.
        if (_Advanced && value <= _CurrentFieldIndex && value == 0)
        {
          FirstRun = false;
        }
        else if (value > _CurrentFieldIndex && value > 0 && FirstRun)
        {
          _LiveDataParent.ResetPageTimer();
        }
        _CurrentFieldIndex = value;
        // This overwrites any look-ahead value that AdvancePaginationData wrote, so the outside
        // view returns to the real index on every set.
        UpdateFieldIndex = _CurrentFieldIndex;
        _Advanced = false;
      }
    }

    /// <summary>
    /// This is the last event that the data was associated with.  It's use is
    /// to determine if the event has changed so we know when to reset the
    /// pagination data.
    /// </summary>
    private ContentManager.DataModel.Event _LastEvent;
    
    /// <summary>
    /// same as CurrentFieldIndex but is used for external access so to not tamper with
    /// synchronization
    /// </summary>
    public int UpdateFieldIndex;

    /// <summary>
    /// _CurrentFieldIndex is set within UpdatePagination() that is called from game screen's Update().
    /// Draw() is called directly after (special CrossPlatformGame::Draw() was changed to allow a pause between
    /// Update() and Draw()), therefore it is the next "frame" in time, meaning that the next displayed field is
    /// actually correct as constructed. Since I am external to the update process, I am in sync one frame behind
    /// so my current index has already been advanced. Therefore I don't need to prematurely advance it.
    /// However, I do need to make sure that I don't get out of sync with the game, which can happen if the game
    /// goes undrawn for more than one frame. To do this, I need to keep track of a special situation - either
    /// the running zalvatro player has not gone through an entire loop (my current 0 == its current 0), which is the
    /// problem situation, or I have two more zeroes in succession, meaning the last two were a problem where the
    /// external controller missed 2 frames in a row (it shouldn't since differences are in the millisecond timing,
    /// where even a screenshot takes what appears to be at least 50 milliseconds capture-side), but in any case,
    /// the second situation is a big problem, because there is no way to determine future running state, due to
    /// the first half of the loop not being captured, so we bail and restart the capture when that happens.
    /// This way, I know that I am one frame behind, but I am more or less still in sync for the most part.
    /// </summary>
    private bool _Advanced;

    /// <summary>
    /// This is the current field index. _CurrentFieldIndex is set within 
    /// UpdatePagination() that is called from game screen's Update(). 
    /// Draw() is called directly after (special CrossPlatformGame::Draw() was 
    /// changed to allow a pause between Update() and Draw()), therefore it is 
    /// the next "frame" in time, meaning that the next displayed field is 
    /// actually correct as constructed.  Since I am external to the update
    /// process, I am in sync one frame behind so my current index has already
    /// been advanced.  Therefore I don't need to prematurely advance it.
    /// However, I do need to make sure that I don't get out of sync with the
    /// game, which can happen if the game goes undrawn for more than one frame.
    /// To do this, I need to keep track of a special situation - either the
    /// controller software has not gone through an entire loop (my current 0 ==
    /// its current 0), which is the problem situation, or I have two more
    /// zeroes in succession, meaning the last two were a problem where the
    /// external controller missed 2 frames in a row (it shouldn't since
    /// differences are in the millisecond timing, where even a screenshot takes
    /// what appears to be at least 50 milliseconds capture-side), but in any
    /// case, the second situation is a big problem, because there is no way to
    /// determine future running state, due to the first half of the loop not
    /// being captured, so we bail and restart the capture when that happens.
    /// This way, I know that I am one frame behind, but I am more or less still
    /// in sync for the most part. 
    /// </summary>
    private int _CurrentFieldIndex = -1;

    /// <summary>
    /// Determines whether we just entered the advertisement.
    /// </summary>
    public bool FirstRun = true;
    private readonly TimeSpan _AutoSharedPaginateInterval;

    /// <summary>
    /// Specialized pagination constants
    /// </summary>
    private DateTime _NextAutoSharedPaginationTime;

    #endregion Fields 

    #region Constructors (1) 

    /// <summary>
    /// Initializes a new instance of the <see cref="AutoPaginationData"/> class.
    /// </summary>
    /// <param name="msInterval">The ms interval.</param>
    public AutoPaginationData(int msInterval,
      LiveDataReceiverComponent liveDataParent)
    {
      _LiveDataParent = liveDataParent;

      // The interval is held to at least 1000 ms, so 0, negative or 250 all become one second.
      if (msInterval < 1000)
        msInterval = 1000;
      _AutoSharedPaginateInterval = new TimeSpan(0, 0, 0, 0, msInterval);
      _NextAutoSharedPaginationTime = DateTime.UtcNow +
        _AutoSharedPaginateInterval;
    }
    #endregion Constructors 

    #region Methods (5) 

    /// <summary>
    /// Determines whether [is data ready for update].
    /// </summary>
    /// <returns><c>true</c> if [is data ready for update]; otherwise, <c>false</c>.</returns>
    public bool IsDataReadyForUpdate()
    {
      // Strictly later, so a call exactly at the due time still reports false.
      return DateTime.UtcNow > _NextAutoSharedPaginationTime;
    }

    /// <summary>
    /// Advances the pagination data.  This is performed so the external 
    /// application can be in sync with the internal pagination.
    /// </summary>
    public void AdvancePaginationData()
    {
      // The due time is moved forward by one interval from its previous value, not from now. After
      // a long stall it therefore stays in the past and several calls in a row report ready until
      // it catches up.
      _NextAutoSharedPaginationTime += _AutoSharedPaginateInterval;
      // The outside index runs one ahead of CurrentFieldIndex; for example, at index 2 the viewer
      // is told 3. The set that follows brings it back.
      UpdateFieldIndex = CurrentFieldIndex + 1;
      _Advanced = true;
    }

    /// <summary>
    /// Resets the pagination data.
    /// </summary>
    /// <param name="containerEvent">The container event.</param>
    public void ResetPaginationData(Event containerEvent)
    {
      // State is only cleared when the event differs, so repeated calls for the same event keep
      // the current position.
      if (ResetField(containerEvent))
      {
        // This goes through the property setter, so its FirstRun and timer logic runs before
        // FirstRun is forced back to true below.
        CurrentFieldIndex = -1;
        UpdateFieldIndex = 0;
        FirstRun = true;
        _NextAutoSharedPaginationTime = DateTime.UtcNow +
          _AutoSharedPaginateInterval;
        _LastEvent = containerEvent;
      }
    }

    /// <summary>
    /// Determines whether [has event changed] [the specified container event].
    /// </summary>
    /// <param name="containerEvent">The container event.</param>
    /// <returns><c>true</c> if [has event changed] [the specified container event]; otherwise, <c>false</c>.</returns>
    public bool ResetField(Event containerEvent)
    {
      // A null on either side always counts as a change, so a null event resets the data on every
      // call.
      var changed = _LastEvent == null || containerEvent == null;
      // When the references match, Equals is skipped. Different references are still compared by
      // value.
      if (!changed && _LastEvent != containerEvent)
      {
        changed = !_LastEvent.Equals(containerEvent);
      }
      return changed;
    }
    #endregion Methods 
  }
}
