/*
 * Computes where a popup is drawn relative to an anchor point inside a container of fixed size, as
 * an X and Y displacement chosen by the alignment. Value stores the anchor in a field and then
 * reads the X and Y properties. Only the best-fit branches use that field, so Value has to be
 * called again for each new location. Offset is kept non-negative and PopupSize defaults to zero,
 * so every alignment yields a zero delta until both are set.
 */
using System;

namespace ZalvaTro.Download.Wayfinding
{
	public class PopupAlignmentDelta
	{
		public PopupAlignmentDelta(PopupAlignment alignment, ZalvaTro.Base.SizeD containerSize)
		{
			this._alignment = alignment;
			this._containerSize = containerSize;
		}

		public ZalvaTro.Base.PointD Offset
		{
			get
			{
				return this._offset;
			}
			set
			{
				// Absolute values keep the offset a pure distance; XLeft and YTop supply the sign
				// by negating it. An offset of (-5, 3) is stored as (5, 3).
				this._offset = new ZalvaTro.Base.PointD(Math.Abs(value.X), Math.Abs(value.Y));
			}
		}

		public ZalvaTro.Base.SizeD PopupSize
		{
			get;
			set;
		} = new ZalvaTro.Base.SizeD(0, 0);

		public ZalvaTro.Base.PointD Value(ZalvaTro.Base.PointD location)
		{
			this._location = location;
			return new ZalvaTro.Base.PointD(this.X, this.Y);
		}

		/// <summary>
		/// Any alignment outside the nine named cases falls to the default branch, which picks a
		/// side for each location through XBest.
		/// </summary>
		private double X
		{
			get
			{
				switch (this._alignment)
				{
					case PopupAlignment.TopLeft:
					case PopupAlignment.Left:
					case PopupAlignment.BottomLeft:
						return this.XLeft;

					case PopupAlignment.Top:
					case PopupAlignment.Center:
					case PopupAlignment.Bottom:
						return this.XCenter;

					case PopupAlignment.TopRight:
					case PopupAlignment.Right:
					case PopupAlignment.BottomRight:
						return this.XRight;

					default:
						return this.XBest;
				}
			}
		}
		/// <summary>
		/// Left placement moves the popup its full width plus the gap to the left, so its right
		/// edge sits Offset.X before the anchor.
		/// </summary>
		private double XLeft
		{
			get
			{
				return -(this.PopupSize.Width + this.Offset.X);
			}
		}
		private double XCenter
		{
			get
			{
				return -this.PopupSize.Width / 2;
			}
		}
		private double XRight
		{
			get
			{
				return this.Offset.X;
			}
		}
		private double XBest
		{
			get
			{
				var offsetRight = this.XRight;
				// These are the room left on the right when placed right and on the left when
				// placed left; a negative value means overflow. Example: with container width 500,
				// anchor X 450, popup width 100 and offset 10, the right side gives
				// 500-(450+10+100) = -60 and the left gives 450-110 = 340, so the popup goes left
				// at -110.
				var bestDeltaRight = this._containerSize.Width - (this._location.X + offsetRight + this.PopupSize.Width);
				var offsetLeft = this.XLeft;
				var bestDeltaLeft = this._location.X + offsetLeft;
				if ((bestDeltaRight < 0) && (bestDeltaLeft < 0))
				{
					return this.XCenter;
				}
				else if (bestDeltaRight < 0)
				{
					return offsetLeft;
				}
				else if (bestDeltaLeft < 0)
				{
					return offsetRight;
				}
				else
				{
					// When both sides fit, the side with more room wins, and ties go right.
					return (Math.Abs(bestDeltaRight) >= Math.Abs(bestDeltaLeft)) ? offsetRight : offsetLeft;
				}
			}
		}

		private double Y
		{
			get
			{
				switch (this._alignment)
				{
					case PopupAlignment.TopLeft:
					case PopupAlignment.Top:
					case PopupAlignment.TopRight:
						return this.YTop;

					case PopupAlignment.Left:
					case PopupAlignment.Center:
					case PopupAlignment.Right:
						return this.YCenter;

					case PopupAlignment.BottomLeft:
					case PopupAlignment.Bottom:
					case PopupAlignment.BottomRight:
						return this.YBottom;

					default:
						return this.YBest;
				}
			}
		}
		private double YTop
		{
			get
			{
				return -(this.PopupSize.Height + this.Offset.Y);
			}
		}
		private double YCenter
		{
			get
			{
				return -this.PopupSize.Height / 2;
			}
		}
		private double YBottom
		{
			get
			{
				return this.Offset.Y;
			}
		}
		/// <summary>
		/// The vertical axis follows the same rule as XBest: bottom wins ties, and the centred
		/// value is used when both sides overflow.
		/// </summary>
		private double YBest
		{
			get
			{
				var offsetBottom = this.YBottom;
				var bestDeltaBottom = this._containerSize.Height - (this._location.Y + offsetBottom + this.PopupSize.Height);
				var offsetTop = this.YTop;
				var bestDeltaTop = this._location.Y + offsetTop;
				if ((bestDeltaBottom < 0) && (bestDeltaTop < 0))
				{
					return this.YCenter;
				}
				else if (bestDeltaBottom < 0)
				{
					return offsetTop;
				}
				else if (bestDeltaTop < 0) {
					return offsetBottom;
				}
				else
				{
					return (Math.Abs(bestDeltaBottom) >= Math.Abs(bestDeltaTop)) ? offsetBottom : offsetTop;
				}
			}
		}

		private readonly PopupAlignment _alignment;
		private readonly ZalvaTro.Base.SizeD _containerSize;
		private ZalvaTro.Base.PointD _location;
		private ZalvaTro.Base.PointD _offset = new ZalvaTro.Base.PointD(0, 0);
	}
}
