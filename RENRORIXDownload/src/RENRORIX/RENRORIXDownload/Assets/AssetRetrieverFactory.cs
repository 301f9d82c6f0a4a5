/*
 * Picks how a cached asset will be fetched and returns a retriever preset with the asset's URL and
 * local storage. File-system downloads take precedence over the URL's retrieval type, and both
 * network retrievers get the per-download bandwidth cap.
 */
using System;

namespace RENRORIX.RENRORIXDownload.Assets
{
	public class AssetRetrieverFactory
	{
		public IAssetRetriever CreateRetriever(CachedAsset asset)
		{
			if (asset == null)
				throw new ArgumentNullException(nameof(asset));

			IAssetRetriever retriever;
			if (asset.IsFileSystemDownload)
			{
				retriever = new FileSystemRetriever { Url = asset.OriginalUrl, LocalStorage = asset.DownloadAssetStorage};
			}
			else if (asset.OriginalUrl.Retrieval == RENRORIX.Contracts.RetrievalType.ZalvatroServices)
			{
				retriever = new ZalvatroServicesFileRetriever { Url = asset.OriginalUrl, LocalStorage = asset.DownloadAssetStorage, MaxHttpBandwidth = DownloadFactory.MaxHttpBandwidthPerDownload};
			}
			else
			{
				retriever = new HttpFileRetriever { Url = asset.OriginalUrl, LocalStorage = asset.DownloadAssetStorage, MaxHttpBandwidth = DownloadFactory.MaxHttpBandwidthPerDownload};
			}

			// Whichever retriever was chosen, any that is HTTP-capable also takes the shared
			// failure timeout from AssetManager.
			if (retriever is IHttpAssetRetriever httpRetriever)
				httpRetriever.HttpFailureTimeout = AssetManager.HttpFailureTimeout;

			return retriever;
		}
	}
}
