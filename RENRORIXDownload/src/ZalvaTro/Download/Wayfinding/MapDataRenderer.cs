/*
 * Renders wayfinding data (a route split into legs, a route's cost, per-leg features and the map's
 * asset locations) through a fixed order of protected hook calls, plus a JSON subclass that turns
 * those hooks into Newtonsoft.Json writer calls. Each public Render method in the abstract class
 * calls one Start hook with the target stream, then nested Start/Write/End hooks for legs, points
 * or assets, and finally the matching End hook with the stream. The base hooks do nothing, so a
 * subclass overrides only what it emits. The JSON subclass keeps its writers in two fields created
 * by the Start hook and released by the End hook of each Render call, so every Render call writes
 * one complete JSON document and one instance must not run two Render calls at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using static Logging;
using ZalvaTro.Wayfinding;
using Common;
using ContentManager.DataModel.Wayfinding;

using SbJson = Newtonsoft.Json;

namespace ZalvaTro.Download.Wayfinding
{ // namespace ZalvaTro.Download.Wayfinding
    /// <summary>
    /// Emits each Render call as one JSON value: an array of leg objects for routes and features, a
    /// single object for cost, and an array of property objects for locations.
    /// </summary>
    internal class MapDataJsonRenderer : MapDataRenderer
    { // class MapDataJsonRenderer

        /// <summary>
        /// Live only between a Start hook that calls StartDocument and the End hook that calls
        /// EndDocument; every other hook needs it to be non-null.
        /// </summary>
        private SbJson.JsonTextWriter _writer;
        private StreamWriter _streamWriter;

        public MapDataJsonRenderer(MapDataRetriever retriever)
            : base(retriever)
        { // constructor
        } // constructor

        protected override void StartRoute(Stream stream)
        { // override void StartRoute
            this.StartDocument(stream);

            _writer.WriteStartArray();
        } // override void StartRoute

        private void StartDocument(Stream stream)
        { // void StartDocument
            // The last argument (leaveOpen = true) keeps the caller's stream open when this
            // StreamWriter is closed, and the 1024-character buffer holds text until the writer is
            // flushed or closed.
            _streamWriter = new StreamWriter(stream, System.Text.Encoding.UTF8, 1024, true);
            // CloseOutput = false stops the JSON writer from closing the StreamWriter, which
            // EndDocument closes itself.
            _writer = new SbJson.JsonTextWriter(_streamWriter) { CloseOutput = false };
        } // void StartDocument

        private void EndDocument()
        { // void EndDocument()
            // Closing the StreamWriter flushes its buffered JSON into the caller's stream and,
            // because of leaveOpen, leaves that stream open. Both fields are then set to null, so
            // the next Start hook builds fresh writers.
            _streamWriter.Close();
            _streamWriter = null;

            _writer.Close();
            _writer = null;
        } // void EndDocument()

        protected override void EndRoute(Stream stream)
        { // override void EndRoute
            // Closes the array opened in StartRoute. All leg objects must already be closed by
            // EndRouteLeg, or the writer is left at the wrong nesting level.
            _writer.WriteEndArray();
            this.EndDocument();
        } // override void EndRoute

        protected override void StartRouteLeg()
        { // override void StartRouteLeg
            _writer.WriteStartObject();
        } // override void StartRouteLeg

        /// <summary>
        /// The key comes from MapDataRenderer.LegIndexKey, so a leg on floor 2 starts as
        /// {"Index":2,"Zone":"A", ...}.
        /// </summary>
        protected override void WriteIndexToLeg(string key, int value)
        { // override void WriteIndexToLeg
            _writer.WritePropertyName(key);
            _writer.WriteValue(value);
        } // override void WriteIndexToLeg

        protected override void WriteZoneToLeg(string key, string value)
        { // override void WriteZoneToLeg
            _writer.WritePropertyName(key);
            _writer.WriteValue(value);
        } // override void WriteZoneToLeg

        protected override void WriteBackgroundUrlToLeg(string key, string value)
        { // override void WriteBackgroundUrlToLeg
            _writer.WritePropertyName(key);
            _writer.WriteValue(value);
        } // override void WriteBackgroundUrlToLeg

        /// <summary>
        /// Adds "Locations":[ inside the current leg object; WriteLocationToLeg then appends one
        /// {"X":..,"Y":..} object per route point, for example {"X":1.5,"Y":3.0}.
        /// </summary>
        protected override void StartRouteLegLocations()
        { // override void StartRouteLegLocations
            _writer.WritePropertyName(LocationsKey);
            _writer.WriteStartArray();
        } // override void StartRouteLegLocations

        protected override void WriteLocationToLeg(double x, double y)
        { // override void WriteLocationToLeg
            _writer.WriteStartObject();
            _writer.WritePropertyName("X");
            _writer.WriteValue(x);
            _writer.WritePropertyName("Y");
            _writer.WriteValue(y);
            _writer.WriteEndObject();
        } // override void WriteLocationToLeg

        protected override void EndRouteLegLocations()
        { // override void EndRouteLegLocations
            _writer.WriteEndArray();
        } // override void EndRouteLegLocations

        protected override void EndRouteLeg()
        { // override void EndRouteLeg
            _writer.WriteEndObject();
        } // override void EndRouteLeg

        /// <summary>
        /// Writes the whole cost object in one call, e.g. weight 12.5, 1 floor and 2 zones give
        /// {"Weight":12.5,"Floors":1,"Zones":2}; EndCost adds only the closing brace.
        /// </summary>
        protected override void StartCost(Stream stream, double weight, int floorMagnitude, int zoneMagnitude)
        { // override void StartCost
            this.StartDocument(stream);

            _writer.WriteStartObject();

            _writer.WritePropertyName(CostWeightKey);
            _writer.WriteValue(weight);
            _writer.WritePropertyName(CostFloorsKey);
            _writer.WriteValue(floorMagnitude);
            _writer.WritePropertyName(CostZonesKey);
            _writer.WriteValue(zoneMagnitude);
        } // override void StartCost

        protected override void EndCost(Stream stream)
        { // override void EndCost
            _writer.WriteEndObject();

            this.EndDocument();
        } // override void EndCost

        protected override void StartFeatures(Stream stream)
        { // override void StartFeatures
            this.StartDocument(stream);

            _writer.WriteStartArray();
        } // override void StartFeatures

        protected override void StartFeaturesLeg()
        { // override void StartFeaturesLeg
            _writer.WriteStartObject();
        } // override void StartFeaturesLeg

        protected override void StartFeaturesLegPoints()
        { // override void StartFeaturesLegPoints
            _writer.WritePropertyName(FeaturesKey);
            _writer.WriteStartArray();
        } // override void StartFeaturesLegPoints

        /// <summary>
        /// Floor and Zone are written first, and WritePropertyToFeaturePoint then adds the point's
        /// feature fields to the same object until EndFeaturePoint closes it.
        /// </summary>
        protected override void StartFeaturePoint(int floor, string zone)
        { // override void StartFeaturePoint
            _writer.WriteStartObject();

            _writer.WritePropertyName("Floor");
            _writer.WriteValue(floor);

            _writer.WritePropertyName("Zone");
            _writer.WriteValue(zone);
        } // override void StartFeaturePoint

        protected override void WritePropertyToFeaturePoint(string key, string value)
        { // override void WritePropertyToFeaturePoint
            _writer.WritePropertyName(key);
            _writer.WriteValue(value);
                
        } // override void WritePropertyToFeaturePoint

        protected override void EndFeaturePoint()
        { // override void EndFeaturePoint
            _writer.WriteEndObject();
        } // override void EndFeaturePoint

        protected override void EndFeaturesLegPoints()
        { // override void EndFeaturesLegPoints
            _writer.WriteEndArray();
        } // override void EndFeaturesLegPoints

        protected override void EndFeaturesLeg()
        { // override void EndFeaturesLeg
            _writer.WriteEndObject();
        } // override void EndFeaturesLeg

        protected override void EndFeatures(Stream stream)
        { // override void EndFeatures
            _writer.WriteEndArray();

            this.EndDocument();
        } // override void EndFeatures

        protected override void StartLocations(Stream stream)
        { // override void StartLocations
            this.StartDocument(stream);

            _writer.WriteStartArray();
        } // override void StartLocations

        protected override void StartLocation()
        { // override void StartLocation
            _writer.WriteStartObject();
        } // override void StartLocation

        /// <summary>
        /// Every location property is written as a JSON string, whatever its content.
        /// </summary>
        protected override void WritePropertyToLocation(string key, string value)
        { // override void WritePropertyToLocation
            _writer.WritePropertyName(key);
            _writer.WriteValue(value);
        } // override void WritePropertyToLocation

        protected override void EndLocation()
        { // override void EndLocation
            _writer.WriteEndObject();
        } // override void EndLocation

        protected override void EndLocations(Stream stream)
        { // override void EndLocations
            _writer.WriteEndArray();

            this.EndDocument();
        } // override void EndLocations

    } // class MapDataJsonRenderer
		
    /// <summary>
    /// Drives the traversal order for every output format; subclasses supply the output by
    /// overriding the virtual Start, Write and End hooks, all of which do nothing here.
    /// </summary>
    public abstract class MapDataRenderer
    { // class MapDataRenderer

        /// <summary>
        /// Supplies the content, floor data, cost calculator, comparer and context used by all four
        /// Render methods.
        /// </summary>
        protected readonly MapDataRetriever _retriever;

        public MapDataRenderer(MapDataRetriever retriever)
        { // constructor

            // Rejected here so no Render method has to check _retriever for null later.
            if (retriever == null)
            { // if
                throw new ArgumentNullException("retriever");

            } // if

            _retriever = retriever;

            

        } // constructor

        #region
        /// <summary>
        /// Property names shared with subclasses; the JSON renderer writes them as keys. LegKey and
        /// FeatureFloorKey both hold "Floor".
        /// </summary>
        public const String LocationKey = "Location";
        public const String LocationXKey = "X";
        public const String LocationYKey = "Y";

        public const String RouteKey = "Route";

        public const String CostKey = "Cost";
        public const String CostWeightKey = "Weight";
        public const String CostFloorsKey = "Floors";
        public const String CostZonesKey = "Zones";

        public const String LegsKey = "Legs";
        public const String LegKey = "Floor";
        public const String LegIndexKey = "Index";
        public const String LegZoneKey = "Zone";
        public const String LegBackgroundUrlKey = "BackgroundUrl";

        public const String FeaturesKey = "Features";
        public const String FeatureKey = "Feature";
        public const String FeatureFloorKey = "Floor";
        public const String FeatureZoneKey = "Zone";

        public const String LocationsKey = "Locations";
        #endregion

        #region Route

        /// <summary>
        /// Each loop pass first restricts the enumerator to its current zone, renders that stretch
        /// as one leg, then moves to the next zone. If IsComplete is already true, only the start
        /// and end hooks run, which gives "[]" in JSON.
        /// </summary>
        public void RenderRoute(RoutePointEnumerator iterator, Stream stream)
        { // void RenderRoute

            this.StartRoute(stream);

            while (!iterator.IsComplete)
            { // while

                iterator.RestrictToCurrentZone();

                this.RenderRouteLeg(iterator);

                iterator.AdvanceNextZone();

            } // while

            this.EndRoute(stream);

        } // void RenderRoute

        protected virtual void StartRoute(Stream stream) { return; }

        private void RenderRouteLeg(RoutePointEnumerator iterator)
        { // void RenderRouteLeg

            this.StartRouteLeg();

            // A leg's floor and zone come from the enumerator's StartPoint, not from each point
            // inside the leg.
            this.RenderCommonLegProperties(iterator.StartPoint.Location.FloorIndex, iterator.StartPoint.Location.Zone);

            this.StartRouteLegLocations();

            // CurrentPoints is read after RestrictToCurrentZone, so only the points of this leg's
            // zone are written.
            foreach (var point in iterator.CurrentPoints)
            { // loop

                this.WriteLocationToLeg(point.Location.X, point.Location.Y);

            } // loop

            this.EndRouteLegLocations();

            this.EndRouteLeg();

        } // void RenderRouteLeg

        protected virtual void StartRouteLeg() { return; }

        private void RenderCommonLegProperties(int floor, String zone)
        { // void RenderCommonLegProperties
            // Picks the background URL by floor index, and only when FloorUrls exists and holds
            // more than floor entries. For example, with 3 URLs, floor 3 gives null and the leg
            // has no BackgroundUrl. A negative floor passes this check and makes ElementAt throw.
            ContentManager.DataModel.DynamicUrl floorUrl =
                _retriever.Content.FloorUrls != null && floor < _retriever.Content.FloorUrls.Count()
                ? _retriever.Content.FloorUrls.ElementAt(floor) : null;

            this.WriteIndexToLeg(MapDataRenderer.LegIndexKey, floor);
            this.WriteZoneToLeg(MapDataRenderer.LegZoneKey, zone);

            // BackgroundUrl is the only optional leg property; Index and Zone are always written.
            if (floorUrl != null)
            { // if

                this.WriteBackgroundUrlToLeg(MapDataRenderer.LegBackgroundUrlKey, floorUrl.ToUrlString(_retriever.Context));

            } // if

        } // void RenderCommonLegProperties

        protected virtual void WriteIndexToLeg(String key, int value) { return; }

        protected virtual void WriteZoneToLeg(String key, String value) { return; }

        protected virtual void WriteBackgroundUrlToLeg(String key, String value) { return; }

        protected virtual void WriteLocationToLeg(Double x, Double y) { return; }

        protected virtual void StartRouteLegLocations() { return; }

        protected virtual void EndRouteLegLocations() { return; }

        protected virtual void EndRouteLeg() { return; }

        protected virtual void EndRoute(Stream stream) { return; }

        #endregion

        #region Cost

        /// <summary>
        /// Has no nested hooks: the three cost figures go to StartCost, and EndCost follows at
        /// once. route.Cost must be non-null.
        /// </summary>
        public void RenderCost(Route route, Stream stream)
        { // void RenderCost

            this.StartCost(stream, route.Cost.Weight, route.Cost.FloorMagnitude, route.Cost.ZoneMagnitude);

            this.EndCost(stream);

        } // void RenderCost

        protected virtual void StartCost(Stream stream, double weight, int floorMagnitude, int zoneMagnitude) { return; }

        protected virtual void EndCost(Stream stream) { return; }

        #endregion

        #region Features

        /// <summary>
        /// A null iterator still produces the start and end hooks, so callers get an empty feature
        /// list ("[]" in JSON) rather than no output.
        /// </summary>
        public void RenderFeatures(RoutePointEnumerator iterator, Stream stream)
        { // void RenderFeatures

            this.StartFeatures(stream);

            if (iterator != null)
            { // if

                // The feature set is built from the same kind of route iterator as RenderRoute,
                // plus the retriever's cost calculator and context. Each of its legs becomes one
                // leg object.
                foreach (var legFeatures in new RouteFeatureSetBuilder(iterator, _retriever.CostCalculator, _retriever.Context)
                                                .CreateRouteFeatureSet().Legs)
                { // loop

                    this.RenderLegFeatures(legFeatures);

                } // loop

            } // if

            this.EndFeatures(stream);

        } // void RenderFeatures

        protected virtual void StartFeatures(Stream stream) { return; }

        private void RenderLegFeatures(RouteLegFeatureSet legFeatures)
        { // void RenderLegFeatures

            this.StartFeaturesLeg();

            // Uses the same index, zone and background-URL logic as route legs, so feature legs
            // and route legs carry the same properties for the same floor.
            this.RenderCommonLegProperties(legFeatures.Floor, legFeatures.Zone);

            this.StartFeaturesLegPoints();

            // Only points with breadcrumbs are emitted. A leg whose points have none still
            // appears, with an empty Features array.
            foreach (var pointFeatures in legFeatures.Points.Where(pf => pf.HasBreadcrumbs))
            { // loop

                this.RenderPointFeatures(pointFeatures);

            } // loop

            this.EndFeaturesLegPoints();

            this.EndFeaturesLeg();

        } // void RenderLegFeatures

        protected virtual void StartFeaturesLeg() { return; }

        protected virtual void StartFeaturesLegPoints() { return; }

        private void RenderPointFeatures(RoutePointFeatureSet featureSet)
        { // void RenderPointFeatures

            this.StartFeaturePoint(featureSet.Point.Location.FloorIndex, featureSet.Point.Location.Zone);

            foreach (var name in featureSet.FieldNames)
            { // loop

                // Each field's value is fetched through ValueI18n by field name and passed on as a
                // string.
                var value = featureSet.ValueI18n(name);

                this.WritePropertyToFeaturePoint(name, value);

            } // loop

            this.EndFeaturePoint();

        } // void RenderPointFeatures

        protected virtual void EndFeaturesLegPoints() { return; }

        protected virtual void WritePropertyToFeaturePoint(String key, String value) { return; }

        protected virtual void StartFeaturePoint(int floor, String zone) { return; }

        protected virtual void EndFeaturePoint() { return; }

        protected virtual void EndFeaturesLeg() { return; }

        protected virtual void EndFeatures(Stream stream) { return; }

        #endregion

        #region Locations

        /// <summary>
        /// For each floor asset the retriever fills a new key/value dictionary, and every pair
        /// becomes one property of that asset's location entry. When wantCost is set, route-cost
        /// data is added to the same dictionary.
        /// </summary>
        public void RenderLocations(Stream stream, Boolean wantCost)
        { // void RenderLocations

            this.StartLocations(stream);

            foreach (ZalvaTro.Wayfinding.Asset asset in _retriever.FloorData.Assets.Select(a => a.ToImpl()))
            { // each asset

                this.StartLocation();
                
                // A fresh dictionary per asset keeps one asset's properties from leaking into the
                // next. Keys are matched with ContentManager.DataModel.Event.Comparer.
                Dictionary<String, String> pairs = new Dictionary<string, string>(ContentManager.DataModel.Event.Comparer);
                
                _retriever.GetAssetData(asset, pairs);

                // The && short-circuits, so GetRouteCostData runs only when wantCost is true. If
                // it returns false, a warning is logged and the asset is still written with
                // whatever pairs were collected.
                if (wantCost && !_retriever.GetRouteCostData(asset, _retriever.CostComparer, pairs))
                { // if

                    Logger.Warn("ContentDataRetriever.MapLocations couldn't retrieve route for asset \"" + asset + "\".");

                } // if

                foreach (var pair in pairs)
                { // loop

                    this.WritePropertyToLocation(pair.Key, pair.Value);

                } // loop

                this.EndLocation();


            } // each asset


            this.EndLocations(stream);

        } // void RenderLocations

        protected virtual void StartLocations(Stream stream) { return; }

        protected virtual void StartLocation() { return; }

        protected virtual void WritePropertyToLocation(String key, String value) { return; }

        protected virtual void EndLocation() { return; }

        protected virtual void EndLocations(Stream stream) { return; }

        #endregion

    } // class MapDataRenderer

} // namespace ZalvaTro.Download.Wayfinding
