using System;
using System.IO;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Screen capture lifecycle: the first three states mean a capture is still needed, the rest
    /// mean one is running or done.
    /// </summary>
    public enum ScreenCaptureState
    {
        ///Captures that need to happen
        EMPTY,
        OUTDATED,
        CAPTURETRIGGERED,

        ///Captures that are happening and done
        CAPTURING,
        CAPTURED,
        CAPTUREDANDSAVED,

        FreeToUse = EMPTY,
        Capturing = CAPTURING,
        Captured = CAPTURED,
        // The captured pixels are being turned into a PNG.
        Compressing,
        // The screenshot event fired and the picture is being sent.
        Uploading
    }
    /// <summary>
    /// Captures the back buffer and optionally saves it as PNG.
    /// </summary>
    public interface IScreenCapture : IDisposable
    {
        /// <summary>
        /// Raw pixel data from the last capture.
        /// </summary>
        int[] ScreenData { get;}
        ScreenCaptureState CurrentScreenCaptureState{ get;}
        bool ShouldTakeScreenShot { get; set; }
        bool IsInitialized{ get;}
        String GetScreenShotSaveFolderPath();
        bool CaptureScreen();
        bool SaveCapturedScreenShotAsPng(String fileName);
        /// <summary>
        /// Encodes the captured pixels as a PNG stream.
        /// </summary>
        MemoryStream GetScreenshotAsPngStream();
        bool IsScreenShotEventTriggered();
        void CleanUpScreenShotData();



    }
}
