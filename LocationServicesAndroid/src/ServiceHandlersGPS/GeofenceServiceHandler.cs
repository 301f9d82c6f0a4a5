/*
 * Bridges geofence transitions from the intent service into the script engine's data store and
 * event system. A single lazily created instance registers its OnNewTransitionInformation callback
 * in the constructor and removes it in Dispose. On each enter or exit transition, the callback
 * writes the comma-separated geofence list into the enter or exit data-set item and clears the
 * other one. It then fires the OnTriggeredGeofence system event.
 */
using System;
using System.Linq;

using RENRORIX.Contracts;
using CommonShared;

using GPSServices.Geofencing;

namespace LocationServices.ServiceHandlersGPS
{
    public class GeofenceServiceHandler: IDisposable
    {
        private static GeofenceServiceHandler _Instance;
        /// <summary>
        /// Created on the first get; its callback is kept for every transitions intent service
        /// instance, including those created later.
        /// </summary>
        public static GeofenceServiceHandler Instance
        {
            get
            {
                // The constructor, and so the callback registration, runs only when this branch
                // creates the instance.
                if (_Instance == null)
                    _Instance = new GeofenceServiceHandler();

                return _Instance;
            }
        }

        /// <summary>
        /// Reading Instance is the side effect wanted here: it creates the handler and registers
        /// its callback.
        /// </summary>
        public static void CreateHandler()
        {
            GeofenceServiceHandler handler = GeofenceServiceHandler.Instance;
        }

        private GeofenceServiceHandler()
        {
            ZALVATROGeofenceTransitionsIntentService.AddGeofenceTransitionHandler(OnNewTransitionInformation);
        }

        /// <summary>
        /// Removes the same method group that the constructor added; _Instance is not reset here.
        /// </summary>
        public void Dispose()
        {
            ZALVATROGeofenceTransitionsIntentService.RemoveGeofenceTransitionHandler(OnNewTransitionInformation);
        }

        /// <summary>
        /// Called when the system has a taken action after a geofence transition has taken place.
        /// </summary>
        /// <param name="geofenceTransitionType">1 for enter, 2 for exit.</param>
        /// <param name="commaSeparatedgeofenceList"></param>
        public void OnNewTransitionInformation(int geofenceTransitionType, string commaSeparatedgeofenceList)
        {
            // Every link of the global service container chain must exist; otherwise the
            // transition is dropped.
            if (GameInterface.Instance() != null
                && GameInterface.Instance().PluginServices != null
                && GameInterface.Instance().PluginServices.GlobalServiceContainer != null)
            {
                String dsKey = String.Empty;
                // Any transition type other than enter or exit, such as dwell, leaves dsKey empty
                // and the callback does nothing. After this check, dsKey's value is not used.
                if (geofenceTransitionType == Android.Gms.Location.Geofence.GeofenceTransitionEnter)
                {
                    dsKey = "GeofencingTrigger_DataSet_Enter";
                }
                else if (geofenceTransitionType == Android.Gms.Location.Geofence.GeofenceTransitionExit)
                {
                    dsKey = "GeofencingTrigger_DataSet_Exit";
                }

                if (String.IsNullOrEmpty(dsKey) == false)
                {
                    RENRORIX.Contracts.IDataStore dataStore = GameInterface.Instance().PluginServices.GlobalServiceContainer.GetService(typeof(RENRORIX.Contracts.IDataStore)) as RENRORIX.Contracts.IDataStore;
                    RENRORIX.Contracts.IMCPSystemEventNotify eventService = GameInterface.Instance().PluginServices.GlobalServiceContainer.GetService(typeof(RENRORIX.Contracts.IMCPSystemEventNotify)) as RENRORIX.Contracts.IMCPSystemEventNotify;

                    // Both services are required; without either one, no data set is written and
                    // no event fires.
                    if (dataStore != null && eventService != null)
                    {
                        RENRORIX.Contracts.IMCPSystemEvent systemEvent = null;

                        // Subscribe hands back the event object through the out parameter. It is
                        // triggered only after both data-set items are written, so anything
                        // reading them when it fires sees this transition.
                        eventService.Subscribe("OnTriggeredGeofence", out systemEvent);

                        // Ported from MotionServices 
                        RENRORIX.Contracts.IDSItem currentItem = null;

                        // Both items are rewritten on every transition. An enter with "A,B" sets
                        // the enter item to "A,B" and the exit item to empty, and an exit does the
                        // reverse.
                        String entryToKeep = geofenceTransitionType == Android.Gms.Location.Geofence.GeofenceTransitionEnter ?
                            commaSeparatedgeofenceList : string.Empty;
                        if (dataStore.GetItem("GeofencingTrigger_DataSet_Enter", out currentItem, false))
                            currentItem.Payload = entryToKeep;
                        else
                        {
                            // An item that does not exist yet is created with the payload and
                            // added under the same key.
                            currentItem = new RENRORIX.DSItem(entryToKeep);
                            dataStore.AddItem("GeofencingTrigger_DataSet_Enter", ref currentItem);
                        }

                        entryToKeep = geofenceTransitionType == Android.Gms.Location.Geofence.GeofenceTransitionExit ?
                            commaSeparatedgeofenceList : string.Empty;
                        if (dataStore.GetItem("GeofencingTrigger_DataSet_Exit", out currentItem, false))
                            currentItem.Payload = entryToKeep;
                        else
                        {
                            currentItem = new RENRORIX.DSItem(entryToKeep);
                            dataStore.AddItem("GeofencingTrigger_DataSet_Exit", ref currentItem);
                        }

                        // End port

                        if (systemEvent != null)
                            systemEvent.TriggerEvent();
                    }
                }
            }
        }
    }
}
