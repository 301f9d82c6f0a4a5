/*
 * Declares one operation, with no web route attached, that takes an uploaded file as a
 * FileUploadMessage and answers with a FileUploadResponse.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;

namespace ZalvaTro.WebServicesShared
{
	[ServiceContract(Namespace = "http//www.signage.example/player")]
	public interface IContentPlayerStreamingService
	{
		[OperationContract]
		FileUploadResponse UploadFile(FileUploadMessage message);
	}
}
