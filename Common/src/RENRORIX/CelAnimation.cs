using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX.Contracts;
using System.Xml.Serialization;
using CommonShared;
using RENRORIX;

namespace RENRORIX
{
	/// <summary>
	/// Sprite-sheet animation that cuts a texture into a grid of equal cells and shows one cell per
	/// frame.
	/// </summary>
	[XmlRoot("CelAnimation")]
	public class CelAnimation : ScreenComponent
	{
		public enum Playback
		{
		    Stop = 0,
			Pause,
			Play
		}

		#region private fields

		protected Playback _PlaybackStatus;
		protected uint _TotalFrames;
		protected uint _FrameIndex;
        protected uint _CelRows;
        protected uint _CelColumns;

		protected Texture2D _CelTexture;
        protected Rectangle[] _CelRects;

		/// <summary>
		/// Concept: Frame rate is 30 FPS; if you run the animation at the frame rate, then it will run at 30 frames per second. If you set it to 2
		/// then it will move to the next frame after every other frame.
		/// </summary>
		protected uint _FrameRate = 2;

		/// <summary>
		/// the internal counter that is used to step through every N number of frames.
		/// </summary>
		protected uint _InterFrameCounter = 0;
		#endregion

		#region public properties

		public uint TotalFrames
		{
			get
			{
				return _TotalFrames;
			}
		}

		public uint FrameIndex
		{
			get
			{
				return _FrameIndex;
			}
		}

		public uint CelRows
		{
			get 
			{
				return _CelRows;
			}
		}

		public uint CelColumns
		{
			get
			{
				return _CelColumns;
			}
		}
		#endregion

		#region public methods

		/// <summary>
		/// Concept: Frame rate is 30 FPS; if you run the animation at the frame rate, then it will run at 30 frames per second. If you set it to 2
		/// then it will move to the next frame after every other frame.
		/// </summary>
		/// <param name="framerate"></param>
		/// <returns></returns>
		public bool SetFrameRate(uint framerate)
		{
			if (framerate == 0)
			{
				return false;
			}

			_FrameRate = framerate;
			return true;
		}

		public bool SetFrameIndex(uint index)
		{
			// Indices at or past _TotalFrames are refused, because Draw indexes _CelRects with
			// this value directly.
			if (index < _TotalFrames)
			{
				_FrameIndex = index;
				return true;
			}

			return false;
		}

		public bool Play()
		{
			if (_TotalFrames < 1)
			{
				_PlaybackStatus = Playback.Stop;
				return false;
			}

			_PlaybackStatus = Playback.Play;
			return true;
		}

		public bool Stop()
		{
			_PlaybackStatus = Playback.Stop;
			// Stop also rewinds to the first frame; Pause keeps the current one.
			_FrameIndex = 0;
			return true;
		}

		public bool Pause()
		{
			if (_PlaybackStatus == Playback.Play)
			{
				_PlaybackStatus = Playback.Pause;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns null on any read or deserialize failure, after writing the exception to the
		/// console.
		/// </summary>
		public static CelAnimation Load(RENRORIXGameEngine engine, string filename)
		{
			CelAnimation cel = null;

			try
			{
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, System.IO.FileShare.Read))
				{
                    var xmlSerializer = SerializerBuilder.GetSerializer(typeof(CelAnimation), "CelAnimation");
                    cel = (CelAnimation)xmlSerializer.Deserialize(fs);
				}
			}
			catch (Exception exc)
			{
				Console.WriteLine(exc);
			}

			return cel;
		}

		/// <summary>
		/// Builds a new instance and leaves this one untouched. Cells are taken row by row, left to
		/// right.
		/// </summary>
		public CelAnimation Load(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, string texturename, uint columns, uint rows, uint totalframes)
		{
			try
			{
				CelAnimation fin = new CelAnimation(parentScreen, contentManager, panel);

				fin._CelTexture = contentManager.Load<Texture2D>(this, texturename);
				fin._TotalFrames = totalframes;
				fin._CelRows = rows;
				fin._CelColumns = columns;
				
				//split up the cel slices
                fin._CelRects = new Rectangle[totalframes];
				int currentIndex = 0;

				for (uint rowCount = 0; rowCount < rows; rowCount++)
				{
					for (uint columnCount = 0; columnCount < columns; columnCount++)
					{
                        // Multiplying before dividing keeps cell origins exact, e.g. width 100
                        // over 3 columns gives x = 0, 33, 66 with each cell 33 wide.
                        fin._CelRects[currentIndex] = new Rectangle((int)(fin._CelTexture.Width * columnCount) / (int)columns, 
                            (int)(fin._CelTexture.Height * rowCount) / (int)rows, fin._CelTexture.Width / (int)columns, fin._CelTexture.Height / (int)rows);
						++currentIndex;
					}
				}

				return fin;

			}
			catch (Exception exc)
			{
				Console.WriteLine(exc);
				return null;
			}
		}

		protected void _SetEngineAndLoadContent(RENRORIXGameEngine engine)
		{
			_Engine = engine;
		}

		public CelAnimation(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel) : base(parentScreen, contentManager, panel)
		{
		}
		#endregion

		public override void Draw()
		{
            base._Engine.DrawSpriteObject(this.Panel, this._CelTexture, this.Position, this._CelRects[this._FrameIndex], this.ScreenComponentColor, 
                this.Rotation, this.Origin, this.Scale, SpriteEffects.None, this.Depth);
		}

		#region RENRORIXGameEngine.GameComponent implementation
		
      public override void SignalTicketOfItemReset()
      {
      }

      /// <summary>
      /// Advances the frame only while playing and wraps back to 0 after the last frame.
      /// </summary>
      public override void Update(GameTime gameTime)
		{
			if (this._PlaybackStatus != Playback.Play)
			{
				return;
			}

			++this._InterFrameCounter;

			if (this._InterFrameCounter >= this._FrameRate)
			{
				this._InterFrameCounter = 0;
				++this._FrameIndex;

				if (this._FrameIndex >= this._TotalFrames)
				{
					this._FrameIndex = 0;
				}
			}
		}

		#endregion
	}
}
