using System.ServiceModel;

namespace ZalvaTro.WebServicesShared
{
	// Message contracts of the screenshot and file upload operations.

	[MessageContract]
	public class ScreenshotUploadMessage
	{
	}

	[MessageContract]
	public class ScreenshotUploadResponse
	{
	}

	[MessageContract]
	public class FileUploadMessage
	{
	}

	[MessageContract]
	public class FileUploadResponse
	{
	}
}
