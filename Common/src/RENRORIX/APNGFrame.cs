/*
 * Wraps one frame of an animated PNG from LibAPNG so it can be drawn as a MonoGame texture. The
 * constructor reads position, size, blend and dispose modes and delay from the frame control
 * chunk, or falls back to the image header size with no delay, and keeps the frame's PNG bytes in
 * a memory stream. FrameTexture decodes that stream on demand; with caching on, the first good
 * texture is kept and the stream released. Dispose frees only that cached texture.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using LibAPNG;
using System.IO;

namespace RENRORIX
{
    internal class APNGFrame : IDisposable
    {
        internal BlendOps BlendOp;
        internal TimeSpan DelayTime;
        internal DisposeOps DisposeOp;
        internal MemoryStream _TextureStream;
        internal GraphicsDevice _GraphicsDevice;
        internal bool _CacheTexture;
        internal Texture2D _FrameTexture;
        internal int Height;
        internal int Width;
        internal int X;
        internal int Y;
        internal APNGFrame(GraphicsDevice device, Frame frame, bool cacheTexture)
        {
            _GraphicsDevice = device;
            BadImageFormat = false;
            _FrameTexture = null;
            _CacheTexture = cacheTexture;
            if (frame.fcTLChunk != null)
            {
                X = (int)frame.fcTLChunk.XOffset;
                Y = (int)frame.fcTLChunk.YOffset;
                Width = (int)frame.fcTLChunk.Width;
                Height = (int)frame.fcTLChunk.Height;
                BlendOp = frame.fcTLChunk.BlendOp;
                DisposeOp = frame.fcTLChunk.DisposeOp;
                // Delay is DelayNum/DelayDen seconds converted to 100 ns ticks, with a zero
                // denominator treated as 100; for example 1/10 gives 10000000*1/10 = 1,000,000
                // ticks, or 100 ms.
                DelayTime = new TimeSpan((long)(10000000ul * frame.fcTLChunk.DelayNum) / (frame.fcTLChunk.DelayDen == 0 ? 100 : frame.fcTLChunk.DelayDen));
            }
            else
            {
                X = 0;
                Y = 0;
                Width = frame.IHDRChunk.Width;
                Height = frame.IHDRChunk.Height;
                BlendOp = BlendOps.APNGBlendOpSource;
                DisposeOp = DisposeOps.APNGDisposeOpNone;
                DelayTime = TimeSpan.Zero;
            }
            _TextureStream = new MemoryStream(frame.GetStream().ToArray());
        }
        internal Microsoft.Xna.Framework.Graphics.Texture2D FrameTexture
        {
            get
            {
                if (this._FrameTexture != null)
                {
                    return this._FrameTexture;
                }
                Texture2D texture = null;
                try
                {
                    // A zero width or height marks the frame bad and yields null without trying to
                    // decode.
                    if (this.Width == 0 || this.Height == 0)
                    {
                        this.BadImageFormat = true;
                        return null;
                    }
                    // Rewind first, because without caching every read decodes again from the same
                    // stream.
                    this._TextureStream.Seek(0, SeekOrigin.Begin);
                   
                    texture = Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(this._GraphicsDevice, this._TextureStream);
                }
                catch (NullReferenceException nullEx)
                {
                    // Only a null reference marks the frame bad; any other failure is logged and
                    // just returns null.
                    this.BadImageFormat = true;
                    texture = null;
                    Console.WriteLine(nullEx);
                }
                catch (Exception ex)
                {
                    texture = null;
                    Console.WriteLine(ex);
                }
                // Without caching, each read builds a new Texture2D that Dispose never frees, so
                // the caller owns it.
                if (this._CacheTexture && texture != null)
                {
                    this._FrameTexture = texture;
                    // The stream is no longer needed once a texture is cached, because the cached
                    // texture is returned before any decode.
                    this._TextureStream?.Close();
                    this._TextureStream?.Dispose();
                    this._TextureStream = null;
                }
                return texture;
            }
        }
        internal bool BadImageFormat { get; set; }
        internal bool IsCachedInRam => this._CacheTexture;
        public void Dispose()
        {
            this._FrameTexture?.Dispose();
            this._FrameTexture = null;
        }
    }
}
