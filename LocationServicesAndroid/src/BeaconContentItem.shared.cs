using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
using ContentManager.DataModel;
using ContentManager;
using GPSServices.Beaconing;
using ContentManager.Util;

namespace LocationServices
{
    /// <summary>
    /// The public class for a Beacon Content item that configures beacon region monitoring and ranging
    /// </summary>
    public class BeaconContentItem : LocationServicesBaseContentItem
    {
        /// <summary>
        /// Reference to the BeaconComponent between this content item and a game screen component.
        /// This should be set in the constructor.
        /// </summary>
        protected BeaconReceiverComponent _BeaconComponent = null;

        #region Attributes
        /// <summary>
        /// Link to the desired backend service
        /// </summary>
        private string _BeaconingBackendApi = String.Empty;

        /// <summary>
        /// List of regions to maintain in settings (all params and data loaded)
        /// </summary>
        private List<ZALVATRORegionData> _BeaconRegions = new List<ZALVATRORegionData>();

        /// <summary>
        /// List of layouts in java bit flag form
        /// Reference: http://altbeacon.github.io/android-beacon-library/beacon-layouts.html
        /// </summary>
        private List<string> _BeaconLayouts = new List<string>();

        /// <summary>
        /// This checkbox is used to turn on monitoring for the start of the app. If this is set to true, the user does not need to call startMonitoring manually.
        /// If false, you'll need to call startMonitoring manually for each region you want to monitor
        /// </summary>
        private bool _StartMonitoringOnBeaconServiceConnect = false;

        /// <summary>
        /// This checkbox is used to turn on range for the start of the app. If this is set to true, the user does not need to call startRanging manually.
        /// If false, you'll need to call startRanging manually for each region you want to range.
        /// </summary>
        private bool _StartRangingOnBeaconServiceConnect = false;

        /// <summary>
        /// If true, ranging will automatically start when any beacon is seen again.  you should then use the onexit
        /// event of a region to manually stop ranging when you stop seeing a beacon.
        /// </summary>
        private bool _StartRangingOnEnterRegion = false;
         
        /// <summary>
        /// If true, ranging will automatically stop when any region is exited.  A good use would be to
        /// stop another set of operations after ranging so that none are dangling past a beacon.
        /// </summary>
        private bool _StopRangingOnExitRegion = false;
        #endregion

        /// <summary>
        /// Beacon Content Item constructor
        /// </summary>
        /// <param name="gameScreen">
        /// The cached RENRORIX Game Screen that is using this location content item. </param>
        /// <param name="parent">
        /// Parent content item used to populate this content item with a selected screen.</param>
        /// <param name="notify">
        /// Content item notifier <see cref="IContentItemNotify"/> implemented by the caller.
        /// This allows the user to add, edit, or delete content items in the list by 
        /// calling functions in <see cref="IContentManager"/>.
        /// </param>
        /// <param name="mgr">
        /// Cached Content manager instance that is managing the required content logic for this instance.
        /// </param>
        public BeaconContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            // Game Component to initialize all session and valid location data from the content manager (which is in memory data)
            _BeaconComponent = new BeaconReceiverComponent(AttachedScreen, mgr);
        }

