using System;
using System.ComponentModel;
using System.IO;
using ContentManager.DataModel;
using static Logging;
using RENRORIX.Contracts;
using RENRORIX.Engine;

namespace RENRORIX.RENRORIXDownload
{
	/// <summary>
	/// This static class provides methods for creating ZalvaTro services
	/// specific asset URLs.
	/// </summary>
	public static class ZalvatroDownloadHelper
	{
		#region Member Variables

		private const string TypeName = "ZalvatroDownloadHelper";

		/// <summary>
		/// Specifies the remote directory containing ZalvaTro services deployments
		/// </summary>
		public const string DeploymentDirectory = "deployment";

		/// <summary>
		/// Specifies the remote directory containing ZalvaTro services content
		/// </summary>
		public const string ContentDirectory = "content";

		/// <summary>
		/// Specifies remote file path
		/// </summary>
		public const string RemoteFilePathParameter = "RemoteFilePath";

		/// <summary>
		/// The suggested local file name to use.  Helps consumer produce a logical name for the cached asset
		/// </summary>
		public const string SuggestedLocalFileNameParameter = "SuggestedLocalFileName";

		/// <summary>
		/// Indicates that the request can resolve even if the asset is missing.
		/// </summary>
		public const string AllowMissingRemoteFileParameter = "AllowMissingRemoteFile";

		#endregion

		#region Methods

		/// <summary>
		/// Produces a valid URL for a ZalvaTro services
		/// asset.
		/// </summary>
		/// <param name="connectionProperties">The ZalvaTro services connection properties</param>
		/// <param name="assetName">The name of the asset for which to create a URL</param>
		/// <param name="suggestedLocalFileName">
		/// The local cache path and file name indicated either by the <see cref="IAssetDownloadManager"/> instance, the API consumer, or
		/// a combination of both.  This is the final name and path set to the runtime as the new file path to retrieve.
		/// </param>
		/// <param name="assetType">The type of asset for which to create a URL</param>
		/// <returns>A valid URL pointing to the specified asset</returns>
		public static IAssetUrl CreateAssetUrl(IZalvatroServicesConnectionProperties connectionProperties, string assetName,
			ZalvatroAssetType assetType, string suggestedLocalFileName = null)
		{
			if (connectionProperties == null)
			{
				throw new ArgumentNullException(nameof(connectionProperties));
			}

			if (string.IsNullOrEmpty(assetName))
			{
				throw new ArgumentNullException(nameof(assetName));
			}

			// Only the DigitalChannels protocol is supported; other protocols are logged and yield
			// null instead of throwing.
			if (!string.Equals(connectionProperties.Protocol, Protocol.DigitalChannels.ToString(), StringComparison.OrdinalIgnoreCase))
			{
				Logger.Error($"{TypeName}.{nameof(CreateAssetUrl)}: Invalid connection properties.  The specified protocol is unsupported.  " +
							 $"{nameof(connectionProperties)}.{nameof(connectionProperties.Protocol)}='{connectionProperties.Protocol}'");
				return null;
			}

			string remoteAssetPath;
			switch (assetType)
			{
				case ZalvatroAssetType.Deployment:
					remoteAssetPath = GetRemoteDeploymentPath(assetName);
					break;
				case ZalvatroAssetType.DeploymentAttributes:
					remoteAssetPath = GetRemoteDeploymentAttributesPath(assetName);
					break;
				case ZalvatroAssetType.Content:
					remoteAssetPath = GetRemoteContentPath(assetName);
					break;
				default:
					throw new InvalidEnumArgumentException(nameof(assetType), (int)assetType, typeof(ZalvatroAssetType));
			}

			string username = !string.IsNullOrEmpty(connectionProperties.Company)
				? $"{connectionProperties.Company}\\{connectionProperties.Username}"
				: connectionProperties.Username;

			// Requests go to the service host by POST, with the remote file named in the query
			// rather than the path.
			var url = new AssetUrl
			{
				Retrieval = RetrievalType.WebService,
				Method = DynamicUrl.RequestMethod.POST,
				PathServer = connectionProperties.Hostname,
				User = username,
				Password = connectionProperties.Password
			};

			url.Url.Query.Add(RemoteFilePathParameter, new DynamicUrlLiteral(remoteAssetPath));

			if (!string.IsNullOrEmpty(suggestedLocalFileName))
			{
				url.Url.Query.Add(SuggestedLocalFileNameParameter, new DynamicUrlLiteral(suggestedLocalFileName));
			}

			// For deployment attributes the file may not exist.
			if (assetType == ZalvatroAssetType.DeploymentAttributes)
			{
				// Attributes files are optional remotely, so the request is flagged to succeed
				// when the file is missing.
				url.Url.Query.Add(AllowMissingRemoteFileParameter, new DynamicUrlLiteral(bool.TrueString));
			}

			return url;
		}

		/// <summary>
		/// Determines the deployment file location in the remote source
		/// </summary>
		/// <param name="deploymentId">The unique deployment identifier</param>
		/// <returns>The relative remote file location of the specified deployment</returns>
		public static string GetRemoteDeploymentPath(string deploymentId)
		{
			// Path.Combine uses the platform separator, e.g. "deployment/Deployment42.xml" on
			// Android.
			return Path.Combine(DeploymentDirectory, GetRemoteDeploymentFileName(deploymentId));
		}

		/// <summary>
		/// Determines the deployment file name
		/// </summary>
		/// <param name="deploymentId">The unique deployment identifier</param>
		/// <returns>The name of the deployment</returns>
		public static string GetRemoteDeploymentFileName(string deploymentId)
		{
			// A null id yields "Deployment.xml"; whitespace around the id is trimmed.
			return $"Deployment{deploymentId?.Trim()}.xml";
		}

		/// <summary>
		/// Determines the deployment attributes file location in the remote source
		/// </summary>
		/// <param name="deploymentId">The unique deployment identifier for which attributes are defined</param>
		/// <returns>The relative remote file location containing deployment attributes</returns>
		public static string GetRemoteDeploymentAttributesPath(string deploymentId)
		{
			return Path.Combine(DeploymentDirectory, GetRemoteDeploymentAttributesFileName(deploymentId));
		}

		/// <summary>
		/// Determines the deployment attributes file name
		/// </summary>
		/// <param name="deploymentId">The unique deployment identifier for which attributes are defined</param>
		/// <returns>The name of the deployment attributes file</returns>
		public static string GetRemoteDeploymentAttributesFileName(string deploymentId)
		{
			return $"Attributes{deploymentId?.Trim()}.xml";
		}

		/// <summary>
		/// Determines the content file location in the remote source
		/// </summary>
		/// <param name="contentFileName">The name of the content file</param>
		/// <returns>The relative remote file location of the specified content</returns>
		public static string GetRemoteContentPath(string contentFileName)
		{
			return Path.Combine(ContentDirectory, contentFileName);
		}

		#endregion
	}
}
