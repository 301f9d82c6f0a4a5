/*
 * Feeds variable values into a WayfindingComponent. Each supported variable name maps to a
 * resolver function that reads the value from the variable container, applies it to the component
 * (animation duration, gesture pan/zoom, GPS and beacon tracking and their intervals, last on-load
 * value, you-are-here location) and returns the event that signals later changes. ResolveVariables
 * runs every resolver once and registers a watcher that reruns it on change, while the labeled
 * you-are-here variable goes through a WayfindingLabelSet instead. The you-are-here location
 * combines both sources, preferring the plain variable, then the labeled one, then the map's
 * default.
 */
using Common.Component.Labeling;
using Common.DataManagement;
using Common.Engine;
using ContentManager.DataModel.Wayfinding;
using AlvoNo.Labeling;
using RENRORIX;
using RENRORIX.Contracts;
using System;
using System.Collections.Generic;

namespace AlvoNo.Wayfinding
{
    public class WayfindingVariableResolver : VariableResolver<WayfindingComponent>
    {
        #region Fields

        /// <summary>
        /// Variable names resolved by this class; they are registered as dictionary keys in
        /// RegisterVariableResolvers alongside fixed names such as _onload.
        /// </summary>
        public const string MapAnimationDurationVariable = "MapAnimationDuration";
        public const string CanPanZoomVariable = "CanPanZoom";
        public const string YAHGPSVariable = "YAHGPS";
        public const string YAHBeaconVariable = "YAHBeacon";

        /// <summary>
        /// Handles label-prefixed variables and calls back into ResolveLabeledVariable when a
        /// watched one changes; it is null once disposed, which ResolveLabeledVariable uses as its
        /// disposed check.
        /// </summary>
        private WayfindingLabelSet _WayfindingLabelSet;

        private readonly string _LabeledYahLocationVariable;

        /// <summary>
        /// Last values read for the labeled and plain you-are-here variables; while one is null,
        /// the fallback order in UpdateWayfindingYouAreHereLocation moves on to the next source.
        /// </summary>
        private MapLocation _LabeledVarYahLocation;

        private MapLocation _VarYahLocation;

        /// <summary>
        /// Maps each variable name to a function that applies its value and returns the change
        /// event to watch, or null when there is none.
        /// </summary>
        private Dictionary<string, Func<string, IMCPSystemEvent>> _VariableResolvers = new Dictionary<string, Func<string, IMCPSystemEvent>>();

        #endregion

        #region Constructor

        public WayfindingVariableResolver(WayfindingComponent visitor,
            IVariableContainer variableContainer,
            EventCollectionHelper eventCollectionHelper)
            : base(visitor, variableContainer, eventCollectionHelper)
        {
            // A MapContent is needed here for the label and the you-are-here variable name, so
            // construction fails without one.
            if (visitor.MapContent == null)
                throw new ArgumentNullException(nameof(visitor.MapContent));

            // The map's Label is used as the label prefix, falling back to its Name when no label
            // is set.
            var languageLabel = visitor.MapContent.Label ?? visitor.MapContent.Name;
            _WayfindingLabelSet = new WayfindingLabelSet(languageLabel, (labeledVarName) => ResolveLabeledVariable(labeledVarName), eventCollectionHelper);

            _LabeledYahLocationVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("YouAreHereLocation");

            // Registration runs last because it reads Visitor.MapContent, which is checked above.
            RegisterVariableResolvers();
        }

        #endregion

        #region Override IVariableVisitor

        public override void ResolveVariables()
        {
            // Resolve all variable names in the dictionary
            foreach (string variableName in _VariableResolvers.Keys)
            {
                // Passing true registers a watcher for each variable whose lookup returned an
                // event.
                ResolveVariable(variableName, true);
            }

            // The labeled you-are-here variable is not in the dictionary and is resolved
            // separately.
            ResolveLabeledVariable(_LabeledYahLocationVariable, true);
        }

        public override void Dispose()
        {
            if ((_VariableResolvers != null) && (EventCollectionHelper != null))
            {
                foreach (string varName in _VariableResolvers.Keys)
                {
                    // Watchers were added under the variable name as key, so removing by the same
                    // names detaches them.
                    EventCollectionHelper.Remove(varName);
                }

                _VariableResolvers = null;
            }

            _WayfindingLabelSet?.Dispose();
            _WayfindingLabelSet = null;

            base.Dispose();
        }

        #endregion

        #region Methods

