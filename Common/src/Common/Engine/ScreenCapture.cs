/*
 * Captures the rendered frame from the OpenGL back buffer and turns it into PNG data for upload.
 * CaptureScreen reads the pixels into screenData, swaps their red and blue channels, and starts a
 * background thread. That thread encodes the pixels into PngScreenData and then signals the
 * "ScreenShotCapturedEvent" subscription. GetScreenshotAsPngStream hands out that PNG, or encodes
 * one on the caller's thread when none exists. PngScreenData and the capture state are static, so
 * every instance shares them; the state moves from Capturing to Compressing, then to Uploading
 * when IsScreenShotEventTriggered sees the upload event, and ResetCaptureStatus sets it after a
 * failure.
 */
using System;
using System.IO;
using log4net;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Android.Graphics;
using System.Threading;
using CommonShared;

namespace Common.Engine
{
    public class ScreenCapture : IScreenCapture, IDisposable
    {
        #region Public Variables

        /// <summary>
        /// Holds the last captured frame as ARGB ints in the row order ReadPixels produced. It
        /// starts as a one-element array and becomes null only through CleanUpScreenShotData.
        /// </summary>
        public int[] ScreenData
        {
            get
            {
                return screenData;
            }
        }

        public ScreenCaptureState CurrentScreenCaptureState
        {
            get
            {
                return _screenCaptureStatus;
            }
        }

        /// <summary>
        /// Only stored here; CaptureScreen sets it back to false, and nothing in this class reads
        /// it to start a capture.
        /// </summary>
        public bool ShouldTakeScreenShot
        {
            get
            {
                return _shouldTakeScreenShot;
            }
            set
            {
                _shouldTakeScreenShot = value;
            }
        }

