using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using RENRORIX.Component;
using RENRORIX.Contracts;
using DigitSpinDirection = RENRORIX.Component.Odometer.Odometer.SpinDirections;

namespace RENRORIX.Component.Odometer
{
	#region OdoSpinner Private Class
	internal class OdoSpinner : OdoDigit
	{
		/// <summary>
		/// Number of ROTATION_STEPS in the _RotationTable array.
		/// </summary>
		private const int ROTATION_STEPS = 100;
		protected float[] _RotationTable = new float[ROTATION_STEPS];

		#region OdoDigit Constructor
		// Constructor
		public OdoSpinner(Odometer parent, IMCPContentMgr contentManager, OdometerFont odofont, PanelScaler panel) : 
			base (parent, contentManager, panel, odofont) {
			// Generate the table that provides the rotation scale for the odometer.
			GenerateRotationTable();
		}
		#endregion

		#region OdoSpinner Virtual Functions
		// Calculate the array of values that we use to scale the horizontal component of the rotating sprite
		// created during the odo spin process.
		protected void GenerateRotationTable() {
			for(int i = 0; i < ROTATION_STEPS; ++i) {
				// Table of |cos| over half a turn: entry 0 and values near 100 are 1 (full width),
				// entry 50 is 0 (edge-on), which makes the digit look like a card turning.
				_RotationTable[i] = Math.Abs((float) Math.Cos((float) i / ROTATION_STEPS * Math.PI));
			}
		}

		public override void Update(GameTime gametime)
		{
			if (_OdoFont == null)
				return;

			// Increment velocity by acceleration over elapsed time.
			Velocity += Acceleration * gametime.ElapsedGameTime.Ticks / 16000F; 

			if(Velocity > MaxVelocity)
			{
				Velocity = MaxVelocity;
			}

			// Increment the ratation angle by velocity over elapsed time.
			RotationPosition += Velocity;

            // Check for rollover.
            // Is the angle rollover?
            if (RotationPosition > ROTATION_STEPS)
            {
                RotationPosition -= ROTATION_STEPS;
                IncrCarry();
            }

            // Calculate remaining distance. If 0 and there is rotation, reset the rotation.
            int diff = (FinalValue >= _CurrentValue ? FinalValue - _CurrentValue : (FinalValue + 10) - _CurrentValue);
            // Stopping only happens on the target digit and only when free-wheeling is off; a
            // free-wheeling digit keeps turning past its target.
            if (diff == 0 && RotationPosition != 0 && !FreeWheelFlag)
            {
                RotationPosition = 0;
                Velocity = 0;
                Acceleration = 0;
            }

            // If next digit is slightly delayed.
            if (_CurrentValue == 9 && RotationPosition != 0 && AscendingNeighbor != null)
            {
                AscendingNeighbor.RolloverEvent(RotationPosition);
            }
		}

		public override void RollToValue(byte value)
		{
			this.FinalValue = value;
			this.Acceleration = DEFAULT_ACCELERATION;
		}

		public override void SnapToValue(byte value)
		{
			this.FinalValue = this._CurrentValue = value;
			
			this.RotationPosition = 0;
			this.Velocity = 0;
			this.Acceleration = 0;
		}

		//This does the drawing, its gets called from the components screen object
		public override void Draw() 
		{ 
			if(_OdoFont == null) return;

			// Get the current digit and the next digit rectangles for the odo.
			Rectangle currentDigitRect, nextDigitRect;
			Texture2D currentTexture, nextTexture;
			_OdoFont.GetDigit(_CurrentValue, out currentDigitRect, out currentTexture);
			_OdoFont.GetDigit((byte)((_CurrentValue + 1) % 10), out nextDigitRect, out nextTexture);

			// Value may have rolled past the edges of the array of odo digits.
			int dialPosition = (int) RotationPosition;
			// Position can reach exactly 100 before rollover runs, which would index past the
			// 100-entry table.
			if(dialPosition >= ROTATION_STEPS)	dialPosition = ROTATION_STEPS-1;

			// Create a matrix that can handle the rotation of an angle.
			Matrix rotMat = Matrix.CreateRotationZ(_Odometer.Rotation);
			Vector2 scaling = this.Scale;
			scaling.X *= _RotationTable[dialPosition];

			// Calculate the proper x origin for rotation to be centered on sprite.
			Vector2 spriteCenter = new Vector2((float) (currentDigitRect.Width / 2), 0);
		    Vector3 rotOrigin = new Vector3(-Origin.X + spriteCenter.X, -Origin.Y, 0);
			Vector3 rotationOrigin = Vector3.Transform(rotOrigin, rotMat);
            Vector2 position = Position + new Vector2(rotationOrigin.X, rotationOrigin.Y);

			// If we should be hiding the digit, don't draw it.
			if(ShowDigit == false)
				return;

			// Now that we know it'll be centered, draw the sprite.
			if(dialPosition <= 50) {
				_Engine.DrawSpriteObject(Panel, currentTexture, position,
					currentDigitRect, _Odometer.ScreenComponentColor,
					_Odometer.Rotation, spriteCenter, scaling,
					SpriteEffects.None, this.Depth
                    );
			}
			else {
				_Engine.DrawSpriteObject(Panel, nextTexture, position,
					nextDigitRect, _Odometer.ScreenComponentColor,
					_Odometer.Rotation, spriteCenter, scaling,
					SpriteEffects.None, this.Depth
                    );
			}
		}

