/*
 * Static helpers that fill the main deployment store entry in an IDataStore from deployment
 * settings, and that raise the event tied to that entry. GetDeploymentUrlAndCensoredUrl turns a
 * DeploymentDataConfig into a full URL, a display form of that URL and the deployment name. Most
 * setters fetch the main store entry and write one field; some skip null or empty input, others
 * store it as given. SetDeploymentEvent stores and subscribes to the modification event name, and
 * SignalRestartCurrentScript later reads that name and triggers it. SetDataStoreValue works on any
 * named item, adding it when absent or replacing its payload.
 */
using System;
using System.Linq;
using Common.DataManagement;
using CommonShared;
using log4net;
using RENRORIX.Contracts;
using RENRORIX;
using System.Web;
using System.IO;


namespace Common.Engine
{
    public class DeploymentConfigHelper
    {
        public static void GetDeploymentUrlAndCensoredUrl(DeploymentDataConfig activeDeployment, 
            out string outUncensored, out string outCensored,out string deploymentId)
        {
            // C# requires every out parameter to be assigned on every path, so all three start as
            // null; they stay null when activeDeployment or its DeploymentURL is null.
            outCensored = null;
            outUncensored = null;
            deploymentId = null;
            if (activeDeployment?.DeploymentURL != null)
            {
                deploymentId = activeDeployment.DeploymentURL.DeploymentName;

                // Area 1 : Content an actual deployment URL, 
                //   build an Actual Url and a Censored Url
                outUncensored = activeDeployment.DeploymentURL.BuildDeploymentUrl(
                    false,
                    activeDeployment.IsZalvatroService,
                    activeDeployment.AdditionalParameters);

                // This assignment will be overwriten if Censoring is specified.
                outCensored = outUncensored;

                // A censored URL is built only when a parameter is encrypted or the service is a
                // Zalvatro service; otherwise both outputs hold the same string.
                if ((activeDeployment.AdditionalParameters != null &&
                    activeDeployment.AdditionalParameters.Any(a => a.EncryptedValue)) ||
                    activeDeployment.IsZalvatroService)
                {
                    // Uses the same inputs as the uncensored build except that the first flag is
                    // true, so the two strings can differ only in what that flag changes.
                    outCensored = activeDeployment.DeploymentURL.BuildDeploymentUrl(
                        true,
                        activeDeployment.IsZalvatroService,
                        activeDeployment.AdditionalParameters);
                }
            }
        }

        /// <summary>
        /// Only a non-empty string that parses as an Int32 changes UpdateInterval: "30" stores 30,
        /// while "", "abc" or "3000000000" (too large for Int32) leave the stored interval
        /// unchanged.
        /// </summary>
        public static void SetUpdateInterval(IDataStore dataStore, String _updateDeployStr)
        {
            Int32 parsedConvert;
            if (!String.IsNullOrEmpty(_updateDeployStr) && Int32.TryParse(_updateDeployStr, out parsedConvert))
            {
                var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
                dStore.UpdateInterval = parsedConvert;
            }
        }

        /// <summary>
        /// The flag is written whatever its value, so passing false clears an earlier true.
        /// </summary>
        public static void SetRetrievalServerZalvatroServices(IDataStore dataStore, bool isZalvatroServices)
        {
                var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
                dStore.RetrievalServerZalvatroServices = isZalvatroServices;
        }

        /// <summary>
        /// Builds the resource server address from the deployment's resource settings and stores
        /// it, then stores the deployment name; nothing happens when either argument is null.
        /// </summary>
        public static void SetDeploymentResourceServer(IDataStore dataStore,
            DeploymentDataConfig _DeploymentToAdd)
        {
            if (dataStore != null && _DeploymentToAdd != null)
            {
                var rootPath = _DeploymentToAdd.DeploymentResources.ResourcePage;
                var uriRoot = "";
                var urlBuilder = new UriBuilder();
                var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);

                try
                {
                    // The check and the path both read from
                    // DeploymentResources.
                    if (!string.IsNullOrEmpty(
                        _DeploymentToAdd.DeploymentResources.ServiceDirectory))
                    {
                        // Leading slashes are trimmed because a rooted second part would make
                        // Path.Combine drop the service directory. Backslashes become forward
                        // slashes, and the result is HTML-encoded. Example: ServiceDirectory "svc"
                        // and ResourcePage "/pages/res.html" give "svc/pages/res.html".
                        uriRoot = HttpUtility.HtmlEncode(
                            Path.Combine(_DeploymentToAdd.DeploymentResources.ServiceDirectory,
                            rootPath.TrimStart('\\', '/'))
                            .Replace('\\','/'));

                        if (!string.IsNullOrEmpty(_DeploymentToAdd.DeploymentURL.ServerAddress))
                        {
                            urlBuilder = new UriBuilder(
                                _DeploymentToAdd.DeploymentResources.UriScheme,
                                _DeploymentToAdd.DeploymentResources.ServerAddress,
                                80,
                                uriRoot);
                            dStore.ResourceServer = urlBuilder.Uri.AbsoluteUri;
                        }
                    }
                }
                catch (UriFormatException uriException)
                {
                    // A malformed scheme, host or path ends up here, and ResourceServer keeps
                    // whatever value it had before.
                    Console.WriteLine("Failed to parse deployment. Most likely absolute URI contains invalid fields. " +
                        uriException.Message);
                }

                // The name is stored even when building the resource URL failed or was skipped.
                if (!String.IsNullOrEmpty(_DeploymentToAdd.DeploymentURL.DeploymentName))
                {
                    dStore.Name = _DeploymentToAdd.DeploymentURL.DeploymentName;
                }
            }
        }