        /// <summary>
        /// Decided once in the constructor; Dispose does not change it.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return _initialized;
            }
            private set
            {
                _initialized = value;
            }
        }

        bool _shouldTakeScreenShot;
        bool _initialized;
        IMCPSystemEventNotify notify;
        IMCPSystemEvent screenshotEvent;
        IMCPServiceContainer _globalServicesContainer;
        GraphicsDevice _graphicsDevice;
        ILog _Log;
        #endregion

        /// <summary>
        /// Points to the "RENRORIX/Content" path under Android's public external storage;
        /// SaveCapturedScreenShotAsPng puts files directly in it.
        /// </summary>
        public string GetScreenShotSaveFolderPath()
        {
            string fileName = string.Empty;
            return Android.OS.Environment.GetExternalStoragePublicDirectory("RENRORIX/Content").ToString();
        }

        #region Public Functions

        int[] screenData;
        static MemoryStream PngScreenData;
        /// <summary>
        /// Static, so every ScreenCapture instance reads and writes the same state and PNG stream,
        /// and Dispose of one instance does not reset the state.
        /// </summary>
        static ScreenCaptureState _screenCaptureStatus = ScreenCaptureState.FreeToUse;

        /// <summary>
        /// IsInitialized ends true only when both the service container and the graphics device are
        /// non-null. If the notify service is missing, both event fields stay null, which turns off
        /// signalling and upload polling but not capture.
        /// </summary>
        public ScreenCapture(IMCPServiceContainer globalServicesContainer, GraphicsDevice graphicsDevice)
        {
            IsInitialized = true;
            screenData = new int[1];

            _graphicsDevice = graphicsDevice;

            _globalServicesContainer = globalServicesContainer;

            if(_globalServicesContainer != null)
            {
                notify = _globalServicesContainer.GetService<IMCPSystemEventNotify>();
                if (notify != null)
                {
                    notify.Subscribe("ScreenShotUploadEvent", out screenshotEvent);
                    notify.Subscribe("ScreenShotCapturedEvent", out _ScreenShotCapturedCheckEvent);
                }

                _Log = _globalServicesContainer.GetService(typeof(ILog), "DebugLog") as ILog;

                if(graphicsDevice == null)
                {
                    IsInitialized = false;
                }
            }
            else
            {
                IsInitialized = false;
            }          
        }

        public bool CaptureScreen()
        {
            bool success = false;

            //Reset to not trigger the screen capture again after saving here
            ShouldTakeScreenShot = false;

            // Currently the RENRORIX reports always need to have the screenshot.
            // So this needs to be triggered no matter what.
            // The screenshot needs capture for every new activiy being played.
            if (IsInitialized)
            {
                try
                {
                    _screenCaptureStatus = ScreenCaptureState.Capturing;

                    int backBufferWidth;
                    int backBufferHeight;

                    if (_graphicsDevice != null)
                    {
                        backBufferWidth = _graphicsDevice.PresentationParameters.BackBufferWidth;
                        backBufferHeight = _graphicsDevice.PresentationParameters.BackBufferHeight;
                    }
                    else
                    {
                        // This size is used only after the device reference has been cleared, as
                        // Dispose does, because IsInitialized is already false whenever the
                        // constructor got no device.
                        backBufferWidth = 1920;
                        backBufferHeight = 1080;
                    }

                    int[] finalRender = new int[backBufferHeight * backBufferWidth];

                    // Four bytes per pixel for RGBA, so a 1920 by 1080 frame takes 8,294,400
                    // bytes. Native order makes the IntBuffer view read each group of four bytes
                    // in the device's own byte order.
                    Java.Nio.ByteBuffer buff = Java.Nio.ByteBuffer.AllocateDirect(backBufferHeight * backBufferWidth * 4);
                    buff.Order(Java.Nio.ByteOrder.NativeOrder());
                    byte[] tempPixelRender = new byte[buff.Remaining()];
                    int bufferSize = tempPixelRender.Length;
                    // This Get advances the buffer's position to its end. That is why Flip must
                    // run before the ints are read: it resets the position to 0 with the limit at
                    // the full size, and without it the IntBuffer view would have nothing
                    // remaining.
                    buff.Get(tempPixelRender, 0, bufferSize);
                    // ReadPixels writes straight into the buffer's native memory through its
                    // address, so the data starts at offset 0 whatever the Java position is.
                    OpenTK.Graphics.ES30.GL.ReadPixels(0, 0, backBufferWidth, backBufferHeight, OpenTK.Graphics.ES30.PixelFormat.Rgba, OpenTK.Graphics.ES30.PixelType.UnsignedByte, buff.GetDirectBufferAddress());
                    buff.Flip();
                    buff.AsIntBuffer().Get(finalRender);
                    // On a little-endian device the bytes R, G, B, A form the int 0xAABBGGRR. The
                    // masks keep alpha and green and swap the other two bytes, so opaque red read
                    // as 0xFF0000FF becomes 0xFFFF0000.
                    for (int i = 0; i < backBufferHeight * backBufferWidth; ++i)
                    {
                        // Convert pixel format
                        // Pixel format is ABGR (From OGL), need to convert to ARGB (XNA).
                        finalRender[i] = (int)(finalRender[i] & 0xFF00FF00) | ((finalRender[i] & 0x000000FF) << 16) | ((finalRender[i] & 0x00FF0000) >> 16); 
                    }

                    screenData = finalRender;
                    buff = null;
                    finalRender = null;
                    success = true;

                    // InitializeCompressionThread clears PngScreenData before starting, so a PNG
                    // from an earlier capture is not handed out for this one. It catches its own
                    // errors, so success stays true even if no thread starts.
                    InitializeCompressionThread();

                    // The state becomes Compressing even when no thread could be started.
                    _screenCaptureStatus = ScreenCaptureState.Compressing;
                }
                catch (Exception ex)
                {
                    // The previous screenData is kept, so the state becomes Captured if one exists
                    // and FreeToUse otherwise.
                    ResetCaptureStatus();
                    if (_Log != null)
                    {
                        _Log.Debug(string.Format("Could not capture the requsted screenshot. {0}", ex.Message));
                    }
                }
            }
            else
            {
                success = false;
                ResetCaptureStatus();

                if (_Log != null)
                {
                    _Log.Debug("ScreenCapture class was not initialized for actual Screen Capture function. Must initialize the instance of the class if a screenshot needs to be taken");
                }
            }

            // If no compression thread has been created since the last DisposeCompressionThread,
            // the captured event is raised here. This covers an uninitialized instance, a failed
            // read, and a failed thread creation; otherwise RunLoading raises it once the PNG is
            // done.
            if(!threadInitialized && _ScreenShotCapturedCheckEvent != null)
            {
                _ScreenShotCapturedCheckEvent.TriggerEvent();
            }

            return success;
        }

        /// <summary>
        /// Copies the activity's root Android view through its drawing cache into a Bitmap and
        /// returns its pixels top row first. This reads the view hierarchy rather than the GL back
        /// buffer.
        /// </summary>
        int[] CaputureAndroidActivityScreenshot()
        {
            Android.Views.View root = Microsoft.Xna.Framework.Game.Activity.Window.DecorView.RootView;

            root.DrawingCacheEnabled = true;

            int width = root.Width;
            int height = root.Height;

            root.Layout( 0, 0, width, height );

            Bitmap bmp = Bitmap.CreateBitmap( root.DrawingCache );

            root.DrawingCacheEnabled = false;

            int[] temp = new int[width * height];
            bmp.GetPixels( temp, 0, bmp.Width, 0, 0, bmp.Width, bmp.Height );


            return temp;
        }

        /// <summary>
        /// Every ".png" in the name is removed and one is appended, so "shot.png" and "shot" both
        /// become "&lt;folder&gt;/shot.png". The game engine of the "Display: 0" container writes
        /// the file, and true means that engine was found and called, not that the file exists.
        /// </summary>
        public bool SaveCapturedScreenShotAsPng(string fileName)
        {
            bool saved = false;
            if(IsInitialized)
            {
                if(fileName.Contains(".png"))
                {
                    fileName = fileName.Replace(".png", "");
                }

                string fullSaveLocation = string.Format("{0}/{1}.png", GetScreenShotSaveFolderPath(), fileName);

                IMCPServiceContainer displayContainer = _globalServicesContainer.GetService(typeof(IMCPServiceContainer), "Display: 0") as IMCPServiceContainer;
                if (displayContainer != null)
                {
                    IMCPGameEngine gameEngine = displayContainer.GetService<IMCPGameEngine>();

                    if (gameEngine != null)
                    {
                        gameEngine.CaptureScreenShot(fullSaveLocation);
                        saved = true;
                    }                    
                }
             }

            return saved;
        }

        /// <summary>
        /// The fallback compresses synchronously when no PNG exists or the thread could not be
        /// created. The stream is read again after that, so the PNG made here is returned by this
        /// call.
        /// </summary>
        public MemoryStream GetScreenshotAsPngStream()
        {
            // After a capture starts, PngScreenData stays null until the thread finishes, so a
            // call in that window compresses on the calling thread.
            MemoryStream memory = PngScreenData;

            if (memory == null || failedToCreateThread)
            {
                if (screenData != null)
                {
                    CompressScreenshotToPng();
                    memory = PngScreenData;
                }
            }

            return memory;
        }

        /// <summary>
        /// Width and height are read from the device again here, so they must still match the size
        /// used at capture. PngScreenData is replaced only when compression succeeds; errors are
        /// logged and the old value stays.
        /// </summary>
        private void CompressScreenshotToPng()
        {
            if (IsInitialized && screenData != null)
            { 
                try
                {
                    int backBufferWidth = _graphicsDevice.PresentationParameters.BackBufferWidth;
                    int backBufferHeight = _graphicsDevice.PresentationParameters.BackBufferHeight;

                    Bitmap texture = Bitmap.CreateBitmap(backBufferWidth, backBufferHeight, Bitmap.Config.Argb8888);

                    // A start offset at the last row and a negative stride write the rows in
                    // reverse, turning the bottom-up GL image upright. For a 4 by 3 frame the
                    // offset is 8, and rows come from indexes 8, 4, then 0.
                    texture.SetPixels(screenData, (backBufferWidth * backBufferHeight) - backBufferWidth, -backBufferWidth, 0, 0, backBufferWidth, backBufferHeight);

                    MemoryStream pngData = new MemoryStream();
                    texture.Compress(Bitmap.CompressFormat.Png, 100, pngData);
                    PngScreenData = pngData;
                }
                catch (Exception exe)
                {
                    if(_Log != null)
                    {
                        _Log.Error(string.Format("Could not convert the screen data to memory stream. {0}", exe));
                    }
                }
            }
        }               

        public bool IsScreenShotEventTriggered()
        {
            bool triggered = false;
            // WaitOne(0) polls without blocking. Reset clears the signal, so each upload request
            // is reported once and moves the state to Uploading.
            if (notify != null && screenshotEvent != null && screenshotEvent.Event.WaitOne(0))
            {
                _screenCaptureStatus = ScreenCaptureState.Uploading;

                screenshotEvent.Event.Reset();
                triggered = true;
            }

            return triggered;
        }

        /// <summary>
        /// A non-null screenData means an earlier capture is still available.
        /// </summary>
        private void ResetCaptureStatus()
        {
            if (screenData != null)
            {
                _screenCaptureStatus = ScreenCaptureState.Captured;
            }
            else
            {
                _screenCaptureStatus = ScreenCaptureState.FreeToUse;
            }
        }                
        #endregion
        /// <summary>
        /// Clears the references and stops the compression thread, but leaves IsInitialized and the
        /// static capture state unchanged.
        /// </summary>
        public void Dispose()
        {
            CleanUpScreenShotData();

            notify = null;

            screenshotEvent = null;

            _globalServicesContainer = null;

            _graphicsDevice = null;

            DisposeCompressionThread();

            _Log = null;
        }

        /// <summary>
        /// PngScreenData is static, so clearing it affects every instance; the compression thread
        /// is stopped as well.
        /// </summary>
        public void CleanUpScreenShotData()
        {
            screenData = null;

            PngScreenData = null;

            DisposeCompressionThread();
        }

        #region Thread For Compression
        private Thread _CompressionThread;
        bool failedToCreateThread;

        /// <summary>
        /// Only one thread object is kept. The first call creates it, starts it and sets
        /// threadInitialized. Later calls start a new thread only after the previous one has
        /// finished, and do nothing while it still runs. If starting fails, the captured event is
        /// raised unless it is already signalled, so waiters still get it. failedToCreateThread is
        /// never cleared, so GetScreenshotAsPngStream compresses synchronously from then on.
        /// </summary>
        private void InitializeCompressionThread()
        {
            PngScreenData = null;

            if (!threadInitialized &&  _CompressionThread == null)
            {
                try
                {
                    _CompressionThread = new Thread(LoadingThreadFunc);
                    _CompressionThread.Priority = ThreadPriority.Normal;
                    _CompressionThread.Name = "Screen Capture Compression Thread";
                    _CompressionThread.Start(this);
                    threadInitialized = true;
            }
                catch (Exception exe)
                {
                    _Log.Error(string.Format("Could not create thread for screenshot compression. {0}", exe));
                    failedToCreateThread = true;
                    
                    if(_ScreenShotCapturedCheckEvent != null && _ScreenShotCapturedCheckEvent.Event.WaitOne(0) == false)
                    {
                        _ScreenShotCapturedCheckEvent.TriggerEvent();
                    }
                }
            }
            else
            {
                try
                {
                    if (_CompressionThread != null && _CompressionThread.IsAlive == false)
                    {
                        _CompressionThread = new Thread(LoadingThreadFunc);
                        _CompressionThread.Priority = ThreadPriority.Normal;
                        _CompressionThread.Name = "Screen Capture Compression Thread";
                        _CompressionThread.Start(this);
                    }
                }
                catch (Exception exe)
                {
                    _Log.Error(string.Format("Could not start thread for screenshot compression. {0}", exe));
                    if(_ScreenShotCapturedCheckEvent != null && _ScreenShotCapturedCheckEvent.Event.WaitOne(0) == false)
                    {
                        _ScreenShotCapturedCheckEvent.TriggerEvent();
                    }
                }
            }
        }

        /// <summary>
        /// The entry point is static and gets the instance as the thread's start argument.
        /// </summary>
        private static void LoadingThreadFunc(object instance)
        {
            ScreenCapture bartopScreenshot = instance as ScreenCapture;
            if (bartopScreenshot != null)
            {
                bartopScreenshot.RunLoading();
            }
        }

        private void RunLoading()
        {
            CompressScreenshotToPng();

            // The event is raised only if it is not already signalled.
            if (_ScreenShotCapturedCheckEvent != null && _ScreenShotCapturedCheckEvent.Event.WaitOne(0) == false)
            {
                _ScreenShotCapturedCheckEvent.TriggerEvent();
            }
        }

        /// <summary>
        /// threadInitialized is cleared first, so the next capture creates a fresh thread. The
        /// method waits up to 100 ms for the thread to finish, then aborts it if
        /// MiscUtilityFunctions.CanThreadStateBeAborted allows; errors are logged at debug level.
        /// </summary>
        private void DisposeCompressionThread()
        {           
            threadInitialized = false;
            
            if (_CompressionThread != null && _CompressionThread.ThreadState != ThreadState.Unstarted)
            {
                try
                {
                    if (!_CompressionThread.Join(100))
                    {
                        if (MiscUtilityFunctions.CanThreadStateBeAborted(_CompressionThread.ThreadState))
                        {
                            _CompressionThread.Abort();
                        }
                    }                   
                }
                catch (Exception exe)
                {
                    if(_Log != null)
                    {
                        _Log.Debug(string.Format("Could not dispose compression thread of screenshot class. {0}", exe.Message));
                    }
                }           
            }
            _CompressionThread = null;
        }

        #region IScreenCapture Members


        bool threadInitialized = false;


        /// <summary>
        /// Subscription to "ScreenShotCapturedEvent", signalled when a capture's PNG is ready or
        /// when no background compression will produce one.
        /// </summary>
        IMCPSystemEvent _ScreenShotCapturedCheckEvent;
        #endregion

        #endregion
    }
}