		public override void SignalTicketOfItemReset()
		{
		}

		public override void RolloverEvent(float position) {
			Velocity = 0;
			Acceleration = 0;
			RotationPosition = position;
			// A neighbour driven by a carry has its own motion stopped and follows the position
			// passed in, and the chain continues through any further 9s.
			_Odometer.RepositionFlag = true;

			if(_CurrentValue == 9 && AscendingNeighbor != null) {
				AscendingNeighbor.RolloverEvent(position);
			}
		}

		public override void IncrCarry() {
			++_CurrentValue;
			// Reset the spin
			RotationPosition = 0;
			
			// If the CurrentValue overflows, increment the digit to the left.
			if(_CurrentValue > 9) {
				if(AscendingNeighbor != null)
					AscendingNeighbor.IncrCarry();

				_CurrentValue = 0;
			}
		}
		#endregion
	}
	#endregion

    #region OdoWheel Class
	public class OdoWheel : OdoDigit
	{
		#region OdoDigit Constructor
		// Constructor
		public OdoWheel(Odometer parent, IMCPContentMgr contentManager, OdometerFont odofont, PanelScaler panel) : 
			base (parent, contentManager, panel, odofont) {
		}
		#endregion

		#region OdoWheel Virtual Functions
		public override void Update(GameTime gametime) {
			if(_OdoFont == null)
				return;

			// Increment velocity by acceleration over elapsed time.
			Velocity += Acceleration * gametime.ElapsedGameTime.Ticks / 16000F; 

			if(Velocity > MaxVelocity) {
				Velocity = MaxVelocity;
			}

			// Increment the ratation angle by velocity over elapsed time.
			RotationPosition += Velocity;

            // Check for rollover.
            if (RotationPosition > 100) {
                RotationPosition -= 100;
                IncrCarry();
            }

            // Calculate remaining distance. If 0 and there is rotation, reset the rotation.
            int diff = (FinalValue >= _CurrentValue ? FinalValue - _CurrentValue : (FinalValue + 10) - _CurrentValue);
            if (diff == 0 && RotationPosition != 0 && !FreeWheelFlag) {
                RotationPosition = 0;
                Velocity = 0;
                Acceleration = 0;
            }

            // If next digit is slightly delayed.
            if (_CurrentValue == 9 && RotationPosition != 0 && AscendingNeighbor != null) {
                AscendingNeighbor.RolloverEvent(RotationPosition);
            }
		}

		public override void RollToValue(byte value) {
			this.FinalValue = value;
			this.Acceleration = DEFAULT_ACCELERATION;
		}

		public override void SnapToValue(byte value) {
			this.FinalValue = this._CurrentValue = value;
			
			this.RotationPosition = 0;
			this.Velocity = 0;
			this.Acceleration = 0;
		}

