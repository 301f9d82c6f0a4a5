using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
using System.Xml.Serialization;
using ContentManager.Util;
using ContentManager.DataModel;
using ContentManager;
using GPSServices.Geofencing;
using GPSServices.Beaconing;
using Microsoft.Xna.Framework.Input.Touch;

namespace LocationServices
{
    /// <summary>
    /// The public class for a Location Content Item which can be added to and manipulated within a content manager
    /// </summary>
    public class LocationContentItem : LocationServicesBaseContentItem
    {
        /// <summary>
        /// Reference to the LocationComponent between this content item and a game screen component.
        /// This should be set in the constructor.
        /// </summary>
        protected LocationComponent _LocationComponent = null;

        #region Attributes
        /// <summary>
        /// Should we use Wifi as part of the sensor fusion location process?
        /// </summary>
        private bool _UseWifi = true;

        /// <summary>
        /// Should we use GPS as part of the sensor fusion location process?
        /// </summary>
        private bool _UseGPS = true;

        /// <summary>
        /// The minimum time interval in Milliseconds used for location services
        /// </summary>
        private int _MinTimeIntervalMS = 2000;

        /// <summary>
        /// The minimum change in meters to get a change update for location services
        /// </summary>
        private int _MinMeterInterval = 5;
        #endregion

        /// <summary>
        /// Location Content Item constructor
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
        public LocationContentItem(IGameScreen gameScreen, IContentItem parent, IContentItemNotify notify, IMCPContentMgr mgr)
            : base(gameScreen, parent, notify, mgr)
        {
            // Game Component to attach data to the game screen which will use this component.
            _LocationComponent = new LocationComponent(AttachedScreen, mgr);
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
            // Initialize starts at CommandNotFound, so with no NAME entry and an empty list the
            // method returns CommandNotFound; when the list has entries, the last parsed attribute
            // decides the result.
            ParseAttributeStatus status = ParseAttributeStatus.CommandNotFound;
            // Explicitly called out attributes should be called out inside of this condition to
            // safely grab default values.

            ResetSortedAttributes();

            // First check to see if we have a name attribute
            if (attributelist.ContainsKey("NAME"))
            {
                // ContainsKey and TryGetValue are two separate reads of a concurrent dictionary;
                // if the entry were removed in between, scriptAttribute would be null and the next
                // line would throw.
                IScriptAttribute scriptAttribute;
                attributelist.TryGetValue("NAME", out scriptAttribute);

                // Name is set before the loop, so the loop can see it; the NAME entry is still
                // visited again by the loop like any other key.
                Name = scriptAttribute.Value;
                // We had a value for name, which is all we need for the classical script item
                status = ParseAttributeStatus.Success;
            }

            // Now loop through the rest of the commands calling out to parse attribute.
            for (int i = 0; i < attributelist.Count && status != ParseAttributeStatus.Terminate; i++)
            {
                // ElementAt on a ConcurrentDictionary enumerates from the start on every call, so
                // this loop is quadratic in the attribute count, and the key and value are fetched
                // by two separate enumerations.
                IScriptAttribute scriptAttribute = attributelist.ElementAt(i).Value;
                // Keys are uppercased here, as in Alter.
                string key = attributelist.ElementAt(i).Key.ToUpper();
                // Each result overwrites the previous one, so a Success from NAME can be replaced
                // by CommandNotFound from a later unknown key; only Terminate stops the loop.
                status = ParseAttribute(key, scriptAttribute);
            }

            // make one just in case we didn't come with the script
            if (String.IsNullOrEmpty(_Name))
            {
                // A fresh GUID is used as the name when the script gave none, so every item ends
                // up with a non-empty name.
                _Name = Guid.NewGuid().ToString();
            }

            // Sorted attributes are processed after all keys are parsed, so the Wifi, GPS and
            // interval values read above are in place before location services start.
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
            // Alter starts at Failure, so an empty list, or a list holding only NAME, returns
            // Failure.
            ParseAttributeStatus status = ParseAttributeStatus.Failure;

            ResetSortedAttributes();

            // Now loop through the rest of the commands calling out to parse attribute.
            for (int i = 0; i < attributelist.Count && status != ParseAttributeStatus.Terminate; i++)
            {
                IScriptAttribute scriptAttribute = attributelist.ElementAt(i).Value;
                string key = attributelist.ElementAt(i).Key.ToUpper();
                // NAME is skipped so an alter cannot rename an item after it has been created.
                if (key != "NAME")
                {
                    status = ParseAttribute(key, scriptAttribute);
                }
            }

            // Location services are started again with the merged settings on every alter, not
            // only when a location key changed.
            ProcessSortedAttributes();

            // Play behaviours are only re-triggered when the alter supplies PLAYBEHAVIORS, and
            // only after the attributes have been processed; the key match is exact and case
            // sensitive.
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

            // An attribute that fails validation returns Failure without touching any field.
            if (!ValidAttributeValue(GetType().ToString(), name, attribute))
            {
                return status;
            }

            switch (name)
            {
                case "FWIUSEWIFI":
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            // A value that does not parse sets the out field to false, so a
                            // malformed FWIUSEWIFI turns Wifi off instead of leaving the default
                            // of true.
                            bool.TryParse(attribute.Value, out _UseWifi);
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                case "FWIUSEGPS":
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            // As with Wifi, a malformed value turns GPS off.
                            bool.TryParse(attribute.Value, out _UseGPS);
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                case "FWIMINTIMEINTERVALMS":
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            // A value that does not parse sets the field to 0, which the clamp
                            // below raises to 1000.
                            int.TryParse(attribute.Value, out _MinTimeIntervalMS);

                            // The interval is never below 1000 ms; for example, "250" becomes 1000
                            // while "3000" stays 3000.
                            if (_MinTimeIntervalMS < 1000)
                            {
                                _MinTimeIntervalMS = 1000;
                            }
                        }

                        status = ParseAttributeStatus.Success;
                        break;
                    }

                case "FWIMINMETERINTERVAL":
                    {
                        if (!String.IsNullOrEmpty(attribute.Value))
                        {
                            // A value that does not parse sets the field to 0; negative values are
                            // clamped to 0, so 0 means no minimum distance.
                            int.TryParse(attribute.Value, out _MinMeterInterval);

                            if (_MinMeterInterval < 0)
                            {
                                _MinMeterInterval = 0;
                            }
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
        /// Get the Game Screen Component for this content item.
        /// </summary>
        /// <returns>A component loaded onto the content item's attached screen</returns>
        public override IMCPGameComponent GetComponent()
        {
            return _LocationComponent;
        }

        /// <summary>
        /// Process all sorted attributes after the standard Parsers are called
        /// </summary>
        protected override void ProcessSortedAttributes()
        {
            // Hook up this user object to the Game Service component
            if (_LocationComponent != null)
            {
                // Hook up our need for GPS layouts
                ServiceHandlersGPS.GPSServiceHandler.Instance.AddGPSDependent(this);
                // Services are initialized before geofencing starts, because
                // StartGeofencingService uses the interval settings just parsed.
                _LocationComponent.InitializeLocationServices(Manager, _UseWifi, _UseGPS);
                _LocationComponent.StartGeofencingService(_MinTimeIntervalMS, _MinMeterInterval);
            }

            base.ProcessSortedAttributes();
        }

        /// <summary>
        /// Releases the GPS dependency and disposes this content item
        /// </summary>
        public override void Dispose()
        {
            // The GPS dependency added in ProcessSortedAttributes is released before the base
            // dispose.
            ServiceHandlersGPS.GPSServiceHandler.Instance.RemoveGPSDependent(this);
            base.Dispose();
        }
    }
}
