/*
 * Holds process-wide shared services in static fields. The service container is created lazily by
 * InitServiceContainer, while the data store and event notifier exist from startup.
 * TriggerExitEvent uses the notifier to raise the application exit event.
 */
using log4net;
using RENRORIX.Contracts;

namespace RENRORIX
{
    public static class GlobalServicesHelper
    {
        public static RENRORIXServiceContainer GlobalServiceContainer;
        public static DataStore GlobalDataStore = new DataStore(null);
        public static RENRORIXSystemEventNotify GlobalEventSystem = new RENRORIXSystemEventNotify();

        public static void InitServiceContainer(ILog log)
        {
            // Repeat calls keep the first container and ignore the later log.
            if (GlobalServiceContainer == null)
                GlobalServiceContainer = new RENRORIXServiceContainer(log);
        }

        public static void TriggerExitEvent()
        {
            if (GlobalEventSystem != null)
            {
                 GlobalEventSystem.TriggerEvent("ApplicationExitingEvent");
            }
        }

        public static IMCPSystemEventNotify GetGlobalEventNotify()
        {
            return GlobalEventSystem;
        }

    }

}
