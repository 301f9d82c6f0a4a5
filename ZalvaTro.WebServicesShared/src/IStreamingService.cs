/*
 * Declares the streaming contract. A screenshot is uploaded as a ScreenshotUploadMessage, and one
 * is downloaded as a Stream by player name, authorization header value and an int history
 * argument.
 */
using System;
using System.ServiceModel;
using System.IO;
using System.ServiceModel.Channels;

namespace ZalvaTro.WebServicesShared
{
	[ServiceContract(Namespace = "http://signage.example/")]
	public interface IStreamingService
	{
		[OperationContract]
		ScreenshotUploadResponse UploadScreenshot(ScreenshotUploadMessage message);

		[OperationContract]
		Stream DownloadScreenshot(String playerName, String authorizationHeader, int history);
	}
}
