// Stand-in for OpenTK.Graphics.ES30.GL (the GL binding of the Android platform): ReadPixels reads the current
// OpenGL context's frame buffer through the glReadPixels entry point that SDL (MonoGame's window layer) resolves.
using System;
using System.Runtime.InteropServices;

namespace OpenTK.Graphics.ES30
{
    public enum PixelFormat
    {
        Rgb = 0x1907,
        Rgba = 0x1908,
    }

    public enum PixelType
    {
        UnsignedByte = 0x1401,
    }

    public static partial class GL
    {
        private static IntPtr _ReadPixels;

        [DllImport("libSDL2-2.0.so.0", EntryPoint = "SDL_GL_GetProcAddress")]
        private static extern IntPtr GetProcAddress([MarshalAs(UnmanagedType.LPStr)] string proc);

        /// <summary>Copies a rectangle of the frame buffer (origin lower left) into pixels; must run on the thread
        /// that owns the GL context.</summary>
        public static unsafe void ReadPixels(int x, int y, int width, int height, PixelFormat format, PixelType type, IntPtr pixels)
        {
            if (_ReadPixels == IntPtr.Zero)
                _ReadPixels = GetProcAddress("glReadPixels");
            if (_ReadPixels == IntPtr.Zero)
                throw new InvalidOperationException("glReadPixels is not available");
            ((delegate* unmanaged<int, int, int, int, int, int, IntPtr, void>)_ReadPixels)(x, y, width, height, (int)format, (int)type, pixels);
        }
    }
}
