using System.Threading;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Named system event that wakes its subscribers through a ManualResetEvent.
  /// </summary>
  public interface IMCPSystemEvent
  {
    /// <summary>
    /// Number of subscribers currently attached to this event.
    /// </summary>
    int TotalSubscribers { get; }
    ManualResetEvent Event { get; }
    void TriggerEvent();
    void TriggerLocalEvent();
    int ObjectID { get;}
  }
}
