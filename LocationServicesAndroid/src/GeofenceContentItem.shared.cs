using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
using ContentManager.DataModel;
using ContentManager;
using GPSServices.Geofencing;
using ContentManager.Util;

namespace LocationServices
{
    /// <summary>
    /// The public class for a Geofence Content item created to perform a set of actions when a geofence is entered or exited
    /// </summary>
    public class GeofenceContentItem : LocationServicesBaseContentItem
    {
        /// <summary>
        /// Reference to the GeofenceComponent between this content item and a game screen component.
        /// This should be set in the constructor.
        /// </summary>
        protected GeofenceComponent _GeofenceComponent = null;

        #region Attributes

        /// <summary>
        /// Should we use the best measurements to calculate a final geofence event or not.
        /// </summary>
        private bool _CalculateBestGPSValues = false;

        /// <summary>
        /// A list of the geofences to create geofence triggered events 
        /// This list is maintained by the GeofenceComponent and geofences (enter, exit)
        /// are added and removed from the list.
        /// NOTE: Combined with CalculateBestGPSValues the enter or
        /// exit events are triggerd with the best calculation on GPS values.
        /// </summary>
        private List<IFWIGeofence> _ListOfGeofences = new List<IFWIGeofence>();
        #endregion

        /// <summary>
        /// Geofence Content Item constructor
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
        public GeofenceContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            // Game Component to initialize all session and valid location data from the content manager (which is in memory data)
            _GeofenceComponent = new GeofenceComponent(AttachedScreen, mgr);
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
            // last parsed key decides the result.
            ParseAttributeStatus status = ParseAttributeStatus.CommandNotFound;

            // Explicitly called out attributes should be called out inside of this condition to
            // safely grab default values.
            ResetSortedAttributes();

            // First check to see if we have a name attribute
            if (attributelist.ContainsKey("NAME"))
            {
                // ContainsKey and TryGetValue are two separate reads; if the entry were removed
                // concurrently in between, the next line would throw.
                IScriptAttribute scriptAttribute;
                attributelist.TryGetValue("NAME", out scriptAttribute);

                Name = scriptAttribute.Value;
                // We had a value for name, which is all we need for the classical script item
                status = ParseAttributeStatus.Success;
            }

            // Now loop through the rest of the commands calling out to parse attribute.
            for (int i = 0; i < attributelist.Count && status != ParseAttributeStatus.Terminate; i++)
            {
                // ElementAt enumerates the dictionary again on every call, so the cost grows
                // quadratically with the number of attributes.
                IScriptAttribute scriptAttribute = attributelist.ElementAt(i).Value;
                // Initialize uppercases keys, as Alter does.
                string key = attributelist.ElementAt(i).Key.ToUpper();
                status = ParseAttribute(key, scriptAttribute);
            }


            // make one just in case we didn't come with the script
            if (String.IsNullOrEmpty(_Name))
            {
                // A GUID name guarantees that an item created without a NAME still has an
                // identifier.
                _Name = Guid.NewGuid().ToString();
            }

            // Call the base class to process the sorted attributes which will be children of this content item
            ProcessSortedAttributes();
             
            // The returned value is the status of the last parsed attribute, not a summary of all
            // of them.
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
            // An alter that holds only NAME, or nothing at all, returns Failure.
            ParseAttributeStatus status = ParseAttributeStatus.Failure;

            ResetSortedAttributes();

            // Now loop through the rest of the commands calling out to parse attribute.
            for (int i = 0; i < attributelist.Count && status != ParseAttributeStatus.Terminate; i++)
            {
                IScriptAttribute scriptAttribute = attributelist.ElementAt(i).Value;
                string key = attributelist.ElementAt(i).Key.ToUpper();
                // The name is kept fixed across alters.
                if (key != "NAME")
                {
                    status = ParseAttribute(key, scriptAttribute);
                }
            }

            // Call the base class to process the sorted attributes which will be children of this content item
            ProcessSortedAttributes();

