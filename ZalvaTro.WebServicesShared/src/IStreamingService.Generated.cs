using System.Xml.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;
using System.CodeDom.Compiler;
using ZalvaTro.WebServicesShared;


[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[ServiceContractAttribute(Namespace="http://signage.example/", ConfigurationName="IStreamingService")]
public interface IStreamingService {
    
    [OperationContractAttribute(Action="http://signage.example/IStreamingService/UploadScreenshot", ReplyAction="http://signage.example/IStreamingService/UploadScreenshotResponse")]
    ScreenshotUploadResponse UploadScreenshot(ScreenshotUploadMessage request);
    
    [OperationContractAttribute(Action="http://signage.example/IStreamingService/UploadScreenshot", ReplyAction="http://signage.example/IStreamingService/UploadScreenshotResponse")]
    System.Threading.Tasks.Task<ScreenshotUploadResponse> UploadScreenshotAsync(ScreenshotUploadMessage request);
    
    [OperationContractAttribute(Action="http://signage.example/IStreamingService/DownloadScreenshot", ReplyAction="http://signage.example/IStreamingService/DownloadScreenshotResponse")]
    System.IO.Stream DownloadScreenshot(string playerName, string authorizationHeader, int history);
    
    [OperationContractAttribute(Action="http://signage.example/IStreamingService/DownloadScreenshot", ReplyAction="http://signage.example/IStreamingService/DownloadScreenshotResponse")]
    System.Threading.Tasks.Task<System.IO.Stream> DownloadScreenshotAsync(string playerName, string authorizationHeader, int history);
}
