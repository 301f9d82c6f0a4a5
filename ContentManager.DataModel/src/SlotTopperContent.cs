#region Using

using System;
using System.Collections.Generic;
using ContentManager.DataModel.Progressive;
using ContentManager.Util;
using System.Collections.Concurrent;

#endregion

namespace ContentManager.DataModel
{
    #region Types

    /// <summary>
    /// Provides the information pertinent to a slot topper playback instance.
    /// </summary>
    public class SlotTopperContent : InteractiveContent 
    {
        #region Constructor

        /// <summary>
        /// Intializes a new instance of the class.
        /// </summary>
        public SlotTopperContent()
        {
        }

        #endregion

        #region Properties

        #region Configuration
        
        /// <summary>
        /// How long to display this item after no interactivity fires IPlayer.UserInteracted() waiting for completion of hotspot scripts.
        /// </summary>
        /// <remarks>
        /// <para>This property is redundant with <see cref="IContentSettings.Duration"/> for serialization purposes.</para>
        /// <para>This property is overridden for XML serialization.</para>
        /// <para>Specify <see cref="TimeSpan.Zero"/> to indefinitely wait for completion of scripts.</para>
        /// </remarks>
        [System.Xml.Serialization.XmlIgnore]
        public override TimeSpan IdleTimerDuration 
        {
            get { return base.IdleTimerDuration; } 
            set{ base.IdleTimerDuration = value; }
        }

        /// <summary>
        /// Getes the default duration of Slot Toper.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override TimeSpan DefaultDuration
        {
            get { return TimeSpan.FromMinutes(10);}
        }
        #endregion
        #region Dynamic Bitmap Font
        /// <summary>
        /// The url of the Dynamic URL used to retrieve the URL for the Bitmap Font.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override DynamicUrl DynamicUrl 
        { 
            get
            { return base.DynamicUrl;}
            set
            {
                base.DynamicUrl = value;  
            }
        }
     
        #endregion
        #region Odometer

        /// <summary>
        /// The type of the Odometer configuration
        /// </summary>
        [ExternalProperty("property_odometerType", false, 100, "display")]
        public virtual OdometerType OdometerType
        {
            get { return _odometerType; }
            set { ProcessChange(ref _odometerType, value, "Odometer type"); }
        }
   
        /// <summary>
        /// The type of justification for the Odometer (Left/Right)
        /// </summary>
        [ExternalProperty("property_odometerJustify", false, 110, "display")]
        public virtual OdoJustify Justify
        {
            get { return _justify; }
            set { ProcessChange(ref _justify, value, "Justify"); }
        }

        /// <summary>
        /// The optimum number of digits for the odometer
        /// </summary>
        [ExternalProperty("property_optimumDigits", false, 170, "display")]
        public virtual int OptimumDigits
        {
            get { return _optimumDigits; }
            set { ProcessChange(ref _optimumDigits, value, "Optimum digits"); }
        }

        /// <summary>
        /// Determines whether to diplay the currency symbol on the odometer. 
        /// </summary>
        [ExternalProperty("property_displayCurrencySymbol", false, 120, "display")]
        public virtual bool DisplayCurrencySymbol
        {
            get { return _displayCurrencySymbol; }
            set { ProcessChange(ref _displayCurrencySymbol, value, "Display currency symbol"); }
        }

        /// <summary>
        /// Determines whether the the currency symbol will be inline after the value - inline. This is deprecated in the new odometer design. 
        /// </summary>
        [ExternalProperty("property_trailingCurrencySymbol", false, 130, "display")]
        public virtual bool TrailingCurrencySymbol
        {
            get { return _trailingCurrencySymbol; }
            set { ProcessChange(ref _trailingCurrencySymbol, value, "Trailing currency symbol"); }
        }
        