            // Play behaviours run again only when PLAYBEHAVIORS is supplied, and only after the
            // geofences have been set up again.
            if (attributelist.Any(a => a.Key.Equals("PLAYBEHAVIORS")))
            {
                TriggerPlayBehavior();
            }

            return status;
        }  

        /// <summary>
        /// Parse cached custom attributes into paramters specific to this content item
        /// </summary>
        /// <param name="name">The name of the parameter to set</param>
        /// <param name="attribute">The attribute server response for this transaction to the server</param>
        /// <returns>
        /// a status code <see cref="ParseAttributeStatus"/>, 
        /// - success == true
        /// </returns>
        public override ParseAttributeStatus ParseCustomAttribute(string name, IScriptAttribute attribute)
        {
            ParseAttributeStatus status = ParseAttributeStatus.Failure;
             
            // An attribute that fails validation leaves the geofence list and the flag unchanged.
            if (!ValidAttributeValue(GetType().ToString(), name, attribute))
            {
                return status;
            }

            switch (name)
            {
                case "FWIGEOFENCES":
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        { 
                                try
                                {
                                    // The value is read as a JSON list of ZALVATROGeofence and then
                                    // exposed through the IFWIGeofence interface.
                                    var deserializer = new JsonSerializer<List<ZALVATROGeofence>>();

                                    List<ZALVATROGeofence> listOfGeofences = deserializer.Deserialize(attribute.Value);

                                    // A null result, for example from a JSON null, keeps the
                                    // previous list; a valid list replaces it entirely rather than
                                    // merging with it.
                                    if (listOfGeofences != null)
                                    {
                                        _ListOfGeofences = listOfGeofences.ToList<IFWIGeofence>();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A parse error is only logged, and the case still returns
                                    // Success with the old list kept.
                                    _Log.Error("Failed to deserialize incoming ZALVATROGeofences list. " + e.Message);
                                }         
                        }

                        status = ParseAttributeStatus.Success;

                        break;
                    }

                case "FWICALCULATEBESTGPSVALUES":
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            // A malformed value sets the flag to false.
                            bool.TryParse(attribute.Value, out _CalculateBestGPSValues);
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                default:
                    {
                        status = ParseAttributeStatus.CommandNotFound;

                        break;
                    }
            }             

            return status;
        }  

        /// <summary>
        /// Get the Game Screen Component for this content item. 
        /// </summary>
        /// <returns>A component loaded onto the content item's attached screen</returns>
        public override IMCPGameComponent GetComponent()
        {
            return _GeofenceComponent;
        }

        /// <summary>
        /// Process all sorted attributes after the standard Parsers are called
        /// </summary>
        protected override void ProcessSortedAttributes()
        {
            // Hook up this user object to the Game Service component
            if (_GeofenceComponent != null)
            {
                
                // The geofence handler is created before the GPS dependency is registered, and
                // this runs on every Initialize and every Alter.
                ServiceHandlersGPS.GeofenceServiceHandler.CreateHandler();
                ServiceHandlersGPS.GPSServiceHandler.Instance.AddGPSDependent(this);

                // With an empty list the component is not initialized, so geofences that were set
                // up earlier are not cleared by this step.
                if (_ListOfGeofences != null && _ListOfGeofences.Any())
                {
                    // The CalculateBestGPSValues flag is only handed to the component here, so
                    // changing it alone has no effect while the geofence list is empty.
                    _GeofenceComponent.InitializeGeofencing(Manager, _ListOfGeofences, _CalculateBestGPSValues);
                }
            }
            base.ProcessSortedAttributes();
        }

        /// <summary>
        /// Releases the GPS dependency and disposes this content item
        /// </summary>
        public override void Dispose()
        {
            // Releases the dependency registered in ProcessSortedAttributes.
            ServiceHandlersGPS.GPSServiceHandler.Instance.RemoveGPSDependent(this);
            base.Dispose();
        }
    }
}
