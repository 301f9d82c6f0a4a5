/*
 * Plays a PNG or animated PNG as a texture on the engine's graphics device. The constructor
 * decodes the file with LibAPNG into APNGFrame objects and keeps the default image as the base
 * frame, whose size sets the canvas. Update is meant to run each game tick: it adds elapsed time
 * against each frame's delay, tracks the loop count and calls RenderFrame when a frame is due.
 * RenderFrame composites the next frame onto a copy of the previous canvas in one of three
 * rotating render targets, applies the APNG dispose and blend operations, and publishes the result
 * through CurrentRenderedFrame. Dispose releases the frames, textures, targets and sprite batch.
 */
namespace RENRORIX
{
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework;
	using System;
	using System.Collections.Generic;

	public class APNGHelper : IDisposable
	{
		/// <summary>
		/// Number of completed passes through the frame list, counted when the last frame is
		/// rendered.
		/// </summary>
		int alreadyPlays;
		private List<APNGFrame> _FrameList = new List<APNGFrame>();
		/// <summary>
		/// Time added up since the current frame was rendered; reset on every render from Update.
		/// </summary>
		private TimeSpan alreadyWaitTime = TimeSpan.Zero;
		private APNGFrame _BaseFrame;
		private Texture2D _RenderedTexture;
		private const int TOTAL_RENDER_TARGETS = 3;
		/// <summary>
		/// Rotating through these means the target being drawn into is never the one holding the
		/// previous canvas, which is copied into it as the base.
		/// </summary>
		private RenderTarget2D[] _RenderTargets;
		private int _RenderTargetIndex;
		/// <summary>
		/// A 1x1 pixel made from four zero bytes, i.e. transparent black, stretched over a region
		/// to erase it.
		/// </summary>
		private Texture2D _ErasingTexture;
		private RENRORIXGameEngine _Engine;
		private SpriteBatch _SpriteBatch;
		/// <summary>
		/// Loop limit from the acTL chunk; zero makes the animation repeat forever, since Update
		/// only stops advancing when it is nonzero.
		/// </summary>
		private readonly int _NumPlays;
		private readonly bool _IsSimplePNG;
		/// <summary>
		/// Stays -1 until the first RenderFrame call, which moves it to 0 without compositing.
		/// </summary>
		private int _CurrentRenderedIndex = -1;
		private int _MaxCacheableImageSize;
		private bool _IsCachedInRam;
		private Texture2D _CurrentRenderedFrame;
		private bool _Disposed;

		/// <summary>
		/// First pass of SOURCE blending: RGB becomes src.a*src.rgb and the destination colour is
		/// discarded, so the covered area is replaced, not blended.
		/// </summary>
		static readonly BlendState _ColorBlendState = new BlendState
		{
			ColorDestinationBlend = Blend.Zero,
			ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue,

			// Don't modify alpha.
			AlphaDestinationBlend = Blend.Zero,
			AlphaSourceBlend = Blend.SourceAlpha,
			ColorSourceBlend = Blend.SourceAlpha
		};

		/// <summary>
		/// Second pass of SOURCE blending: copies src.a into the alpha channel and discards the
		/// destination alpha.
		/// </summary>
		static readonly BlendState _AlphaBlendState = new BlendState
		{
			// Don't modify color.
			ColorWriteChannels = ColorWriteChannels.Alpha,

			AlphaDestinationBlend = Blend.Zero,
			ColorDestinationBlend = Blend.Zero,
			AlphaSourceBlend = Blend.One,
			ColorSourceBlend = Blend.One
		};

		/// <summary>
		/// A base frame without a texture marks the helper BadImageFormat and returns before the
		/// sprite batch and TotalFrames are set, so Update does nothing afterwards.
		/// </summary>
		public APNGHelper(RENRORIXGameEngine engine, string pngFile, int maxCacheableImageSize = 30000000)
		{
			_Engine = engine;
			var apng = new LibAPNG.APNG(pngFile, false);
			_MaxCacheableImageSize = maxCacheableImageSize;

			_BaseFrame = new APNGFrame(_Engine.GraphicsDevice, apng.DefaultImage, true);
			var imgTexture = _BaseFrame.FrameTexture;
			if (imgTexture == null)
			{
				_IsSimplePNG = true;
				BadImageFormat = true;
				return;
			}
			_IsSimplePNG = apng.IsSimplePNG;
			if (_IsSimplePNG)
			{
				_FrameList.Add(_BaseFrame);
				CurrentRenderedFrame = imgTexture;
			}
			else
			{
				_NumPlays = (int)apng.acTLChunk.NumPlays;
				// Frames are cached when all frames at the base size, at 4 bytes per pixel, fit
				// under the budget; e.g. 500x500 with 30 frames is 30,000,000 bytes, not below the
				// default, so those frames are not cached.
				if ((_BaseFrame.Width * _BaseFrame.Height * 4 * apng.Frames.Length) < (_MaxCacheableImageSize))
				{
					_IsCachedInRam = true;
				}
				foreach (var item in apng.Frames)
				{
					var newFrame = new APNGFrame(_Engine.GraphicsDevice, item, _IsCachedInRam);
					// Frames with no area are dropped, so TotalFrames can be smaller than the
					// decoded frame count.
					if (newFrame.Width <= 0 || newFrame.Height <= 0)
					{
						// ignore already included data
						continue;
					}
					_FrameList.Add(newFrame);
				}

			}
			_SpriteBatch = new SpriteBatch(_Engine.GraphicsDevice);
			TotalFrames = _FrameList.Count;
			apng.Dispose();
		}

