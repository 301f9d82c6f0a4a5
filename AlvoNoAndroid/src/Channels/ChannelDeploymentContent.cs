using System;
using System.Linq;
using ContentManager.DataModel;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Channels;
using RENRORIX.Engine;
using RENRORIX.RENRORIXDownload;

namespace AlvoNo.Channels
{
    /// <summary>
    /// One content file from a channel's manifest, tracked by its own asset ticket. The owner
    /// replaces the manifest entry and calls Retrieve when the file's hash changes.
    /// </summary>
    public class ChannelDeploymentContent : IChannelDeploymentContent, IDisposable
    {
        private const string TypeName = nameof(ChannelDeploymentContent);
        private bool _Disposed;

        /// <summary>
        /// Initializes a new instance of the {@link ChannelDeploymentContent} class using the specified values.
        /// </summary>
        /// <param name="deploymentManifest"></param>
        /// <param name="connectionProperties"></param>
        /// <exception cref="ArgumentNullException"/>
        public ChannelDeploymentContent(ContentManifestEntry deploymentManifest, IZalvatroServicesConnectionProperties connectionProperties)
        {
            if(deploymentManifest == null)
            {
                throw new ArgumentNullException(nameof(deploymentManifest));
            }
            if(connectionProperties == null)
            {
                throw new ArgumentNullException(nameof(connectionProperties));
            }

            DeploymentManifest = deploymentManifest;
            ConnectionProperties = connectionProperties;
        }

        /// <summary>
        /// The manifest entry as it appears on the remote server.  This value is set when this instance is constructed; to pass in a
        /// new manifest entry, either call Retrieve() after instantiating this instance or instantiate a whole new instance
        /// if a single use of this object does not need immediate initialization of content.
        /// </summary>
        public ContentManifestEntry DeploymentManifest { get; set; }

        /// <summary>
        /// The ZalvaTro connection properties that were sent from the ticket in order to make this channel.
        /// </summary>
        public IZalvatroServicesConnectionProperties ConnectionProperties { get; }

        /// <summary>
        /// Channel content's deployment file name as it appears on the remote server.
        /// </summary>
        public string FileName => DeploymentManifest.FileName;

        /// <summary>
        /// Channel content's deployment value as it appears on the remote server and is used to
        /// determine the data segment under some circumstances.
        /// </summary>
        public string HashValue => DeploymentManifest.HashValue;

        /// <summary>
        /// URL to the channel's deployment - with content and service coordinates.
        /// </summary>
        public IAssetUrl Url { get; private set; }

        /// <summary>
        /// The asset ticket for the content; it is disposed of and replaced each time {@link Retrieve()} is called.
        /// </summary>
        public IAssetTicket Ticket { get; private set; }

        /// <summary>
        /// Attempts to retrieve the content specified by the {@link DeploymentManifest} property.  This method does nothing if this instance is
        /// disposed or the {@link DeploymentManifest} property is not valid for retrieval.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if both the {@link Url} and {@link Ticket} properties are set, otherwise <see langword="false"/>.
        /// </returns>
        public bool Retrieve()
        {
            // Returns false after disposal, so a disposed item is never re-registered.
            if(_Disposed)
            {
                return false;
            }
            if(!IsValidForRetrieval(out var localErrorMessage))
            {
                Logging.Logger.Error($"{TypeName}.{nameof(Retrieve)}: Failed to initiate retrieval of channel deployment content.  {localErrorMessage}");
                return false;
            }

            // The old ticket is released before the new one is registered. If the new registration
            // fails, Url and Ticket both stay null.
            Cleanup();

            var fileHash = DeploymentManifest.HashValue;
            var fileName = DeploymentManifest.FileName;
            // Prepare the URL for the content
            var url = ZalvatroDownloadHelper.CreateAssetUrl(ConnectionProperties, fileHash, ZalvatroAssetType.ChannelDeploymentContent, fileName);
            if(url == null)
            {
                return false;
            }
            // Keep-updated without force-updates, unlike the deployment tickets.
            url.BehaviorInt = (int)AssetBehaviors.DO_KEEPUPDATED;
            AssetManager.GetInstance().Register(url, out var ticket, false);
            if(ticket != null)
            {
                Url = url;
                Ticket = ticket;
            }
            return Url != null && Ticket != null;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(_Disposed)
            {
                return;
            }
            _Disposed = true;

            // Release any resources used by this instance
            if(disposing)
            {
                // Dispose of any managed resources
                Cleanup();
            }
        }

        /// <summary>
        /// Retrieval needs a manifest entry with both a file name and a hash value. The message
        /// names the first missing one.
        /// </summary>
        private bool IsValidForRetrieval(out string errorMessage)
        {
            errorMessage = null;
            var isValid = false;
            if(DeploymentManifest == null)
            {
                errorMessage = $"Property '{nameof(DeploymentManifest)}' is null.";
                return isValid;
            }
            if(string.IsNullOrEmpty(DeploymentManifest.FileName))
            {
                errorMessage = $"Property '{nameof(DeploymentManifest)}.{nameof(DeploymentManifest.FileName)}' is null or empty-string.";
                return isValid;
            }
            if(string.IsNullOrEmpty(DeploymentManifest.HashValue))
            {
                errorMessage = $"Property '{nameof(DeploymentManifest)}.{nameof(DeploymentManifest.HashValue)}' is null or empty-string.  The hash value " +
                    "is the content's remote file name; without the hash value, the content cannot be retrieved.";
                return isValid;
            }
            isValid = true;
            return isValid;
        }

        private void Cleanup()
        {
            Ticket?.Dispose();
            Ticket = null;
            Url = null;
        }
    }
}