        /// <summary>
        /// Stores the deployment url in the main deployment store entry.
        /// Empty urls are ignored.
        /// </summary>
        /// <param name="dataStore"></param>
        /// <param name="deploymentUrl"></param>
        public static void SetDeploymentUrl(IDataStore dataStore, string deploymentUrl)
        {
            // Null and empty strings are both ignored, so an earlier UrlPath is kept.
            if (!String.IsNullOrEmpty(deploymentUrl))
            { //Global variable used in multiple spot.
                var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
                dStore.UrlPath = deploymentUrl;
            }
        }

        /// <summary>
        /// Unlike the URL setters, null or empty names are stored as given.
        /// </summary>
        public static void SetDeploymentName(IDataStore dataStore, string deploymentName)
        {
            var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
            dStore.DeploymentName = deploymentName;
        }

        public static void SetDeploymentUrlCensored(IDataStore dataStore, string censoredUrl)
        {
            // As with SetDeploymentUrl, null and empty values leave the previous CensoredUrlPath
            // in place.
            if (!String.IsNullOrEmpty(censoredUrl))
            { //Global variable used in multiple spot.
                var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
                dStore.CensoredUrlPath = censoredUrl;
            }
        }
        /// <summary>
        /// User and password are stored as given, including null.
        /// </summary>
        public static void SetDeploymentUser(IDataStore dataStore, string user)
        {
            var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
            dStore.User = user;
        }

        public static void SetDeploymentPassword(IDataStore dataStore, string password)
        {
            var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
            dStore.Password = password;
        }

        public static void SetDeploymentEvent(IDataStore dataStore, IMCPSystemEventNotify systemEventNotify)
        {
            var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
            // The event name is fixed here, so the empty-name check below passes and only a null
            // systemEventNotify skips the subscription. Subscribe writes its second result
            // straight into the entry's ModificationInitialEvent field through the out parameter.
            dStore.ModificationEventName = "DSMTranslation_Main";
            if (!String.IsNullOrEmpty(dStore.ModificationEventName) && systemEventNotify != null)
            {
                systemEventNotify.Subscribe(dStore.ModificationEventName,
                    out dStore.ModificationInitialEvent);
            }
        }

        public static void SetDeploymentScript(IDataStore dataStore, string scriptFileName, string scriptRootDirectory)
        {
            // An empty or null file name falls back to "deploy1.xml", so the root "scripts" yields
            // "scripts/deploy1.xml" with the Android separator.
            if(string.IsNullOrEmpty(scriptFileName)){
                scriptFileName = "deploy1.xml";
            }

            var deployScript = Path.Combine(
                scriptRootDirectory,
                scriptFileName);
            var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
            dStore.TranslatedScript = deployScript;
        }

        /// <summary>
        /// Upserts one named item: a null dataStore does nothing, a missing item is added wrapping
        /// newValue in a new DSItem, and an existing item has its payload replaced in place so
        /// holders of that item see the new value.
        /// </summary>
        public static void SetDataStoreValue(IDataStore dataStore, string storeName, object newValue)
        {
            if (dataStore != null)
            {
                IDSItem checkStoreItem;
                var newValueObj = newValue;
                dataStore.GetItem(storeName, out checkStoreItem, false);
                //If there is no stored item for the store name create one.
                if (checkStoreItem == null)
                {
                    IDSItem newItem = new DSItem(newValueObj);
                    dataStore.AddItem(storeName, ref newItem);
                }
                else
                {
                    checkStoreItem.Payload = newValueObj;
                }
            }
        }

        /// <summary>
        /// Returns the result of triggering the stored event name; the fixed "DSMTranslation_Main"
        /// event is triggered as well, and its result is discarded. It returns false when either
        /// argument is null or no event name is stored.
        /// </summary>
        public static Boolean SignalRestartCurrentScript(IDataStore dataStore, IMCPSystemEventNotify systemEventNotify)
        {
            var eventConnect = false;
            if (dataStore != null && systemEventNotify != null)
            {
                var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
                if (!String.IsNullOrEmpty(dStore.ModificationEventName))
                {
                    eventConnect = systemEventNotify.TriggerEvent(dStore.ModificationEventName);
                    systemEventNotify.TriggerEvent("DSMTranslation_Main");
                }
            }
            return eventConnect;
        }

        public static void SetDeploymentAdditionalParameters(IDataStore dataStore,
           bool additionalParameters)
        {
            //Global variable used in multiple spot.
            var dStore = DeploymentStoreEntry.GetMainStoreEntry(dataStore);
            // The flag is stored as given, including false.
            dStore.HasAdditionalParameters = additionalParameters;
        }

    }
}
