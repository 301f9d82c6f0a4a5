using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace CommonShared
{
    /// <summary>
    /// Deployment information from the router/server.
    /// Contains all of the information required to pull
    /// the menu cache and resource images.
    /// </summary>
    public class DeploymentDataComponents
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeploymentDataComponents() { }

        /// <summary>
        ///  In which protocol are we going to connect to the server
        /// </summary>
        protected string _UriScheme = SupportedUriSchemes.http.ToString();

        /// <summary>
        /// URI scheme
        /// </summary>
        [XmlElement("UriScheme")]
        public string UriScheme
        {
            get
            {
                // A null, empty or malformed stored scheme is replaced with "http" on read, so the
                // getter never returns an unusable scheme and may write to the field.
                if (string.IsNullOrEmpty(_UriScheme) || (!Uri.CheckSchemeName(_UriScheme)))
                {
                    _UriScheme = SupportedUriSchemes.http.ToString();
                }
                return _UriScheme;
            }
            set
            {
                // Uri.CheckSchemeName returns false for null, so a null value falls back to "http"
                // here rather than throwing on ToLower.
                if (Uri.CheckSchemeName(value))
                {
                    // Stored lowercase so that "HTTPS" and "https" serialize the same way.
                    _UriScheme = value.ToLower();
                }
                else
                {
                    // Any rejected value becomes "http" rather than keeping the previous scheme.
                    _UriScheme = SupportedUriSchemes.http.ToString();
                }
            }
        }

        /// <summary>
        /// Entry in hosts file that points to where RVC server is in the system
        /// </summary>
        [XmlElement("ServerAddress")]
        public string ServerAddress = string.Empty;

        /// <summary>
        /// Host server needs to have this virtual Directory in order for the client to pull a menu.
        /// </summary>
        [XmlElement("DatabaseName")]
        public string DatabaseName = string.Empty;

        /// <summary>
        /// Within DatabaseName directory the service that will be accsessed.
        /// </summary>
        [XmlElement("ServiceDirectory")]
        public string ServiceDirectory = string.Empty;

        /// <summary>
        /// Deployment set-up
        /// </summary>
        /// <param name="urischeme"></param>
        /// <param name="serverAddress"></param>
        /// <param name="databaseName"></param>
        /// <param name="serviceDirectory"></param>
        protected void SetDeploymentDataInfo(string urischeme, string serverAddress, string databaseName, string serviceDirectory)
        {
            // Goes through the property so the scheme is validated; the other three fields are
            // assigned as given, including null.
            UriScheme = urischeme;
            ServerAddress = serverAddress;
            DatabaseName = databaseName;
            ServiceDirectory = serviceDirectory;
        }

        /// <summary>
        /// Created enum to restrict to only two Uri types. At the time of creating,
        /// Uri.UriSchemeHttp and Uri.UriSchemeHttps are out of scope.
        /// </summary>
        public enum SupportedUriSchemes
        {
            /// <summary>
            /// ToString of these members yields the lowercase scheme text used as the default.
            /// </summary>
            http,
            https
        };
    }

    /// <summary>
    /// Deployment information from the router/server.
    /// Contains all of the information required to pull
    /// the menu cache and resource images.
    /// </summary>
    [XmlRoot("DeploymentUrl")]
    public class DeploymentUrl : DeploymentDataComponents
    {
        /// <summary>
        /// Forms our URL based off of the deployment data.
        /// </summary>
        /// <param name="censorPasswordData">If true we censor all of the password data contained in ourself and the additionalParameters</param>
        /// <param name="isZalvatroServiceUrl">Whether or not we are building a URL for ZALVATRO Services. (CM Server 4.0+)</param>
        /// <param name="additionalParameters">Any additional parameters to add onto this deployment URL.</param>
        /// <returns>Retrieval URL.</returns>
        public string BuildDeploymentUrl(bool censorPasswordData, bool isZalvatroServiceUrl, System.Collections.Generic.List<ParameterPair> additionalParameters = null)
        {
            string deploymentUrl = string.Empty;

            // If we are requesting a new m8 menu (CM server version 4.0+)
            if (isZalvatroServiceUrl)
            {
                // This branch ignores additionalParameters entirely.
                deploymentUrl = BuildDeploymentUrl4ZalvatroServices(censorPasswordData);
            }
            // Or a legacy M3 menu (CM server version less than 4.0)
            else
            {
                deploymentUrl = BuildDeploymentUrl4CmWeb(censorPasswordData, additionalParameters);
            }

            return deploymentUrl;
        }

        /// <summary>
        /// Builds the URL to use when retrieving from ZALVATRO Services
        /// </summary>
        /// <param name="censorPasswordData"></param>
        /// <returns></returns>
        protected string BuildDeploymentUrl4ZalvatroServices(bool censorPasswordData)
        {
            //Create a valid Uri using the following UriBuilder constructor:
            //      UriBuilder(String, String, Int32, String)
            //Where the arguments will be set as follows:
            UriBuilder ub = new UriBuilder(UriScheme,             // URI Scheme
                                           ServerAddress,         // DNS Safe Host
                                           -1,                    // Port Number
                                           String.Empty);         // Pathname

            // Start adding the deployment URL data to the string
            StringBuilder sb = new StringBuilder();
            // An empty address yields an empty string rather than a URL with no host.
            if (!string.IsNullOrEmpty(ServerAddress))
            {
                try
                {
                    // Uri throws here, not in the UriBuilder constructor, when the fields form an
                    // invalid URI; the exception is written to the console and an empty string is
                    // returned.
                    sb.Append(ub.Uri.AbsoluteUri);

                    // if we want to censor the user and password data
                    if (censorPasswordData)
                    {
                        // Only the censored form appends the deployment name, after two spaces and
                        // "--", so that text is for display, not a request.
                        sb.Append("  -- " + DeploymentName);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to create ZALVATROServices deployment URL. Most likely absolute URI contains invalid fields. " + ex.Message);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the legacy deployment URL for accessing the Com Web versions in a menu cache.
        /// </summary>
        /// <param name="censorPasswordData"></param>
        /// <param name="additionalParameters"></param>
        /// <returns></returns>
        protected string BuildDeploymentUrl4CmWeb(bool censorPasswordData, System.Collections.Generic.List<ParameterPair> additionalParameters = null)
        {
            // Leading slashes are stripped so the name is not encoded with a leading "%2F" or
            // "%5C".
            string deploymentName = DeploymentName.TrimStart(new char[] { '\\', '/' });

            // The query text is placed in the path, since Path.Combine just joins strings; for
            // example "svc" with database "db" and name "a b" gives
            // "svc/client=db&sign=a+b&format=xml" on Android.
            string servicePath = Path.Combine(ServiceDirectory,
                                              string.Format("client={0}&sign={1}&format=xml", DatabaseName.TrimStart(new char[] { '\\', '/' }), WebUtility.UrlEncode(deploymentName)));

            // Undoes the double encoding of "%" that UriBuilder applies to the path, so the "%xx"
            // sequences from UrlEncode survive; this also turns a literal "%25" in the name back
            // into "%".
            servicePath = servicePath.Replace("%25", "%");
            // Backslashes from Path.Combine or the stored fields would otherwise be escaped in the
            // path.
            servicePath = servicePath.Replace('\\', '/');

            //Create a valid Uri using one of the overloaded UriBuilder constructors.
            //We will use the UriBuilder(String, String, Int32, String) constructor
            //and set the arguments as follows:
            UriBuilder ub = new UriBuilder(UriScheme,       // UriScheme
                                           ServerAddress,   // DNS Safe Host
                                           -1,              // Port Number
                                           servicePath);    // Pathname

            // Start adding the deployment URL data to the string
            StringBuilder sb = new StringBuilder();
            // An empty address skips the base URL but parameters are still appended below, so the
            // result can hold only parameters.
            if (!string.IsNullOrEmpty(ServerAddress))
            {
                try
                {
                    sb.Append(ub.Uri.AbsoluteUri);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to parse deployment. Most likely absolute URI contains invalid fields. " + ex.Message);
                }
            }

            if ((additionalParameters != null) && (additionalParameters.Count > 0))
            {
                foreach (ParameterPair pp in additionalParameters)
                {
                    // Pairs that fail the check are dropped silently; censorPasswordData only
                    // affects these parameters in this method.
                    if (pp.IsPairValidForUrl())
                    {
                        sb.Append(pp.UrlString(censorPasswordData));
                    }
                }
            }

            // Need to replace client= to ?client= because the server expects the "?" setting
            // in the URL, doing otherwise causes kernel exceptions.
            sb.Replace(@"client=", @"?client=");

            // The Replace above runs on the whole string, so every "client=" occurrence, including
            // one inside a parameter, gains a "?".
            return sb.ToString();
        }

        /// <summary>
        /// Helper for constructing the deplyoment data.
        /// </summary>
        /// <param name="deploymentName"></param>
        /// <param name="urischeme"></param>
        /// <param name="serverAddress"></param>
        /// <param name="databaseName"></param>
        /// <param name="serviceDirectory"></param>
        public void SetDeploymentURLData(string deploymentName, string urischeme, string serverAddress, string databaseName, string serviceDirectory)
        {
            // DeploymentName is set first; the remaining fields go through the base helper, which
            // validates the scheme.
            DeploymentName = deploymentName;
            SetDeploymentDataInfo(urischeme, serverAddress, databaseName, serviceDirectory);
        }

        /// <summary>
        /// This is the path within the folder directory for the deployment information
        /// It is used to identify the deployment directory
        /// </summary>
        public string DeploymentName = string.Empty;
    }

    /// <summary>
    /// Deployment information from the router/server.
    /// Contains all of the information required to pull
    /// the menu cache and resource images.
    /// </summary>
    public class DeploymentResources : DeploymentDataComponents
    {
        /// <summary>
        /// We need to request a page since fwiservices language services are deprecated.
        /// </summary>
        protected string _ResourcePage = "WebResourceHandler.ashx";

        /// <summary>
        /// Requests for a resource file
        /// </summary>
        [XmlElement("ResourcePage")]
        public string ResourcePage
        {
            get { return _ResourcePage; }
            set { _ResourcePage = value; }
        }

        /// <summary>
        /// Helper to construct the deployment information for the resources.
        /// </summary>
        /// <param name="resourcePage"></param>
        /// <param name="urischeme"></param>
        /// <param name="serverAddress"></param>
        /// <param name="databaseName"></param>
        /// <param name="serviceDirectory"></param>
        public void SetResourceData(string resourcePage, string urischeme, string serverAddress, string databaseName, string serviceDirectory)
        {
            // No check is made on resourcePage, so a null or empty value replaces the default
            // handler page.
            ResourcePage = resourcePage;
            SetDeploymentDataInfo(urischeme, serverAddress, databaseName, serviceDirectory);
        }
    }
}
