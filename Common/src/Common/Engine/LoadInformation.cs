using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;

namespace Common.Engine
{
    /// <summary>
    /// This class is used to track information regarding a specific context resource asset load.
    /// It keeps track of the ScreenComponents associated with (referencing) the loaded asset,
    /// as well as it tracks the required information as to whether the asset can be unloaded.
    /// </summary>
    public class LoadInformation : IDisposable
    {
        //====================================================================
        //  Enumerations
        //====================================================================
        public enum LoadLocations
        {
            /// <summary>
            /// Values follow on from -1, so NOT_FOUND is 0 and is also the default for an enum that
            /// has not been set.
            /// </summary>
            NULL = -1, NOT_FOUND, DISC_CONTENT, LOCAL_FILE, RESOURCE, MASTER
        }
        //====================================================================
        //  Protected Members
        //====================================================================
        protected Dictionary<Int32, WeakReference> _ScreenComponentReferences;
        private readonly String _AssetName;
        protected DateTime _LoadTime;
        /// <summary>
        /// This field is per instance, so each constructor call or setter changes the lifetime of
        /// this instance only.
        /// </summary>
        protected Int32 _ContentLifeTimeMinutes = 60;
        private LoadLocations _LoadLocation;
        protected Object _ObjectData;

        public DateTime LastRequestTime = DateTime.UtcNow;

        //====================================================================
        //  Accessors
        //====================================================================
        public Int32 ContentLifeTimeMinutes
        {
            get { return _ContentLifeTimeMinutes; }
            set { _ContentLifeTimeMinutes = value; }
        }

        /// <summary>
        /// The resource/context asset name that this load information refers to.
        /// </summary>
        public String AssetName { get { return _AssetName; } }

        /// <summary>
        /// The DateTime.UtcNow value for when this asset was first loaded.
        /// </summary>
        public DateTime LoadTime
        {
            get { return _LoadTime; }
            private set { _LoadTime = value; }
        }

        /// <summary>
        /// The relative location that the resource was successfully loaded from.
        /// </summary>
        public LoadLocations LoadLocation
        {
            get { return _LoadLocation; }
            private set { _LoadLocation = value; }
        }

        /// <summary>
        /// The resource data interpreted by this context asset type.
        /// </summary>
        public Object ObjectData
        {
            get { return _ObjectData; }
            set { _ObjectData = value; }
        }

        //====================================================================
        //  Constructors
        //====================================================================
        public LoadInformation( String assetName, Object objectData, Int32 lifeTimeInMinutes, LoadLocations loadStatus )
        {
            // String.Copy throws when assetName is null.
            _AssetName = String.Copy( assetName );
            LoadLocation = loadStatus;
            ObjectData = objectData;
            ContentLifeTimeMinutes = lifeTimeInMinutes;
            LoadTime = DateTime.UtcNow;
            // References are weak, so a component that is garbage-collected never keeps the asset
            // alive.
            _ScreenComponentReferences = new Dictionary<Int32, WeakReference>();
        }

        //====================================================================
        //  Public Methods
        //====================================================================
        /// <summary>
        /// Remove references that are no longer malleable.
        /// This may happen when the screen components that reference this asset have been garbage collected, so we do not want old, wrong, reference ID's.
        /// </summary>
        /// <returns>Count of references that are in use.</returns>
        public Int32 Cleanup()
        {
            if ( _ScreenComponentReferences != null )
            {
                // ToList takes a snapshot so entries can be removed without changing the
                // collection while it is enumerated.
                var deadReferences = _ScreenComponentReferences
                    .Where(a => !a.Value.IsAlive).ToList();

                if (deadReferences != null && deadReferences.Any())
                {
                    foreach (var s in deadReferences)
                    {
                        _ScreenComponentReferences.Remove(s.Key);
                    }
                }
            }

            // Returns 0 after Dispose, because the dictionary is set to null there.
            return _ScreenComponentReferences != null ? _ScreenComponentReferences.Count : 0;
        }

        public Boolean IsExpired()
        {
            var rValue = false;
            Boolean anyAlive = _ScreenComponentReferences != null &&
                               _ScreenComponentReferences.Values != null &&
                               _ScreenComponentReferences.Values.Any(a => a.IsAlive);

            // Expires only after the lifetime has passed and when nothing is alive or the load was
            // NOT_FOUND; for example 60 minutes with no live references expires at 60 minutes and
            // 1 second.
            if ((LoadLocation == LoadLocations.NOT_FOUND || !anyAlive) &&
                //Dispose of the content if it has been past it life time.
                _ContentLifeTimeMinutes - DateTime.UtcNow.Subtract(_LoadTime).TotalMinutes < 0)
            {
                rValue = true;
            }
            return rValue;
        }

        /// <summary>
        /// Adds a ScreenComponent reference to this context asset, thus preventing this asset from being unloaded until all components referencing this asset have been removed.
        /// </summary>
        /// <param name="screenComponent">The ScreenComponent to reference this asset.</param>
        /// <returns>true - reference added.  false - reference already exists or no references are tracked.</returns>
        public Boolean AddComponentReference( IScreenComponent screenComponent )
        {
            ResourceMessage.Msg( "ADD REFERENCE" );
            if (_ScreenComponentReferences != null)
            {
                // Keys are ObjectID, so two components sharing an ID count as one reference.
                if ( _ScreenComponentReferences. ContainsKey( screenComponent.ObjectID ) )
                {
                    ResourceMessage.Msg( "Reference for Component ID:{0}, in {1} already exists", 
                        screenComponent.ObjectID, AssetName );
                    return false;
                }
                ResourceMessage.Msg( "Adding reference for Component ID:{0}, to {1}", 
                    screenComponent.ObjectID, AssetName);
                _ScreenComponentReferences.Add( screenComponent.ObjectID, new WeakReference( screenComponent ) );
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// This method is used to remove an existing reference to this asset.
        /// </summary>
        ///<param name="screenComponent"></param>
        /// <returns>true - reference found and removed.  false - reference not found and nothing to remove.</returns>
        public Boolean RemoveComponentReference( IScreenComponent screenComponent )
        {
            ResourceMessage.Msg("REMOVE REFERENCE");
            ResourceMessage.Msg( "Removing references for Component ID:{0}, from {1}", 
                screenComponent.ObjectID, AssetName );
            if (_ScreenComponentReferences != null)
            {
                if ( !_ScreenComponentReferences.ContainsKey( screenComponent.ObjectID ) )
                {
                    ResourceMessage.Msg( "Reference not found" );
                    return false;
                }

                _ScreenComponentReferences.Remove( screenComponent.ObjectID );
                ResourceMessage.Msg( "Reference found and removed" );
                return true;
            }

            ResourceMessage.Msg("Reference not found");
            return false;
        }

        //====================================================================
        //  IDisposable
        //====================================================================
        public void Dispose()
        {
            _ScreenComponentReferences = null;
            // MASTER and RESOURCE data is not disposed here, but the reference to it is still
            // dropped below.
            if ( _LoadLocation != LoadLocations.MASTER )
            {
                // RESOURCE Objects that are IDisposable must be removed even though the entry is cached longer
                if ( _LoadLocation != LoadLocations.RESOURCE &&
                    _ObjectData is IDisposable)
                    ((IDisposable)_ObjectData).Dispose();
            }
            _LoadLocation = LoadLocations.NULL;
            _ObjectData = null;
        }
    }
}
