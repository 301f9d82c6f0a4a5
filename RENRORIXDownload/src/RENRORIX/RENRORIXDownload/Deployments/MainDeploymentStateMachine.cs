/*
 * Configures and runs the main deployment: it reads URL, credentials, interval and save location
 * from the data store, then builds either a channel-service URL or a direct web URL for the base
 * state machine to download. A translation cache file beside the translated script records hashes
 * per source, so on startup ProcessHashLoad can reuse the last translated deployment.
 * UpdateHashCache and ProcessHashSave write that record back. Most state changes are echoed as
 * named system events, and the configuration-change time is written to the data store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Common.DataManagement;
using ZalvatroServicesConnectionProperties = CommonShared.ZalvatroServicesConnectionProperties;
using ContentManager.DataModel;
using static ContentManager.DataModel.DynamicUrl;
using static Logging;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Channels;
using RENRORIX.Engine;

namespace RENRORIX.RENRORIXDownload.Deployments
{
    public class MainDeploymentStateMachine : Dsm
    {
	    /// <summary>
	    /// Lowest accepted update interval; stored values under it are replaced by
	    /// DefaultSleepInterval.
	    /// </summary>
	    private const int MinimumInterval = 60000;
        private string _UrlPath;
        /// <summary>
        /// Log-safe form of the URL path; it also marks the built URL as holding censored data when
        /// it differs from _UrlPath.
        /// </summary>
        private string _CensoredUrlPath;
        private string _User;
        private string _Password;
        /// <summary>
        /// Starts at the minimum, so the first stored interval at or above it that differs counts
        /// as a change.
        /// </summary>
        private int _UpdateInterval = MinimumInterval;
        private bool _AdditionalParameters;
        private bool _RetrievalZalvatroServices;
        private string _ResourceServer;
        private string _DeploymentName;
        /// <summary>
        /// Holds the channel obtained for channel-service retrieval; it is released before a new
        /// URL is built and on disposal.
        /// </summary>
        private IChannelDeploymentReceipt _DeploymentReceipt;
        protected TranslationCache _TranslationCache;
        protected string _CacheFile;
        private IAssetUrl _DeploymentUrl;

        protected override string LogDeploymentInfo => _CensoredUrlPath;

        public MainDeploymentStateMachine(IMCPServiceContainer globalServiceContainer)
            : base(globalServiceContainer)
        {
            // Constructing the machine already stamps ActiveConfigurationChanged and publishes the
            // cached deployment info, so _DataStore must be usable by this point.
            SaveDeploymentTimeToDataStore();
            StoreCachedDeploymentInfo("DSMCacheDeployment_Main"); 
        }

        public override string ResourceServer
        {
            get { return _ResourceServer; }
            set { _ResourceServer = value; }
        }

        protected override IAssetUrl GetDeploymentUrl()
        {
            return _DeploymentUrl;
        }

        private void CreateDeploymentUrl()
        {
            // Releases the old channel first so a rebuilt URL never leaves the previous channel
            // held.
            _DeploymentReceipt?.ReleaseChannel();
            _DeploymentReceipt = null;

            _DeploymentUrl = _RetrievalZalvatroServices ? CreateZalvatroServicesUrl() : CreateCmWebUrl();
        }

        private IAssetUrl CreateZalvatroServicesUrl()
        {
            IAssetUrl rval = null;
            // The channel service may not be registered yet, so it is polled up to 100 times,
            // waiting 100 ms on the global exit event each time (about 10 seconds at most). A
            // signalled exit returns null at once.
            var serviceProvider = GlobalServiceContainer?.GetService<IChannelService>();
            int retries = 0;
            while (serviceProvider == null && retries++ < 100)
            {
                if (_GlobalExitEvent.Event.WaitOne(100))
                    return null;
                serviceProvider = GlobalServiceContainer?.GetService<IChannelService>();
            }
            if (serviceProvider != null)
            {
                var zalvatroConnection = new ZalvatroServicesConnectionProperties {
                    Hostname = _UrlPath,
                    Username = _User,
                    Password = _Password,
                    Protocol = Protocol.ZalvatroServices.ToString(),
                };
                // The receipt is kept in a field so its channel can be released later and its
                // reference id added to translation variables.
                _DeploymentReceipt = serviceProvider.RetrieveChannelDeployment(_DeploymentName, zalvatroConnection, _UpdateInterval, true);
                // Null when the service never appeared or returned no receipt; the deployment URL
                // is then null.
                rval = _DeploymentReceipt?.ChannelDeploymentUrl;
            }
            return rval;
        }

        private AssetUrl CreateCmWebUrl()
        {
            var rval = new AssetUrl
            {
                PathTotal = _UrlPath,
                UpdateIntervalString = _UpdateInterval.ToString(CultureInfo.InvariantCulture)
            };

            // User and password are set only when non-empty, leaving the AssetUrl defaults
            // otherwise.
            if (!string.IsNullOrEmpty(_User))
                rval.User = _User;

            if (!string.IsNullOrEmpty(_Password))
                rval.Password = _Password;

            // With additional parameters the request becomes a POST and is flagged as censored
            // only when the log path differs from the real path.
            if (_AdditionalParameters)
            {
                rval.ContainsCensoredInformation = _UrlPath != _CensoredUrlPath;
                rval.Method = RequestMethod.POST;
            }

            // Mirrors the new URL's dynamic string into DynamicUrlString.
            DynamicUrlString = rval.DynamicUrlString;
            return rval;
        }

        protected override bool LoadParameters()
        {
            // Each Update call returns whether its field changed; these are OR-ed with the
            // non-short-circuit "|" so every field is refreshed even after one change was found.
            bool rVal = false;

            if (_DataStore != null)
            {
                var storeEntry = DeploymentStoreEntry.GetMainStoreEntry(_DataStore);

                rVal = UpdateIntervalFromStore(storeEntry);
                rVal = storeEntry.UpdateRetrievalServerZalvatroServices(ref _RetrievalZalvatroServices) | rVal;
                // The retrieval flag is copied to _ZalvatroServicesDeployment right away, so it
                // also holds for this load.
                _ZalvatroServicesDeployment = _RetrievalZalvatroServices;
                rVal = storeEntry.UpdatePath(ref _UrlPath) | rVal;
                // A change to the censored path alone does not count as a parameter change.
                storeEntry.UpdateCensoredPath(ref _CensoredUrlPath);
                rVal = storeEntry.UpdateDeploymentName(ref _DeploymentName) | rVal;
                rVal = storeEntry.UpdateUser(ref _User) | rVal;
                rVal = storeEntry.UpdatePassword(ref _Password) | rVal;
                rVal = storeEntry.UpdateResourceServer(ref _ResourceServer) | rVal;
                rVal = storeEntry.UpdateAdditionalParameters(ref _AdditionalParameters) | rVal;
                var eventName = string.Empty;
                storeEntry.UpdateModificationEventName(ref eventName);
                TranslationGenericEventName = eventName;

                // The save-location call is on the left of "||", so it always runs.
                rVal = UpdateSaveLocationFromStore(storeEntry) || rVal;
            }

            // Downloading is enabled only when both a URL path and a translation file path are
            // known.
            _DownloadDeployment = !string.IsNullOrEmpty(_UrlPath) && !string.IsNullOrEmpty(_TranslationFile);

            // The URL is rebuilt only when some parameter changed, which also releases and
            // reacquires the channel.
            if (rVal)
                CreateDeploymentUrl();

            return rVal;
        }

        private bool UpdateSaveLocationFromStore(DeploymentStoreEntry entry)
        {
            var rValue = false;
            // An empty stored path falls back to deploy{instance}.xml in the script folder; for
            // instance 2 that is deploy2.xml.
            var savePath = entry.TranslatedScript;
            if (string.IsNullOrEmpty(savePath))
                savePath = Path.Combine(AssetManager.ScriptFolder, $"deploy{_DeploymentInstance}.xml");
            // Reports a change only when the path differs under a culture-invariant comparison.
            if (string.Compare(savePath, _TranslationFile, StringComparison.InvariantCulture) != 0)
            {
                _TranslationFile = savePath;
                rValue = true;
            }

            try
            {
                // The cache sits beside the translation file; for "scripts/deploy2.xml" it becomes
                // "scripts/translationCache2.xml". If the folder is null or the path is invalid,
                // _CacheFile keeps its previous value.
                var folder = Path.GetDirectoryName(_TranslationFile);
                if (folder != null)
                    _CacheFile = Path.Combine(folder, $"translationCache{_DeploymentInstance}.xml");
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception)
            {
                // ignored
            }

            return rValue;
        }

        private bool UpdateIntervalFromStore(DeploymentStoreEntry entry)
        {
            var rValue = false;

            var interval = entry.UpdateInterval;
            // Example: a stored 30000 is below 60000 and becomes DefaultSleepInterval; a stored
            // 120000 is kept and reported as changed if it differs from the current value.
            if (interval < MinimumInterval)
                interval = DefaultSleepInterval;
            if (interval != _UpdateInterval)
            {
                _UpdateInterval = interval;
                rValue = true;
            }

            return rValue;
        }

        protected override void UpdateHashCache()
        {
            try
            {
                var translationFileHash = _TranslationCache.GetCacheFileBySavePath(_TranslationFile);
                if (translationFileHash == null)
                {
                    // A missing entry replaces the whole TranslatedFiles array with this single
                    // entry.
                    translationFileHash = new TranslatedCacheFile { SavePath = _TranslationFile };
                    _TranslationCache.TranslatedFiles = new [] { translationFileHash };
                }
                translationFileHash.TranslatedHash = ZalvatroDeploymentHash.CalculateMd5(_TranslationFile);

                // Sources are keyed by the deployment URL's dynamic string together with the
                // retrieval mode, so switching either one creates a separate source.
                var source = translationFileHash.GetOrCreateSource(_DeploymentUrl?.DynamicUrlString, _RetrievalZalvatroServices);
                source.Hash = DeploymentSourceHasher.DeploymentMd5;
                source.UpdateInterval = _UpdateInterval;
                // An empty ticket storage path counts as a failed download; the earlier
                // CacheFilePath is then kept rather than cleared.
                source.LastDownloadSuccessful = !string.IsNullOrEmpty(_DeployFileTicket.Storage.Path);
                if (!string.IsNullOrEmpty(_DeployFileTicket.Storage.Path))
                    source.CacheFilePath = _DeployFileTicket.Storage.Path;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that base.UpdateHashCache still runs.
                Logger.Error($"Deployment {_DeploymentInstance} Exception in UpdateHashCache.  ", ex);
            }
            base.UpdateHashCache();
        }

        protected override void ProcessHashSave()
        {
            if (!string.IsNullOrEmpty(_CacheFile))
            {
                /* In some cases we overwrite the content of this cachefile. This happens, if we update the deployment files in CMWeb. 
                 * There is no guaranty that we save the files before this happens, so we ware 1 second for this. Also we assume, no graphserver
                 * changes his files faster than 1 second. */
                Thread.Sleep(1000);
                // Nothing is saved when no cache path could be derived.
                _TranslationCache.Save(_CacheFile);
            }
            base.ProcessHashSave();
        }

        protected override void ProcessHashLoad()
        {
            try
            {
                var validTranslationFile = false;
                // The cache is read or created even when the path is empty; in that case the
                // method returns at once and base.ProcessHashLoad is not reached.
                _TranslationCache = TranslationCache.ReadOrCreateConfig(_CacheFile);
                if (string.IsNullOrEmpty(_CacheFile))
                    return;

                DeploymentData loadedDeploymentData = null;
                var translationFileHash = _TranslationCache.GetCacheFileBySavePath(_TranslationFile);
                // Reuse needs every check to pass: a valid stored hash, a source for the current
                // URL and mode, a translated file matching its recorded hash, a cached deployment
                // matching the source hash, and a model that loads.
                if (translationFileHash?.ValidTranslationHash == true)
                {
                    var untranslatedDeploy = new ZalvatroDeploymentHash();
                    untranslatedDeploy.CalculateDeploymentMd5(_TranslationFile);

                    var source = translationFileHash.GetSource(_DeploymentUrl?.DynamicUrlString, _RetrievalZalvatroServices);
                    if (source != null && untranslatedDeploy.IsSameHash(translationFileHash.TranslatedHash))
                    {
                        // The stored source hash seeds the hasher before the cached deployment
                        // file is compared against it.
                        DeploymentSourceHasher.SetInitialHash(source.Hash);
                        if (DeploymentSourceHasher.IsDeploymentSame(source.CacheFilePath))
                        {
                            if (LoadDeploymentModel(ref loadedDeploymentData, source?.CacheFilePath) && loadedDeploymentData != null)
                            {
                                DeploymentSourceHasher.SetInitialHash(source.Hash);
                                // On success the state becomes TranslatedDeployment and the time
                                // and translation events fire, just as after a fresh translation.
                                _TranslationFileState = TranslationFileState.TranslatedDeployment;
                                DeploymentTimeChanged();
                                TranslationChanged();
                                validTranslationFile = true;
                            }
                        }
                    }
                }

                if (!validTranslationFile)
                    translationFileHash?.ChangedSourceInfo();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error($"Deployment {_DeploymentInstance} Exception in GetTranslationHash.  ", ex);
            }
            base.ProcessHashLoad();
        }

        protected override void UrlParametersChanged()
        {
            var translationFile = _TranslationCache?.GetCacheFileBySavePath(_TranslationFile);
            if (translationFile != null)
            {
                // New URL parameters invalidate the cached source info for the current translation
                // file.
                translationFile.ChangedSourceInfo();
            }
            base.UrlParametersChanged();
        }

        protected override bool WasTicketsLastFileSuccessfullyDownloaded()
        {
            // False when no cache or no entry exists for the translation file; otherwise true only
            // if every source of that entry downloaded successfully.
            var rVal = false;
            var cache = _TranslationCache?.GetCacheFileBySavePath(_TranslationFile);
            if (cache != null)
                rVal = cache.AllSourceDownloadSuccessful();
            return rVal;
        }

        protected override void SetLastTranslationFileSuccess(bool val)
        {
            var cache = _TranslationCache?.GetCacheFileBySavePath(_TranslationFile);
            cache?.SetFileSourceIsSuccess(val);
        }

        protected override void StateMachineStartupComplete()
        {
            _SystemEventNotify.TriggerEvent("DSMStartCompleteEvent_Main");
            base.StateMachineStartupComplete();
        }

        protected override void DeploymentTimeChanged()
        {
            SaveDeploymentTimeToDataStore();
            base.DeploymentTimeChanged();
        }

        private void SaveDeploymentTimeToDataStore()
        {
            IDSItem item;
            // Overwrites the existing timestamp or adds the item; both use UTC.
            if (_DataStore.GetItem("ActiveConfigurationChanged", out item, false))
                item.Payload = DateTime.UtcNow;
            else
            {
                item = new DSItem(DateTime.UtcNow);
                _DataStore.AddItem("ActiveConfigurationChanged", ref item);
            }
        }

        protected override void StateChanged()
        {
            base.StateChanged();
            _SystemEventNotify?.TriggerEvent("DSMDeploymentStateEvent_Main");
        }

        protected override void SaveDataModel(DeploymentData loadedDeploymentData)
        {
            base.SaveDataModel(loadedDeploymentData);
            StoreCachedDeploymentInfo("DSMCacheDeployment_Main");
        }

        protected override void TranslationChanged()
        {
            base.TranslationChanged();
            _SystemEventNotify?.TriggerEvent("DSMTranslation_Main");
        }

        protected override void Disposing()
        {
            _TranslationCache = null;
            _DeploymentReceipt?.ReleaseChannel();
            _DeploymentReceipt = null;
            base.Disposing();
        }

        protected override IDictionary<string, string> GetAdditionalVariablesForTranslation()
        {
            var rVal = base.GetAdditionalVariablesForTranslation();
            if (!string.IsNullOrEmpty(_DeploymentReceipt?.ChannelReferenceId))
            {
                if (rVal == null)
                    rVal = new Dictionary<string, string>();
                // nameof makes the key "ChannelReferenceId".
                rVal[nameof(_DeploymentReceipt.ChannelReferenceId)] = _DeploymentReceipt.ChannelReferenceId;
            }
            return rVal;
        }

        protected override bool StalledStateShowsInvalidDeployment()
        {
            // A stall never reports an invalid deployment while a translated deployment is loaded.
            return _TranslationFileState != TranslationFileState.TranslatedDeployment && base.StalledStateShowsInvalidDeployment();
        }

        protected override void RemoveDataStoreData()
        {
            // Removes the timestamp item that this class adds before the base clears its own data.
            _DataStore?.RemoveItem("ActiveConfigurationChanged");
            base.RemoveDataStoreData();
        }
    }
}