		//This does the drawing, its gets called from the components screen object
		public override void Draw() { 
			if(_OdoFont == null) return;

			// Get the current digit and the next digit rectangles for the odo.
			Rectangle currentDigitRect, nextDigitRect;
			Texture2D currentTexture, nextTexture;
			_OdoFont.GetDigit(_CurrentValue, out currentDigitRect, out currentTexture);
			_OdoFont.GetDigit((byte)((_CurrentValue + 1) % 10), out nextDigitRect, out nextTexture);

			// Optimize by just copying the pieces instead of having to rotate the digits.
			// Being that there are only two options, we don't need to do extra work.
			Rectangle currentArea, nextArea, textRect;
			switch(SpinDirection)
			{
				case DigitSpinDirection.UPWARD:
				{
					// Calculate the distance from bottom to pass.
					int cutoffHeight = (int)((this.Height * RotationPosition / 100));
					// Position may slightly exceed 100 before rollover, so the shown part is
					// limited to the full height.
					if(cutoffHeight > Height)	cutoffHeight = Height;

					// The text area occupies the bottom of the odometer which we know by SpinDirection.
					currentArea = new Rectangle((int)Position.X, (int)Position.Y, Width, Height);
					textRect = currentArea;
					textRect.Height = cutoffHeight;

					// Take a chunk out , adjust the Y by that much since the digit grows.
					nextDigitRect.Height = cutoffHeight;

					// The current digit must move. Shift it up and shorten its rectangle.
					currentArea.Height -= cutoffHeight;
					currentArea.Y += cutoffHeight;
					currentDigitRect.Height = currentArea.Height;
					// Upward roll shows the bottom of the outgoing digit above the top of the
					// incoming one, joined at the cutoff line.
					nextDigitRect.Y += currentArea.Height;
					// Since we are passing the origin a little better be able to pinpoint the center of rotation.
					Vector2 newOrigin = Origin;
					// Origin is moved so the shortened outgoing slice is drawn lower by the
					// cutoff, and the two slices together fill the digit area.
					newOrigin.Y -= cutoffHeight;

					if(ShowDigit)
					{
						_Engine.DrawSpriteObject(Panel, currentTexture, Position, currentDigitRect,
							_Odometer.ScreenComponentColor, 0, newOrigin, Scale, 
							SpriteEffects.None, Depth);

						_Engine.DrawSpriteObject(Panel, nextTexture, Position, nextDigitRect,
							_Odometer.ScreenComponentColor, 0, Origin, Scale, 
							SpriteEffects.None, Depth);
					}
				}
				break;
				case DigitSpinDirection.DOWNWARD:
				{
					// Calculate the distance the bottom must move.
					int cutoffHeight = (int)((Height * RotationPosition / 100));
					if(cutoffHeight > Height)	cutoffHeight = Height;

					// Text rect is located at the bottom of this position.
					currentArea = new Rectangle((int)Position.X, (int)Position.Y, Width, Height);
					textRect = currentArea;
					textRect.Height = cutoffHeight;
					// Text rect needs to slide down since we're working opposite direction.
					textRect.Y += Height - cutoffHeight;

					// Next digit rect will be taller with the shift downward.
					nextDigitRect.Height = cutoffHeight;

					// The current digit must move. Shift it up and shorten its rectangle.
					currentArea.Height -= cutoffHeight;
					// Downward roll shows the lower part of the outgoing digit under the top of
					// the incoming digit.
					currentDigitRect.Y += cutoffHeight;
					currentDigitRect.Height = Height - cutoffHeight;
					// Since we are passing the origin a little better be able to pinpoint the center of rotation.
					Vector2 newOrigin = Origin;
					// The incoming slice is shifted down by the remaining height so it ends where
					// the outgoing slice starts.
					newOrigin.Y -= Height - cutoffHeight;

					if(ShowDigit)
					{
						_Engine.DrawSpriteObject(Panel, currentTexture, Position, currentDigitRect,
							_Odometer.ScreenComponentColor, 0, Origin, Scale,
							SpriteEffects.None, Depth);

						_Engine.DrawSpriteObject(Panel, nextTexture, Position, nextDigitRect,
							_Odometer.ScreenComponentColor, 0, newOrigin, Scale,
							SpriteEffects.None, Depth);
					}
				}
				break;
			}
		}

		public override void SignalTicketOfItemReset() {
		}

		public override void RolloverEvent(float position) {
			Velocity = 0;
			Acceleration = 0;
			RotationPosition = position;
			_Odometer.RepositionFlag = true;

			if(_CurrentValue == 9 && AscendingNeighbor != null) {
				AscendingNeighbor.RolloverEvent(position);
			}
		}

		public override void IncrCarry() {
			++_CurrentValue;
			// Reset the spin
			RotationPosition = 0;
			
			// If the CurrentValue overflows, increment the digit to the left.
			if(_CurrentValue > 9) {
				if(AscendingNeighbor != null)
					AscendingNeighbor.IncrCarry();

				_CurrentValue = 0;
			}
		}
		#endregion
	}
	#endregion
}