        /// <summary>
        /// Initialize the provided dictionary of script attributes which are parsed from the script
        /// The backing "name" script attribute is required and should always be checked
        /// </summary>
        /// <param name="attributelist">
        /// The script attribute name must be uppercase within the list.
        /// See Example: <see cref="ContentManager.DataModel.ZALVATROContentItemLoader.GetScript"/>
        /// </param>
        /// <returns>a status code <see cref="ParseAttributeStatus"/>, 
        /// - success == true
        /// </returns>
        public override ParseAttributeStatus Initialize(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // With no NAME entry and an empty list the result stays CommandNotFound; otherwise the
            // last parsed key decides it.
            ParseAttributeStatus status = ParseAttributeStatus.CommandNotFound;

            // Explicitly called out attributes should be called out inside of this condition to
            // safely grab default values.
            ResetSortedAttributes();

            // First check to see if we have a name attribute
            if (attributelist.ContainsKey("NAME"))
            {
                // Two separate reads of a concurrent dictionary; a removal in between would leave
                // scriptAttribute null.
                IScriptAttribute scriptAttribute;
                attributelist.TryGetValue("NAME", out scriptAttribute);

                Name = scriptAttribute.Value;
                // We had a value for name, which is all we need for the classical script item
                status = ParseAttributeStatus.Success;
            }

            // Now loop through the rest of the commands calling out to parse attribute.
            for (int i = 0; i < attributelist.Count && status != ParseAttributeStatus.Terminate; i++)
            {
                // ElementAt enumerates the dictionary again on every call, so the loop is
                // quadratic.
                IScriptAttribute scriptAttribute = attributelist.ElementAt(i).Value;
                string key = attributelist.ElementAt(i).Key.ToUpper();
                status = ParseAttribute(key, scriptAttribute);
            }


            // make one just in case we didn't come with the script
            if (String.IsNullOrEmpty(_Name))
            {
                // A generated GUID stands in for a missing name.
                _Name = Guid.NewGuid().ToString();
            }

            // Call the base class to process the sorted attributes which will be children of this content item
            ProcessSortedAttributes();

            return status;
        }

        /// <summary>
        /// Altering parameters of the content item.  It is only necessary to provide the paramters
        /// being altered and keep the initialized parameters the same.
        /// </summary>
        /// <param name="attributelist">
        /// The script attribute name must be uppercase within the list.
        /// See Example: <see cref="ContentManager.DataModel.ZALVATROContentItemLoader.GetScript"/>
        /// </param>
        /// <returns>
        /// a status code <see cref="ParseAttributeStatus"/>, 
        /// - success == true
        /// </returns>
        public override ParseAttributeStatus Alter(ConcurrentDictionary<string, IScriptAttribute> attributelist)
        {
            // An empty alter, or one holding only NAME, returns Failure.
            ParseAttributeStatus status = ParseAttributeStatus.Failure;

            ResetSortedAttributes();

            // Now loop through the rest of the commands calling out to parse attribute.
            for (int i = 0; i < attributelist.Count && status != ParseAttributeStatus.Terminate; i++)
            {
                IScriptAttribute scriptAttribute = attributelist.ElementAt(i).Value;
                string key = attributelist.ElementAt(i).Key.ToUpper();
                // NAME is ignored on alter.
                if (key != "NAME")
                {
                    status = ParseAttribute(key, scriptAttribute);
                }
            }

            // Call the base class to process the sorted attributes which will be children of this content item
            ProcessSortedAttributes();

            // Play behaviours re-run only after the beacon service has been restarted with the
            // merged settings.
            if (attributelist.Any(a => a.Key.Equals("PLAYBEHAVIORS")))
            {
                TriggerPlayBehavior();
            }

            return status;
        }

        /// <summary>
        /// Parses both range and monitor fwibeacon specific fields
        /// </summary>
        /// <param name="name">The name of the parameter to set</param>
        /// <param name="attribute">The script attribute holding the value</param>
        /// <returns>a status code <see cref="ParseAttributeStatus"/></returns>
        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            ParseAttributeStatus status = ParseAttributeStatus.Failure;

            // An attribute that fails validation returns Failure and changes no beacon setting.
            if (!ValidAttributeValue(GetType().ToString(), name, attribute))
            {
                return status;
            }