		public Texture2D CurrentRenderedFrame
		{
			get
			{
				return _CurrentRenderedFrame;
			}

			private set
			{
				_CurrentRenderedFrame = value;
			}
		}

		public Point Dimensions
		{
			get;
			private set;
		}

		public int TotalFrames
		{
			get;
			private set;
		}

		public int CurrentFrameIndex
		{
			get
			{
				return _CurrentRenderedIndex;
			}
		}

		public bool BadImageFormat
		{
			get;
			protected set;
		}

		public void Update(GameTime gameTime)
		{
			if (BadImageFormat) return;
			// Dimensions are filled from the base frame on the first update.
			if (Dimensions.X == 0 || Dimensions.Y == 0)
			{
				Dimensions = new Point(_BaseFrame.Width, _BaseFrame.Height);
			}
			if (_IsSimplePNG)
			{
				if (CurrentRenderedFrame == null)
				{
					RenderFrame();
				}
				return;
			}

			// The first update of an animation renders frame 0 at once.
			if (CurrentFrameIndex == -1)
			{
				RenderFrame();
				CurrentRenderedFrame = _RenderedTexture;
			}

			if (_IsSimplePNG)
			{
				return;
			}

			// if more plays from the loop, re-render last frame
			if (_NumPlays != 0 && alreadyPlays >= _NumPlays)
			{
				// Once the loop limit is reached, the index is set one before the last, so
				// RenderFrame, which advances first, redraws the final frame on every update; with
				// 5 frames the index becomes 3 and frame 4 is drawn, and with one frame 0 wraps to
				// 0.
				if (_FrameList.Count > 1)
					_CurrentRenderedIndex = _FrameList.Count - 2;
				else
					_CurrentRenderedIndex = 0;
				RenderFrame();
				alreadyWaitTime = TimeSpan.Zero;
				return;
			}
			// render next frame
			if (alreadyWaitTime > _FrameList[_CurrentRenderedIndex].DelayTime)
			{
				// A frame is advanced only after the added time exceeds the current frame's delay;
				// the elapsed time of an update that renders is not added.
				RenderFrame();
				alreadyWaitTime = TimeSpan.Zero;
				// Reaching the last index counts one completed play.
				if (_CurrentRenderedIndex == _FrameList.Count - 1)
				{
					alreadyPlays++;
				}
				return;
			}
			alreadyWaitTime += gameTime.ElapsedGameTime;
		}