        /// <summary>
        /// Determins whether the the fractionals will be shown for the odometer.
        /// </summary>
        [ExternalProperty("property_displayFractionals", false, 140, "display")]
        public virtual bool DisplayFractionals
        {
            get { return _displayFractionals; }
            set { ProcessChange(ref _displayFractionals, value, "Display fractionals"); }
        }

        /// <summary>
        /// Defeines whether the fractionals will be incremented in the odometer. 
        /// </summary>
        [ExternalProperty("property_incrementFractionals", false, 150, "display")]
        public virtual bool IncrementFractionals
        {
            get { return _incrementFractionals; }
            set { ProcessChange(ref _incrementFractionals, value, "Increment fractionals"); }
        }

        /// <summary>
        /// Determines whether the separators (ex.  commas) will be shown on the odometer ( ex 1,000,000 vs 1000000). 
        /// </summary>
        [ExternalProperty("property_displaySeparators", false, 160, "display")]
        public virtual bool DisplaySeparators
        {
            get { return _displaySeparators; }
            set { ProcessChange(ref _displaySeparators, value, "Display separators"); }
        }

        /// <summary>
        /// Defines the snap threshold that reveals the fractional part of a meter to the
        /// user as it's filling during the win ramp
        /// </summary>
        [ExternalProperty("property_snapThreshold", false, 180, "display")]
        public virtual decimal SnapThreshold
        {
            get { return _snapThreshold; }
            set { ProcessChange(ref _snapThreshold, value, "Snap threshold"); }
        }
        #endregion
        #region Bitmap Font file

        /// <summary>
        /// The uri of the bitmap font to use for the player
        /// </summary>
        [ExternalProperty("property_bitmapFontLocation", false)]
        public virtual DynamicUrl BitmapFontLocation
        {
            get { return _bitmapFontLocation; }
            set
            {
                if (value != null)
                {
                    // The font is always deployed by copying its source, whatever the caller set;
                    // the passed object itself is changed.
                    value.DeploymentBehavior = DeploymentBehavior.CopySource;
                }
                ProcessChange(ref _bitmapFontLocation, value, "Bitmap font", BaseLevel.Changed);
            }
        }
     
        #endregion
        #region Meter snapshot

        /// <summary>
        /// The URL of the ISeriesMeterSnapshot file use to query for progressive data.
        /// </summary>
        [ExternalProperty("property_meterLocation", false, true)]
        public virtual DynamicUrl MeterUrl
        {
            get { return _meterUrl; }
            set
            {
                ProcessChange(ref _meterUrl, value, "Meter", BaseLevel.Changed);
            }
        }

        /// <summary>
        /// The amount of time to determine if the meter snapshot file is stale and to initiate extrapolation algorithm
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [ExternalProperty("property_staleMeterTimeout")]
        public virtual TimeSpan StaleMeterTimeout
        {
            get { return TimeSpan.FromTicks(StaleMeterTimeoutTicks); }
            // Duration() drops the sign, so a timeout of -5 minutes is stored as 5 minutes.
            set { StaleMeterTimeoutTicks = value.Duration().Ticks; }
        }

        /// <summary>
        /// The amount of time to determine if the meter snapshot file is stale and to initiate extrapolation algorithm
        /// </summary>
        public virtual long StaleMeterTimeoutTicks
        {
            get { return _staleMeterTimeoutTicks; }
            set { ProcessChange(ref _staleMeterTimeoutTicks, value, "Stale meter timeout"); }
        }

        #endregion
        #region Slot Topper Layout

        /// <summary>
        /// Defines the layout of the control including positioning of progressive, header, and history information.
        /// </summary>
        public virtual SlotTopperLayout Layout
        {
            get
            {
                // Created on first read, so Layout never returns null. The back-reference lets the
                // layout reach this content.
                if (_layout == null)
                {
                    _layout = new SlotTopperLayout();
                    _layout.SlotTopperContent = this;
                }
                return _layout;
            }
            set
            {
                ProcessAssociationChange(ref _layout, value, "Layout");
                // A null layout is accepted; the next read then creates a fresh one.
                if (_layout != null)
                {
                    _layout.SlotTopperContent = this;
                }
            }
        }
        #endregion