            switch (name)
            {
                case "FWIBEACONSETUP":
                    {
                        // FWIBEACONSETUP replaces every beacon setting at once; the separate keys
                        // below change only one setting each.
                        ZALVATROBeaconSetup beaconSetup;
                        // An empty or unparsable setup returns Failure straight away, leaving all
                        // earlier settings in place.
                        if (String.IsNullOrEmpty(attribute.Value) || !ZALVATROBeaconSetup.TryParseBeaconSetup(attribute.Value, out beaconSetup))
                        {
                            return status;
                        }

                        // Every field is taken from the setup, so any setting the setup does not
                        // supply overwrites a value that an earlier key set.
                        _BeaconingBackendApi = beaconSetup.BeaconingBackendAPI;
                        _BeaconLayouts = beaconSetup.BeaconLayouts;
                        _StartMonitoringOnBeaconServiceConnect = beaconSetup.StartMonitoringOnBeaconServiceConnect;
                        _StartRangingOnBeaconServiceConnect = beaconSetup.StartRangingOnBeaconServiceConnect;
                        _StartRangingOnEnterRegion = beaconSetup.StartRangingOnEnterRegion;
                        _StopRangingOnExitRegion = beaconSetup.StopRangingOnExitRegion;
                        _BeaconRegions = beaconSetup.BeaconRegions;

                        // Set component settings
                        if (_BeaconComponent != null)
                        {
                            // The component is updated at once, but the service is only started or
                            // restarted later, in ProcessSortedAttributes.
                            _BeaconComponent.BeaconingSdk = _BeaconingBackendApi;
                            _BeaconComponent.BeaconLayouts = _BeaconLayouts;
                            _BeaconComponent.StartMonitoringOnBeaconServiceConnect = _StartMonitoringOnBeaconServiceConnect;
                            _BeaconComponent.StartRangingOnBeaconServiceConnect = _StartRangingOnBeaconServiceConnect;
                            _BeaconComponent.StartRangingOnEnterRegion = _StartRangingOnEnterRegion;
                            _BeaconComponent.StopRangingOnExitRegion = _StopRangingOnExitRegion;
                            _BeaconComponent.BeaconRegions = _BeaconRegions;
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                case "FWIBEACONINGBACKENDAPI":
                    {
                        // An empty API value is rejected rather than clearing the current setting.
                        if (String.IsNullOrEmpty(attribute.Value))
                        {
                            return status;
                        }

                        // Only the stored value is uppercased and the incoming one is not, so for
                        // example a stored "abc" compared with "ABC" counts as equal and is not
                        // replaced, while any lowercase input always counts as a change.
                        if (_BeaconingBackendApi.ToUpper() != attribute.Value)
                        {
                            _BeaconingBackendApi = attribute.Value;

                            // Update the setup when it changes
                            if (_BeaconComponent != null)
                            {
                                _BeaconComponent.BeaconingSdk = _BeaconingBackendApi;
                            }
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                // The region list is replaced as a whole; an empty or unparsable value returns
                // Failure and keeps the old list.
                case "FWIBEACONREGIONS":
                    {
                        List<ZALVATRORegionData> beaconRegionList;
                        // The regions are parsed by ZALVATRORegionData itself, not by the JSON
                        // serializer used for the layouts.
                        if (String.IsNullOrEmpty(attribute.Value) || !ZALVATRORegionData.TryParseRegionDataList(attribute.Value, out beaconRegionList))
                        {
                            return status;
                        }

                        _BeaconRegions = beaconRegionList;

                        if (_BeaconComponent != null)
                        {
                            _BeaconComponent.BeaconRegions = _BeaconRegions;
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                case "FWIBEACONLAYOUTS":
                    {
                        if (String.IsNullOrEmpty(attribute.Value))
                        {
                            return status;
                        }

                        try
                        {
                            // The layouts are a JSON array of layout strings.
                            var deserializer = new JsonSerializer<List<string>>();
                            // A JSON null makes the layouts null, and that null is passed on to
                            // the component.
                            _BeaconLayouts = deserializer.Deserialize(attribute.Value);
                            if (_BeaconComponent != null)
                            {
                                _BeaconComponent.BeaconLayouts = _BeaconLayouts;
                            }
                            // Success is set only after parsing has worked; an exception leaves
                            // status at Failure and the layouts unchanged.
                            status = ParseAttributeStatus.Success;
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }

                case "FWISTARTMONITORINGONBEACONSERVICECONNECT":
                    {
                        // Unlike LocationContentItem, a value that does not parse returns Failure
                        // and keeps the previous flag, instead of setting it to false.
                        bool startMonitoringOnBeaconServiceConnect = false;
                        if (!bool.TryParse(attribute.Value, out startMonitoringOnBeaconServiceConnect))
                        {
                            return status;
                        }

                        _StartMonitoringOnBeaconServiceConnect = startMonitoringOnBeaconServiceConnect;
                        // Update the overall running service
                        if (_BeaconComponent != null)
                        {
                            _BeaconComponent.StartMonitoringOnBeaconServiceConnect = _StartMonitoringOnBeaconServiceConnect;
                        }
                        status = ParseAttributeStatus.Success;
                        break;
                    }

                case "FWISTARTRANGINGONBEACONSERVICECONNECT":
                    {
                        bool startRangingOnBeaconServiceConnect = false;
                        // A value that does not parse keeps the previous flag and returns Failure.
                        if (!bool.TryParse(attribute.Value, out startRangingOnBeaconServiceConnect))
                        {
                            return status;
                        }

                        _StartRangingOnBeaconServiceConnect = startRangingOnBeaconServiceConnect;
                        // Update the overall running service
                        if (_BeaconComponent != null)
                        {
                            _BeaconComponent.StartRangingOnBeaconServiceConnect = _StartRangingOnBeaconServiceConnect;
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                case "FWISTARTRANGINGONENTERREGION":
                    {
                        bool startRangingOnEnterRegion = false;
                        // A value that does not parse keeps the previous flag and returns Failure.
                        if (!bool.TryParse(attribute.Value, out startRangingOnEnterRegion))
                        {
                            return status;
                        }

                        _StartRangingOnEnterRegion = startRangingOnEnterRegion;
                        // Update the overall running service
                        if (_BeaconComponent != null)
                        {
                            _BeaconComponent.StartRangingOnEnterRegion = _StartRangingOnEnterRegion;
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                case "FWISTOPRANGINGONEXITREGION":
                    {
                        bool stopRangingOnExitRegion = false;
                        // A value that does not parse keeps the previous flag and returns Failure.
                        if (!bool.TryParse(attribute.Value, out stopRangingOnExitRegion))
                        {
                            return status;
                        }

                        _StopRangingOnExitRegion = stopRangingOnExitRegion;

                        // Update the overall running service
                        if (_BeaconComponent != null)
                        {
                            _BeaconComponent.StopRangingOnExitRegion = _StopRangingOnExitRegion;
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                default:
                    {
                        // Keys this item does not handle report CommandNotFound so that other
                        // parsers can handle them.
                        status = ParseAttributeStatus.CommandNotFound;

                        break;
                    }
            }

            return status;
        }
     
        /// <summary>
        /// Create the game screen component and kick off the beaconing service / region monitoring or ranging
        /// if setup is correct and the answer is well formed
        /// </summary>
        protected override void ProcessSortedAttributes()
        {
            // Hook up this user object to the Game Service component
            if (_BeaconComponent != null)
            {
               // Initialize first 
                _BeaconComponent.Initialize(Manager);
                // The service starts only after Initialize has given the component the manager,
                // and this runs again on every Initialize and every Alter.
                _BeaconComponent.StartBeaconingService(); 
            }

            // The base processing runs after the beacon service has started.
            base.ProcessSortedAttributes();
        }

        /// <summary>
        /// Get the Game Screen Component for this content item.
        /// </summary>
        /// <returns>A component loaded onto the content item's attached screen</returns>
        public override IMCPGameComponent GetComponent()
        {
            return _BeaconComponent;
        }
    }
}