        protected virtual void ResolveLabeledVariable(string labeledVarName, bool addWatcher = false)
        {
            if (_WayfindingLabelSet == null)
            {
                return;    // Object has already been disposed
            }

            if (string.IsNullOrWhiteSpace(labeledVarName))
            {
                return;
            }

            IMCPSystemEvent sysEvent = null;

            //Determine which labeled variable has changed.

            if (labeledVarName.Equals(_LabeledYahLocationVariable, StringComparison.CurrentCultureIgnoreCase))
            {
                // The boolean result is ignored; the update below works from whatever value was
                // stored and falls back when it is null.
                this.TryResolveMapLocationVariable(labeledVarName, out _LabeledVarYahLocation, out sysEvent);

                // Update the wayfinding YAH location.
                UpdateWayfindingYouAreHereLocation();
            }

            // If there is an event to watch for more updates.
            if (addWatcher && (sysEvent != null))
            {
                RENRORIXSystemEventCollection sysCollection = new RENRORIXSystemEventCollection();
                sysCollection.Add(sysEvent);

                // Changes to a labeled variable are watched through the label set, which calls
                // ResolveLabeledVariable again through the callback given at construction with
                // addWatcher left false, so the subscription is not duplicated.
                _WayfindingLabelSet.ListenForCollectionChanges(labeledVarName, sysCollection);
            }
        }

        protected virtual void ResolveVariable(string varName, bool addWatcher = false)
        {
            if (string.IsNullOrWhiteSpace(varName))
            {
                return;
            }

            IMCPSystemEvent sysEvent = null;

            // Find the function that was registered that processes this variable.
            if (_VariableResolvers.TryGetValue(varName, out Func<string, IMCPSystemEvent> resolver))
            {
                // Execute the function
                sysEvent = resolver.Invoke(varName);
            }

            // If there is an event to watch for more updates.
            if (addWatcher && (sysEvent != null))
            {
                RENRORIXSystemEventCollection sysCollection = new RENRORIXSystemEventCollection();
                sysCollection.Add(sysEvent);

                // The watcher reruns this method with addWatcher false, so each change reapplies
                // the value without adding another subscription.
                this.EventCollectionHelper.Add(varName, sysCollection, (sysEvents) => this.ResolveVariable(varName, false));
            }
        }

        protected bool TryResolveMapLocationVariable(string varName, out MapLocation varValue, out IMCPSystemEvent varEvent)
        {
            varValue = null;
            varEvent = null;

            if (string.IsNullOrWhiteSpace(varName))
            {
                return false;
            }

            string strValue;
            // True only when the variable exists and its text parses as a MapLocation; the
            // lookup's event is passed out for watching.
            return this.VariableContainer.TryGet(varName, out strValue, out varEvent)
                && MapLocation.TryParse(strValue, out varValue);
        }

        #region Custom Variable Resolvers

        private void RegisterVariableResolvers()
        {
            if (!string.IsNullOrWhiteSpace(this.Visitor.MapContent.YouAreHereVariableName))
            {
                // Dictionary.Add throws on a duplicate key, so a map whose you-are-here variable
                // name equals one of the fixed names below makes registration, and with it
                // construction, fail.
                _VariableResolvers.Add(this.Visitor.MapContent.YouAreHereVariableName, ResolveMapPathVariable);
            }
            _VariableResolvers.Add(WayfindingVariableResolver.MapAnimationDurationVariable, ResolveMapAnimationDurationVariable);
            _VariableResolvers.Add(WayfindingVariableResolver.CanPanZoomVariable, ResolveCanPanZoomVariable);

            _VariableResolvers.Add("_onload", ResolveOnLoadVariable);

            _VariableResolvers.Add(WayfindingVariableResolver.YAHGPSVariable, ResolveYAHGPSVariable);
            _VariableResolvers.Add(WayfindingVariableResolver.YAHBeaconVariable, ResolveYAHBeaconVariable);
            _VariableResolvers.Add("MINTIMEINTERVALMS", ResolveMinTimeIntervalVariable);
            _VariableResolvers.Add("MINMETERINTERVAL", ResolveMinMeterIntervalVariable);
            _VariableResolvers.Add("BACKGROUNDMINTIMEINTERVALMS", ResolveMinTimeBackgroundVariable);
            _VariableResolvers.Add("BACKGROUNDMINMETERINTERVAL", ResolveMinMeterBackgroundVariable);
            _VariableResolvers.Add("RUNGPSINBACKGROUND", ResolveRunInBackground);
        }

        private IMCPSystemEvent ResolveMapPathVariable(string varName)
        {
            IMCPSystemEvent sysEvent;

            //Viewer specific path.
            this.TryResolveMapLocationVariable(varName, out _VarYahLocation, out sysEvent);

            // Update the wayfinding YAH location.
            UpdateWayfindingYouAreHereLocation();

            return sysEvent;
        }