        #region Alternate Content

        /// <summary>
        /// The alternate content for the slot topper.  This is only used if the progressive
        /// data is unable to be retrieved.
        /// </summary>
        [ExternalProperty("property_alternateContent")]
        public virtual string AlternateContentUniqueId
        {
            get
            {
                // Guid.Empty stands for no alternate content and is reported as null.
                var result = FindContent("Alternate");
                return Guid.Empty.Equals(result)
                  ? null
                  : result.ToString();
            }
            set
            {
                // The empty GUID string, null and "" all clear the alternate content.
                string result = value == Guid.Empty.ToString()
                  ? null
                  : value;
                // SetContent is skipped when the value is unchanged.
                if (result != AlternateContentUniqueId)
                {
                    // A non-empty string that is not a GUID makes the Guid constructor throw
                    // FormatException.
                    SetContent("Alternate", string.IsNullOrEmpty(result) ? Guid.Empty : new Guid(result), "Alternate content");
                }
            }
        }
        #endregion

        /// <summary>
        /// If true, the content external behaviors will be forwarded down to the Main Player,
        /// allowing you to use built in behaviors.  This can easily overwrite external properties 
        /// from the Slot Topper's hotspot sequences, so it must be used with caution.
        /// </summary>
        public virtual bool ForwardPlayBehaviors
        {
            get { return _forwardPlayBehaviors; }
            set { ProcessChange(ref _forwardPlayBehaviors, value, "Forward play behaviors"); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Processes the specified dynamically-specified values.
        /// </summary>
        /// <param name="context">The context of the operation.</param>
        public override void ResolveFromVariables(IPlayerContext context)
        {
            base.ResolveFromVariables(context);
            foreach (var pmd in Layout.Progressives)
            {
                pmd.ResolveFromVariables(context);
            }
            foreach (var ffid in Layout.HeaderItemData)
            {
                ffid.ResolveFromVariables(context);
            }
        }

        /// <summary>
        /// Gets the unique identifiers and row version numbers of the containees and the container.
        /// </summary>
        /// <returns>The unique identifiers and row version numbers of the containees and the container.</returns>
        public override System.Collections.Generic.IDictionary<Guid, int> GetDatabaseVersionData()
        {
            var result = base.GetDatabaseVersionData();
            // The single layout's row version travels under the Guid.Empty key. SetRowVersion
            // reads that key back.
            if (_layout != null) result[Guid.Empty] = _layout.RowVersion;
            return result;
        }

        /// <summary>
        /// Sets the row versions for the item and the specified contained items.
        /// </summary>
        /// <param name="versionData">The unique identifiers and row version numbers to assign</param>
        public override void SetRowVersion(IDictionary<Guid, int> versionData)
        {
            base.SetRowVersion(versionData);
            int rowVersion;
            if (_layout != null
                && versionData.TryGetValue(Guid.Empty, out rowVersion))
            {
                // The version is passed on under the layout's own identifier, which is the key the
                // layout expects.
                var dict = new Dictionary<Guid, int> { { _layout.UniqueId, rowVersion } };
                _layout.SetRowVersion(dict);
            }
        }

        /// <summary>
        /// Updates any references to the contained items according to the identifer mapping.
        /// </summary>
        /// <param name="idMapping">The unique identifier of the old item keyed by the one of the new item.</param>
        public virtual void UpdateReferences(IDictionary<Guid, Guid> idMapping)
        {
            Guid newId;
            // newId is reused as the lookup result. The reference is replaced only when the
            // current id parses and appears in the mapping.
            if ((Guid.TryParse(AlternateContentUniqueId, out newId) && idMapping.TryGetValue(newId, out newId)))
                AlternateContentUniqueId = newId.ToString();
        }

        /// <summary>
        /// Copies the specified instance to this instance.
        /// </summary>
        /// <param name="source">The instance to copy.</param>
        public override void Assign(object source)
        {
            // Shortcut.
            if (this == source) return;

            // Assign base level properties.
            base.Assign(source);

            //and our properties...
            var toCopyFrom = (SlotTopperContent)source;
            // When Cloning, the URLs and layout are cloned; otherwise the references are shared
            // with the source.
            MeterUrl = Cloning ? Clone(toCopyFrom.MeterUrl) : toCopyFrom.MeterUrl;
            BitmapFontLocation = Cloning ? Clone(toCopyFrom.BitmapFontLocation) : toCopyFrom.BitmapFontLocation;
            // The Layout setter points the layout's back-reference at this instance, including a
            // layout shared with the source.
            Layout = Cloning ? Clone(toCopyFrom.Layout) : toCopyFrom.Layout;
            StaleMeterTimeout = toCopyFrom.StaleMeterTimeout;
            ExtrapolationAlgorithm = toCopyFrom.ExtrapolationAlgorithm;
            AlternateContentUniqueId = toCopyFrom.AlternateContentUniqueId;
            ForwardPlayBehaviors = toCopyFrom.ForwardPlayBehaviors;
            Justify = toCopyFrom.Justify;
            DisplayCurrencySymbol = toCopyFrom.DisplayCurrencySymbol;
            DisplayFractionals = toCopyFrom.DisplayFractionals;
            IncrementFractionals = toCopyFrom.IncrementFractionals;
            DisplaySeparators = toCopyFrom.DisplaySeparators;
            OdometerType = toCopyFrom.OdometerType;
            OptimumDigits = toCopyFrom.OptimumDigits;
            SnapThreshold = toCopyFrom.SnapThreshold;
            TrailingCurrencySymbol = toCopyFrom.TrailingCurrencySymbol;
        }

        /// <summary>
        /// Sets if and how a progressive bar will extrapolate past a snapshot file update interval
        /// if there is no hit to the slot machine for some amount of time.
        /// </summary>
        public virtual ProgressiveMeterExtrapolationAlgorithm ExtrapolationAlgorithm
        {
            get { return _extrapolationAlgorithm; }
            set { ProcessChange(ref _extrapolationAlgorithm, value, "Extrapolation algorithm"); }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Gets each URL that the Content serves.
        /// </summary>
        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                var urls = base.Urls;
                // The meter and font URLs are served in addition to the base content's URLs.
                if (MeterUrl != null) urls.Add(MeterUrl);
                if (BitmapFontLocation != null) urls.Add(BitmapFontLocation);
                return urls;
            }
        }

        /// <summary>
        /// Gets a collection of ILevel instances reflecting the states of containees
        /// that must be serialized, transferred, and persisted along with the state of the container. 
        /// </summary>
        /// <remarks>
        /// Every containee must be accounted for in this
        /// collection, otherwise its state will not be persisted.
        /// </remarks>
        protected override System.Collections.Generic.IList<ILevel> DependentPersistentItems
        {
            get
            {
                var result = new List<ILevel>(base.DependentPersistentItems);
                // The Layout getter never returns null, so the layout is always persisted with the
                // container.
                if (Layout != null)
                {
                    result.Add(Layout);
                }
                if (MeterUrl != null)
                {
                    result.Add(MeterUrl);
                }
                if (BitmapFontLocation != null)
                {
                    result.Add(BitmapFontLocation);
                }
                return result;
            }
        }
        #endregion

        #region Progressive File Data

        /// <summary>
        /// Gets the shared progressive jackpot data held for the specified data source.
        /// </summary>
        /// <param name="dataSourceKey">The key of the data source.</param>
        /// <returns>The jackpot data, or null if none is held.</returns>
        public virtual ProgressiveJackpots GetProgressiveFileData(string dataSourceKey)
        {
            lock (_progressiveDictionaryLock)
            {
                ProgressiveJackpots jackpots;
                // Keys are upper-cased, so lookups ignore case. ToUpper uses the current culture,
                // and a null key throws NullReferenceException.
                _fileBasedProgressiveData.TryGetValue(dataSourceKey.ToUpper(), out jackpots);
                return jackpots;
            }
        }

        /// <summary>
        /// Adds the jackpot data for the specified data source, or replaces older data held for it.
        /// </summary>
        /// <param name="dataSourceKey">The key of the data source.</param>
        /// <param name="newJackpotData">The jackpot data to hold.</param>
        /// <returns>Whether the operation succeeded.</returns>
        public virtual bool AddUpdateProgressiveFileData(string dataSourceKey, ProgressiveJackpots newJackpotData)
        {
            try
            {
                lock (_progressiveDictionaryLock)
                {
                    ProgressiveJackpots existing;
                    // The lock makes the lookup and the replace-or-add one atomic step across
                    // threads.
                    if (_fileBasedProgressiveData.TryGetValue(dataSourceKey.ToUpper(), out existing))
                    {
                        // Only data with a later RetrievalTime replaces what is held. Equal or
                        // older data is dropped, yet the call still returns true.
                        if (existing.RetrievalTime < newJackpotData.RetrievalTime)
                            _fileBasedProgressiveData[dataSourceKey.ToUpper()] = newJackpotData;
                    }
                    else
                    {
                        _fileBasedProgressiveData.Add(dataSourceKey.ToUpper(), newJackpotData);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a null key or null data, is reported as false rather than
                // thrown.
                return false;
            }
        }

        /// <summary>
        /// Removes the jackpot data held for the specified data source.
        /// </summary>
        /// <param name="dataSourceKey">The key of the data source.</param>
        /// <returns>Whether data was held and removed.</returns>
        public virtual bool RemoveProgressiveFileData(string dataSourceKey)
        {
            lock (_progressiveDictionaryLock)
            {
                ProgressiveJackpots jackpots;
                if (_fileBasedProgressiveData.TryGetValue(dataSourceKey.ToUpper(), out jackpots))
                {
                    // Both the lookup and the removal run under the same lock as the add.
                    _fileBasedProgressiveData.Remove(dataSourceKey.ToUpper());
                    return true;
                }
                return false;
            }
        }

        #endregion
        #region Member Variables
        private SlotTopperLayout _layout;
        private ProgressiveMeterExtrapolationAlgorithm _extrapolationAlgorithm;
        private OdoJustify _justify;
        private OdometerType _odometerType;
        private bool _trailingCurrencySymbol;
        private bool _forwardPlayBehaviors = true;
        /// <summary>
        /// Default stale timeout of one minute.
        /// </summary>
        private long _staleMeterTimeoutTicks = TimeSpan.FromMinutes(1).Ticks;
        /// <summary>
        /// Meter snapshots are read where they are; the bitmap font below is copied from its
        /// source.
        /// </summary>
        private DynamicUrl _meterUrl = new DynamicUrl(DeploymentBehavior.UseCurrentLocation);
        private DynamicUrl _bitmapFontLocation = new DynamicUrl(DeploymentBehavior.CopySource);

        private bool _displayCurrencySymbol = true;
        private bool _displaySeparators = true;
        private bool _displayFractionals = true;
        private bool _incrementFractionals = true;
        private int _optimumDigits = 6;
        private decimal _snapThreshold = 20.00m;

        /// <summary>
        /// Static, so all slot topper instances in the process share one cache of jackpot data per
        /// data source.
        /// </summary>
        private static IDictionary<string, ProgressiveJackpots> _fileBasedProgressiveData = new ConcurrentDictionary<string, ProgressiveJackpots>();
        private static object _progressiveDictionaryLock = new object();
        #endregion
    }
    #endregion
}