		/// <summary>
		/// Advances the frame index and draws that frame into the next render target. Drawing
		/// errors are swallowed and setup errors are written to the console, so a failed render
		/// leaves CurrentRenderedFrame on the previous canvas.
		/// </summary>
		private void RenderFrame()
		{
			try
			{
				if (_RenderTargets == null)
				{
					_RenderTargets = new RenderTarget2D[TOTAL_RENDER_TARGETS];
					for (int i = 0; i < TOTAL_RENDER_TARGETS; i++)
					{
						_RenderTargets[i] = new RenderTarget2D(_Engine.GraphicsDevice, _BaseFrame.Width, _BaseFrame.Height, false, SurfaceFormat.Color, DepthFormat.None);
					}
				}
				if (_ErasingTexture == null)
				{
					_ErasingTexture = new Texture2D(_Engine.GraphicsDevice, 1, 1);
					var color = new byte[4];
					_ErasingTexture.SetData(color);
				}
				// Targets are taken in the order 0, 1, 2, 0, and so on.
				RenderTarget2D currentRenderTarget = _RenderTargets[_RenderTargetIndex];
				_RenderTargetIndex++;
				_RenderTargetIndex %= TOTAL_RENDER_TARGETS;
				_Engine.PushRenderStack(RENRORIXGameEngine.DrawStackObject.RenderTargetOptions.New, currentRenderTarget, RENRORIXGameEngine.DrawStackObject.ScissorRectOptions.NoScissorRect);
				// Cleared to transparent so that areas no frame covers stay empty.
				_Engine.GraphicsDevice.Clear(Color.Transparent);
				try
				{
					// just one frame
					if (_CurrentRenderedIndex == -1)
					{
						_CurrentRenderedIndex++;
					}
					else
					{
						_CurrentRenderedIndex++;
						_CurrentRenderedIndex %= TotalFrames;
						// The previous canvas is copied first, so a frame that covers only a
						// sub-rectangle is composited onto the accumulated image.
						if (_RenderedTexture != null)
						{
							_SpriteBatch.Begin(SpriteSortMode.Immediate);
							_SpriteBatch.Draw(_RenderedTexture, Vector2.Zero, Color.White);
							_SpriteBatch.End();
						}
						// The frame shown before this one, wrapping around; with 5 frames and
						// current index 0 it is 4.
						var prevDisposedFrameIndex = (CurrentFrameIndex + TotalFrames - 1) % TotalFrames;
						var prevFrame = _FrameList[prevDisposedFrameIndex];
						switch (prevFrame.DisposeOp)
						{
							case LibAPNG.DisposeOps.NONE:
								break;
							case LibAPNG.DisposeOps.BACKGROUND:
								// Clear w/ background color.
								_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
								// Opaque blending writes the transparent pixel as is, so the
								// previous frame's region is erased rather than drawn over.
								_SpriteBatch.Draw(_ErasingTexture, new Rectangle(prevFrame.X, prevFrame.Y, prevFrame.Width, prevFrame.Height), Color.White);
								_SpriteBatch.End();
								break;
							case LibAPNG.DisposeOps.PREVIOUS:
								// Restore to previous contents.
								if (CurrentFrameIndex - 1 == 0)
								{
									// Both branches erase the previous frame's region to
									// transparent, as BACKGROUND does.
									_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
									_SpriteBatch.Draw(_ErasingTexture, new Rectangle(prevFrame.X, prevFrame.Y, prevFrame.Width, prevFrame.Height), Color.White);
									_SpriteBatch.End();
								}
								else
								{
									var prevFrame2 = _FrameList[prevDisposedFrameIndex];
									_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
									_SpriteBatch.Draw(_ErasingTexture, new Rectangle(prevFrame2.X, prevFrame2.Y, prevFrame2.Width, prevFrame2.Height), Color.White);
									_SpriteBatch.End();
								}
								break;
						}
					}

					var currentFrame = _FrameList[_CurrentRenderedIndex];
					var currentFrameTexture = currentFrame.FrameTexture;
					switch (currentFrame.BlendOp)
					{
						case LibAPNG.BlendOps.SOURCE:
							// First pass is for RGB.
							// Write color.rgb = src.a * src.rgb.
							_SpriteBatch.Begin(SpriteSortMode.Immediate, _ColorBlendState);
							// Together the two passes replace the region's pixels, alpha included,
							// with the frame's pixels.
							_SpriteBatch.Draw(currentFrameTexture, new Rectangle(currentFrame.X, currentFrame.Y, currentFrame.Width, currentFrame.Height), Color.White);
							_SpriteBatch.End();

							// Second pass is for alpha.
							// Write color.a = src.a.
							_SpriteBatch.Begin(SpriteSortMode.Immediate, _AlphaBlendState);
							_SpriteBatch.Draw(currentFrameTexture, new Rectangle(currentFrame.X, currentFrame.Y, currentFrame.Width, currentFrame.Height), Color.White);
							_SpriteBatch.End();
							break;
						case LibAPNG.BlendOps.OVER:
							// OVER uses SpriteBatch's default blending, compositing the frame over
							// the canvas.
							_SpriteBatch.Begin(SpriteSortMode.Immediate);
							_SpriteBatch.Draw(currentFrameTexture, new Rectangle(currentFrame.X, currentFrame.Y, currentFrame.Width, currentFrame.Height), Color.White);
							_SpriteBatch.End();
							break;
					}
					// Uncached frame textures are disposed right after their draw.
					if (!_IsCachedInRam) currentFrameTexture?.Dispose();
					_RenderedTexture = currentRenderTarget;
				}
				catch (Exception)
				{
				}
				// Runs even when drawing threw, because the inner catch swallows the exception, so
				// the render target pushed above is always popped.
				_Engine.RestoreSamplerState();
				_Engine.RestoreDefaultRasterizerState();
				_Engine.PopRenderStack();
				CurrentRenderedFrame = _RenderedTexture;
			}
			catch (Exception renderException)
			{
				Console.WriteLine(renderException);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases everything only once; later calls return at once, and a call with disposing
		/// false just sets the flag.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_Disposed == true)
			{
				return;
			}
			
			if (disposing)
			{
				if (_FrameList != null)
				{
					foreach (var item in _FrameList)
					{
						item.Dispose();
					}
					_FrameList?.Clear();
					_FrameList = null;
				}

				_RenderedTexture?.Dispose();
				_RenderedTexture = null;
				CurrentRenderedFrame?.Dispose();
				CurrentRenderedFrame = null;
				_ErasingTexture?.Dispose();
				_ErasingTexture = null;

				_BaseFrame?.Dispose();
				_BaseFrame = null;
				if (_RenderTargets != null)
				{
					for (int i = 0; i < TOTAL_RENDER_TARGETS; i++)
					{
						_RenderTargets[i]?.Dispose();
						_RenderTargets[i] = null;
					}
				}
				_RenderTargets = null;
				_Engine = null;
				_SpriteBatch?.Dispose();
				_SpriteBatch = null;

			}
			_Disposed = true;
		}
	}
}
