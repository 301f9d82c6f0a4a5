/*
 * Hands out LiveDataCollector instances shared through a cache keyed by collector name.
 * CaptureDataCollector resolves the cache manager from the caller's service provider, reuses a
 * cached collector unless its entry reports Done, and otherwise builds a new one and stores it
 * through CacheData. ReleaseDataCollector is the matching call: it marks the entry inactive,
 * detaches the helper and layout handler, and shuts the collector down only when the entry is
 * Done. The cache manager is static, so all callers share the first one resolved.
 */
using System;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using AlvoNo.LiveData;

namespace AlvoNo
{
  /// <summary>
  /// Gets LiveDataCollector from the cache manager.
  /// </summary>
  public class CollectorFactory
  {
    #region Properties (1)

    /// <summary>
    /// Stays null until CheckCache resolves it; while null, CaptureDataCollector returns null and
    /// the other methods do nothing.
    /// </summary>
    protected static ICacheDataManager CacheManager { get; set; }

    #endregion Properties

    public static LiveDataCollector CaptureDataCollector(string name,
      IServiceProvider localServiceProvider, IExpandingDataHelper dataHelper)
    {
      LiveDataCollector dataCollector = null;
      CheckCache(localServiceProvider);
      if (CacheManager != null && !string.IsNullOrEmpty(name))
      {
        var cldEvents = CacheManager.RetrieveData<CacheLiveDataEvents>(name);
        if (cldEvents != null)
        {
          // A finished entry is not reused: Maintenance is called and cldEvents is cleared, so the
          // branch below builds a fresh collector.
          if (cldEvents.Done)
          {
            CacheManager.Maintenance();
            cldEvents = null;
          }
          else
          {
            dataCollector = cldEvents.Collector;
            dataCollector.SetDataHelper(dataHelper);
          }
        }
        if (cldEvents == null)
        {
          dataCollector = new LiveDataCollector(name, localServiceProvider);
          dataCollector.SetDataHelper(dataHelper);
          CacheData(dataCollector);
        }
        dataCollector.NewListener();
      }
      return dataCollector;
    }

    private static void CacheData(LiveDataCollector dataCollector)
    {
      if (CacheManager != null && dataCollector != null)
      {
        var name = dataCollector.Name;
        if (!string.IsNullOrEmpty(name))
        {
          // If an entry still exists under this name, only its collector is swapped and no new
          // entry is stored.
          var liveStates = CacheManager.RetrieveData<CacheLiveDataEvents>(name);
          if (liveStates != null)
          {
            liveStates.Collector = dataCollector;
            return;
          }

          liveStates = new CacheLiveDataEvents(name,
            dataCollector.GetScriptChangeEvent())
          {
            Collector = dataCollector
          };
          CacheManager.StoreData(name, liveStates);
        }
      }
    }

    private static IServiceProvider _sServiceContainer;
    
    private static void CheckCache(IServiceProvider localServiceProvider)
    {
      // Runs only while no cache manager is known, so providers passed after the first successful
      // lookup are ignored. The lookup takes two steps: the given provider is asked for an
      // IServiceProvider, which in turn supplies the ICacheDataManager.
      if (CacheManager == null && localServiceProvider != null)
      {
        _sServiceContainer = localServiceProvider;

        var serviceManager =
          _sServiceContainer.GetService(
          typeof(IServiceProvider)) as IServiceProvider;
        if (serviceManager != null)
        {
          CacheManager = serviceManager.GetService(typeof(ICacheDataManager)) as
            ICacheDataManager;
        }
      }
    }

    public static void ReleaseDataCollector(LiveDataCollector dataCollector,
      LiveDataCollector.VisualLayoutChanged layoutChanged)
    {
      if (CacheManager != null && dataCollector != null)
      {
        var liveEvents =
          CacheManager.RetrieveData<CacheLiveDataEvents>(dataCollector.Name);
        if (liveEvents != null)
        {
          liveEvents.Active = false;
          // get rid of all publisher components
          liveEvents.Collector.SetDataHelper(null);
          if (layoutChanged != null && liveEvents.Collector.VisualLayoutChangeNotify != null)
          {
            liveEvents.Collector.VisualLayoutChangeNotify -= layoutChanged;
          }
          // The caller's collector is shut down only when the entry is Done; otherwise it stays
          // cached for a later capture.
          if (liveEvents.Done)
          {
            // okay to shutodwn
            dataCollector.Shutdown();
          }
        }
      }
    }
  }
}