        /// <summary>
        /// Priority is the viewer variable, then the labeled variable, then the map's configured
        /// location; for example, if only the labeled variable holds a location, it wins even
        /// though it was resolved second.
        /// </summary>
        private void UpdateWayfindingYouAreHereLocation()
        {
            // If the variable was actually present then use it.
            if (_VarYahLocation != null)
            {
                this.Visitor.YouAreHereLocation = _VarYahLocation;
            }
            // If the labeled variable was actually present then use it.
            else if (_LabeledVarYahLocation != null)
            {
                this.Visitor.YouAreHereLocation = _LabeledVarYahLocation;
            }
            // Otherwise use the default.
            else
            {
                this.Visitor.YouAreHereLocation = this.Visitor.MapContent.YouAreHereLocation;
            }
        }

        private IMCPSystemEvent ResolveMapAnimationDurationVariable(string varName)
        {
            IMCPSystemEvent sysEvent;
            float pzDuration;
            // An unresolved or unparsable value sets the duration to 0.6 rather than leaving the
            // previous value.
            this.Visitor.PanZoomAnimationDuration = TryResolveFloatVariable(varName, out pzDuration, out sysEvent) ? pzDuration : 0.6f;

            return sysEvent;
        }

        private IMCPSystemEvent ResolveCanPanZoomVariable(string varName)
        {
            IMCPSystemEvent sysEvent;
            bool panZoom;
            // Gesture pan/zoom stays enabled unless the variable resolves to false.
            this.Visitor.CanGesturePanZoom = TryResolveBoolVariable(varName, out panZoom, out sysEvent) ? panZoom : true;

            return sysEvent;
        }

        private IMCPSystemEvent ResolveOnLoadVariable(string varname)
        {
            IMCPSystemEvent obtainedEvent;
            string op;
            // The raw text is passed on without parsing.
            this.VariableContainer.TryGet(varname, out op, out obtainedEvent);
            this.Visitor.LastOnLoadVariableValue = op;
            return obtainedEvent;
        }

        private IMCPSystemEvent ResolveYAHGPSVariable(string varName)
        {
            IMCPSystemEvent sysEvent;
            bool track;
            // Tracking with GPS, and with beacons below, is off unless the variable resolves to
            // true.
            this.Visitor.GpsLocationHandler.TrackYAHWithGPS = TryResolveBoolVariable(varName, out track, out sysEvent) ? track : false;

            return sysEvent;
        }

        private IMCPSystemEvent ResolveYAHBeaconVariable(string varName)
        {
            IMCPSystemEvent sysEvent;
            bool track;
            this.Visitor.GpsLocationHandler.TrackYAHWithBeacons = TryResolveBoolVariable(varName, out track, out sysEvent) ? track : false;

            return sysEvent;
        }

        private IMCPSystemEvent ResolveMinMeterIntervalVariable(string varName)
        {
            IMCPSystemEvent sysEvent;
            int minMeters;
            // Interval variables change the handler only when the value parses as an int;
            // otherwise the previous setting stays.
            if (this.TryResolveIntVariable(varName, out minMeters, out sysEvent))
            {
                this.Visitor.GpsLocationHandler.SetMinMeterIntervalGPS(minMeters, true);
            }

            return sysEvent;
        }

        private IMCPSystemEvent ResolveMinTimeIntervalVariable(string varName)
        {
            IMCPSystemEvent sysEvent;
            int minMilliseconds;
            if (this.TryResolveIntVariable(varName, out minMilliseconds, out sysEvent))
            {
                this.Visitor.GpsLocationHandler.SetMinTimeIntervalGPS(minMilliseconds, true);
            }

            return sysEvent;
        }

        private IMCPSystemEvent ResolveMinMeterBackgroundVariable(string varName)
        {
            IMCPSystemEvent sysEvent;
            int minMeters;
            if (this.TryResolveIntVariable(varName, out minMeters, out sysEvent))
            {
                this.Visitor.GpsLocationHandler.SetMinMeterIntervalBackgroundGPS(minMeters, true);
            }

            return sysEvent;
        }

        private IMCPSystemEvent ResolveMinTimeBackgroundVariable(string varName)
        {
            IMCPSystemEvent sysEvent;
            int minMilliseconds;
            if (this.TryResolveIntVariable(varName, out minMilliseconds, out sysEvent))
            {
                this.Visitor.GpsLocationHandler.SetMinTimeIntervalBackgroundGPS(minMilliseconds, true);
            }

            return sysEvent;
        }

        private IMCPSystemEvent ResolveRunInBackground(string varName)
        {
            IMCPSystemEvent sysEvent;
            bool toggle;
            // Like the interval resolvers, the background toggle is applied only when the value
            // parses; a missing one leaves the handler unchanged.
            if (this.TryResolveBoolVariable(varName, out toggle, out sysEvent))
            {
                this.Visitor.GpsLocationHandler.SetTrackGpsChangesInBackground(toggle, true);
            }

            return sysEvent;
        }
        #endregion

        #endregion
    }
}
