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
        Compressing,
        Uploading,

        FreeToUse = EMPTY,
        Capturing = CAPTURING,
        Captured = CAPTURED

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
