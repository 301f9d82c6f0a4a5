/*
 * Describes one rectangular page area on the table: Position with Width and Height, plus the run
 * of events it holds, from StartEventIndex to LastEventIndex. The Width and Height setters keep
 * Right and Bottom in step. Position is a public field, so assigning it directly leaves those
 * edges stale until PositionChanged is called.
 */
using Microsoft.Xna.Framework;

namespace AlvoNo.LdTable
{
	//Describes a "virtual page" (assembly) that fits on the table area. Includes the events that fit, and the dimensions
	public class AssemblyPositionInfo
	{
		//*************************************************
		//WIDTH
		//*************************************************
		private int _Width = 0;
		/// <summary>
		/// The setter derives Right from the current Position.X, so Position must already hold its
		/// final value when Width is assigned.
		/// </summary>
		public int Width
		{
			get => this._Width; 
			set
			{
				this._Width = value;
				this.Right = this.Position.X + value;
			}
		}

		//*************************************************
		//HEIGHT
		//*************************************************

		private int _Height = 0;
		public int Height
		{
			get => this._Height;
			set
			{
				this._Height = value;
				this.Bottom = this.Position.Y + value;
			}
		}

		//*************************************************
		//SET DIMENSIONS
        //*************************************************
		public Vector2 Position;
		/// <summary>
		/// Right and Bottom are stored, not computed on read.
		/// </summary>
		public float Right { get; protected set; } = 0;
		public float Bottom { get; protected set; } = 0;
		public const int UnknownPosition = -1;

		//-------------------------------------------------

		public int AssemblyIndex { get; set; } = InvalidAssemblyIndex;
		public const int InvalidAssemblyIndex = -1;

		//-------------------------------------------------

		public bool Active { get; set; } = false;

		public bool StartWithGroupByBand = false;

		public int StartEventIndex { get; set; } = 0;
		public int EventOnThisPage { get; set; } = 0;

		public int Columnns = 0;
		public int Rows = 0;

		/// <summary>
		/// For example, StartEventIndex 4 with EventOnThisPage 3 gives 6. With zero events the
		/// result is StartEventIndex - 1, which is why IsEventIndexOnThisPage also checks that the
		/// count is positive.
		/// </summary>
		public int LastEventIndex => this.StartEventIndex + this.EventOnThisPage - 1;

		public int RequiredWidth = 0;
		public int RequiredHeight = 0;

		//*************************************************
		//CONSTRUCTOR
		//*************************************************
		public AssemblyPositionInfo(Vector2 position, int width, int height)
		{
			// Position is set before Width and Height so that their setters compute Right and
			// Bottom from it.
			this.Position = position;
			this.Width = width;
			this.Height = height;
		}

		//*************************************************
		//FUNCTIONS
		//*************************************************

		//Is a position in this assembly
		public bool PointInPosition(Vector2 testPt) 
		{
			// All comparisons are strict, so a point lying exactly on an edge counts as outside.
			if(this.Position.X < testPt.X && this.Right > testPt.X && this.Position.Y < testPt.Y && this.Bottom > testPt.Y)
				return true;
			return false;
		}

		//Change these derived info members
		public void PositionChanged()
		{
			this.Right = this.Position.X + this._Width;
			this.Bottom = this.Position.Y + this._Height;
		}

		//Does this assembly have this index
		public bool IsEventIndexOnThisPage(int index)
		{
			return (this.EventOnThisPage > 0 && this.StartEventIndex <= index && index <= this.LastEventIndex);
		}
	}
}
