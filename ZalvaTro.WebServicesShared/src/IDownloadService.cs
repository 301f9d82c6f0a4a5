/*
 * Declares a REST download route whose catch-all {*filePath} segment captures the rest of the URL,
 * slashes included, and returns a Stream.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace ZalvaTro.WebServicesShared
{
	[ServiceContract(Namespace = "http://signage.example/")]
	public interface IDownloadService
	{
		[OperationContract]
		[WebGet(UriTemplate = "download/{*filePath}")]
		Stream GetFile(String filePath);
	}
}
