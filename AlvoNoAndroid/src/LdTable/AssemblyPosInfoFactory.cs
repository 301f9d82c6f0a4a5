using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using ContentManager.DataModel;
using ZalvaTro.Download;

namespace AlvoNo.LdTable
{
	//A specialized object for dividing a set of event data into units (pages)
	internal class AssemblyPosInfoFactory
	{
		//*************************************************
		//FIELDS
		//*************************************************
		private readonly TableLayoutHelper _LayoutHelper;
		private List<Event> _EventList;
		private int _CurrentIndex;
		private int _PageStartIndex;
		private ITextResolver _Resolver;
		private bool _DoAnyItemsFit;
		protected ConfigureItemBand OnConfigureItem;
		protected ConfigureGroupByBand OnConfigureGroupBy;

		//*************************************************
		//CONSTRUCTORS
		//*************************************************
		public AssemblyPosInfoFactory(TableLayoutHelper layoutHelper)
		{
			this._LayoutHelper = layoutHelper;
		}

		//*************************************************
		//CREATE INFO
		//*************************************************
		//Create a list of virtual pages that will fit on the table
		public List<AssemblyPositionInfo> CreateInfo(List<Event> eventList)
		{
			var posInfoColl = new List<AssemblyPositionInfo>();
			this._EventList = eventList;
			this._CurrentIndex = 0;
			this._DoAnyItemsFit = false;

			// Pages are laid end to end along the scroll axis, so page N starts where page N-1
			// ended, e.g. heights 400 and 400 give the third page Y = 800.
			var thePosition = Vector2.Zero;
			while(this._CurrentIndex < this._EventList.Count)
			{
				// Each page starts at full table size; Continuous layouts later overwrite Width or
				// Height with the required extent.
				var posInfo = new AssemblyPositionInfo(thePosition, this._LayoutHelper.TableWidth, this._LayoutHelper.TableHeight);
				posInfo.AssemblyIndex = posInfoColl.Count;

				posInfo.Active = false;
				this.CalcPositionInfo(posInfo);
				// No page can take even one event (first band taller than the table), so stop
				// here; otherwise the loop would add empty pages forever without advancing
				// _CurrentIndex.
				if(this._DoAnyItemsFit == false)
					break;
				posInfoColl.Add(posInfo);

				//Move to next position
				if(this._LayoutHelper.IsVertical)
					thePosition.Y += posInfo.Height;
				else
					thePosition.X += posInfo.Width;
			}
			// Drop the list reference so the factory holds no events between calls; CreateInfo
			// must be called again with a list before reuse.
			this._EventList = null;

			return posInfoColl;
		}

		//Determine how many events will fit inside the table passed in
		private void CalcPositionInfo(AssemblyPositionInfo posInfo)
		{
			//Determine the boundaries of the "event area" (all of the full event bands) that we'll work with
			if(this._LayoutHelper.ContentPagingType == EventListContent.PagingType.None)
				this.CalcNoneStylePositionInfo(posInfo);
			else if(this._LayoutHelper.FillDirection == true)
				this.CalcVerticalPositionInfo(posInfo);
			else
				this.CalcHorizontalPositionInfo(posInfo);
		}

		//This is for an Event Style 1: no flow, static visible events
		//Zone Show with Panels: No paging, static visible events, visual effect
		private void CalcNoneStylePositionInfo(AssemblyPositionInfo posInfo)
		{
			//Determine the boundaries of the "event area" (all of the full event bands) that we'll work with
			var colWidth = this._LayoutHelper.AdjustedBandWidth + this._LayoutHelper.Layout.RightMargin;
			// A column may start only if a full band still fits to its right, e.g. table 1000 and
			// band 300 allow starts up to X = 700.
			var maxAreaRight = this._LayoutHelper.TableWidth - this._LayoutHelper.AdjustedBandWidth;
			// Continuing a column needs room for one more plain band plus gap below the current Y.
			var maxAreaBottom = this._LayoutHelper.TableHeight - this._LayoutHelper.BandHeight - this._LayoutHelper.BandGapHeight;

			//Allow for unlimited right boundary...
			if(this._LayoutHelper.Continuous == true)
				maxAreaRight = this._LayoutHelper.TableWidth;

			// NeedGroupByBand compares against _PageStartIndex, so it must be set before the first
			// group-by test on this page.
			this._PageStartIndex = this._CurrentIndex;
			posInfo.StartEventIndex = this._CurrentIndex;
			posInfo.StartWithGroupByBand = this.NeedGroupByBand();

			posInfo.RequiredWidth = 0;
			posInfo.RequiredHeight = 0;

			int thisX = this._LayoutHelper.Layout.LeftMargin;
			int thisY = 0;
			int rows = 0;
			int curCol = 0;

			while(true)
			{
				//Determine the required height of the next event
				var requiredHeight = this._LayoutHelper.BandHeight + this._LayoutHelper.BandGapHeight;
				if(this.NeedGroupByBand())
					requiredHeight += this._LayoutHelper.GroupByHeight;
				// The test uses the full table height, not maxAreaBottom, so a group header can
				// push an event onto the next column or page.
				if(thisY + requiredHeight <= this._LayoutHelper.TableHeight) //Test against table height, can we fit the event?
				{
					//Will fit //OK, we have room to show another event
					this._DoAnyItemsFit = true;
					thisY += requiredHeight;
					// Rows are counted only in the first column; later columns reuse that count.
					if(curCol == 0)
						rows++;
					this._CurrentIndex++;

					//Stop at the end of the column if we hit the end of the events, or gone past the vertical boundary
					if(thisY <= maxAreaBottom && this._CurrentIndex < this._EventList.Count)
						continue;
				}
				//Won't fit or at end of events, so go to next column

				if(posInfo.RequiredHeight < thisY)
					posInfo.RequiredHeight = thisY;
				thisY = 0;
				thisX += colWidth;
				curCol++;

				//Stop at end of all event columns
				if(this._LayoutHelper.IsMultiColumn == false || thisX > maxAreaRight || this._CurrentIndex >= this._EventList.Count)
					break;
			}

			// On an empty list this is zero because the while loop in CreateInfo never runs.
			posInfo.EventOnThisPage = this._CurrentIndex - posInfo.StartEventIndex;
			posInfo.Columnns = curCol;
			posInfo.Rows = rows;
			posInfo.RequiredWidth = thisX;

			if(this._LayoutHelper.Continuous == true)
				posInfo.Width = posInfo.RequiredWidth;
		}

		//A vertical positioner stacks events from top to bottom, columns go from left to right.
		private void CalcVerticalPositionInfo(AssemblyPositionInfo posInfo)
		{
			//Determine the boundaries of the "event area" (all of the full event bands) that we'll work with
			var colWidth = this._LayoutHelper.AdjustedBandWidth + this._LayoutHelper.Layout.RightMargin;
			var maxAreaRight = this._LayoutHelper.TableWidth - this._LayoutHelper.AdjustedBandWidth;
			var maxAreaBottom = this._LayoutHelper.TableHeight - this._LayoutHelper.BandHeight - this._LayoutHelper.BandGapHeight;

			//Allow for unlimited bottom boundary...
			if(this._LayoutHelper.Continuous == true)
				maxAreaBottom = this._LayoutHelper.TableHeight;

			this._PageStartIndex = this._CurrentIndex;
			posInfo.StartEventIndex = this._CurrentIndex;
			// Recorded before any index moves, so the page knows whether its first band carries a
			// header.
			posInfo.StartWithGroupByBand = this.NeedGroupByBand();
			posInfo.RequiredWidth = 0;

			int thisX = this._LayoutHelper.Layout.LeftMargin;
			int thisY = 0;
			int columns = 0;
			int rows = 0;

			//For each row (until full, unless single page)
			do
			{
				var needGroupBy = false;
				// Saved so a row that overflows the height can be rolled back whole and restarted
				// on the next page.
				var tryCurrentIndex = this._CurrentIndex;

				//For each column
				do
				{
					// A row gets one header height if any event in it starts a group or page,
					// since all columns of the row share one Y.
					needGroupBy = needGroupBy || this.NeedGroupByBand();
					thisX += colWidth;
					if(rows == 0)
						columns++; //Since we're adding columns, there must be at least one row	
					this._CurrentIndex++;

				//While add more columns, count, and width will contain requested item
				} while(this._LayoutHelper.IsMultiColumn == true && (thisX <= maxAreaRight && this._CurrentIndex < this._EventList.Count));


				var requiredHeight = thisY + this._LayoutHelper.BandHeight + this._LayoutHelper.BandGapHeight;
				if(needGroupBy)
					requiredHeight += this._LayoutHelper.GroupByHeight;

				// The first row is always kept even if too tall, so every page makes progress and
				// CreateInfo cannot loop forever.
				if(this._LayoutHelper.Continuous == false && requiredHeight > this._LayoutHelper.TableHeight && rows != 0)
				{
					//Reset to before this row started
					this._CurrentIndex = tryCurrentIndex;
					break;
				}

				this._DoAnyItemsFit = true;
				if(posInfo.RequiredWidth < thisX)
					posInfo.RequiredWidth = thisX;
				thisY = requiredHeight;
				rows++;

				// Each row restarts at the left margin; thisX already held the width reached by
				// this row.
				thisX = this._LayoutHelper.Layout.LeftMargin;

			//Is there room for another row?
			} while(thisY <= maxAreaBottom && this._CurrentIndex < this._EventList.Count);

			posInfo.EventOnThisPage = this._CurrentIndex - posInfo.StartEventIndex;
			posInfo.Columnns = columns;
			posInfo.Rows = rows;
			posInfo.RequiredHeight = thisY;

			if(this._LayoutHelper.Continuous == true)
				posInfo.Height = posInfo.RequiredHeight;
		}

		//A horizontal positioner stacks events from left to right, rows go from top to bottom.
		private void CalcHorizontalPositionInfo(AssemblyPositionInfo posInfo)
		{
			//Determine the boundaries of the "event area" (all of the full event bands) that we'll work with
			var colWidth = this._LayoutHelper.AdjustedBandWidth + this._LayoutHelper.Layout.RightMargin; //Event Show adjusted width
			var maxAreaRight = this._LayoutHelper.TableWidth - this._LayoutHelper.AdjustedBandWidth;
			var maxAreaBottom = this._LayoutHelper.TableHeight - this._LayoutHelper.BandHeight - this._LayoutHelper.BandGapHeight;

			//Allow for unlimited right boundary...
			if(this._LayoutHelper.Continuous == true)
				maxAreaRight = this._LayoutHelper.TableWidth;

			this._PageStartIndex = this._CurrentIndex;
			posInfo.StartEventIndex = this._CurrentIndex;
			posInfo.StartWithGroupByBand = this.NeedGroupByBand();

			posInfo.RequiredWidth = 0;
			posInfo.RequiredHeight = 0;

			int thisX = this._LayoutHelper.Layout.LeftMargin;
			int thisY = 0;
			int rows = 0;
			int curCol = 0;

			while(true)
			{
				//Determine the required height of the next event
				var requiredHeight = this._LayoutHelper.BandHeight + this._LayoutHelper.BandGapHeight;
				if(this.NeedGroupByBand())
					requiredHeight += this._LayoutHelper.GroupByHeight;
				if(thisY + requiredHeight <= this._LayoutHelper.TableHeight)
				{
					//The vertical space will fit event
					this._DoAnyItemsFit = true;
					thisY += requiredHeight;
					if(curCol == 0)
						rows++;
					this._CurrentIndex++;

					//Stop at the end of the column if we hit the end of the events, or gone past the vertical boundary
					if(this._LayoutHelper.IsMultiColumn == true && thisY <= maxAreaBottom && this._CurrentIndex < this._EventList.Count)
						continue;
				}
				//Won't fit or at end of events, so go to next column

				if(posInfo.RequiredHeight < thisY)
					posInfo.RequiredHeight = thisY;
				thisY = 0;
				thisX += colWidth;
				curCol++;

				//Stop at end of all event columns, or width reached
				if(thisX > maxAreaRight || this._CurrentIndex >= this._EventList.Count)
					break;
			}

			posInfo.EventOnThisPage = this._CurrentIndex - posInfo.StartEventIndex;
			// The column here is a wrap position; with Continuous the right bound is the whole
			// table width.
			posInfo.Columnns = curCol; //Horizontal fill direction with "continuous" will wrap, so posInfo rows and columns will not contain all columns and rows
			posInfo.Rows = rows;
			posInfo.RequiredWidth = thisX;

			if(this._LayoutHelper.Continuous == true)
				posInfo.Width = posInfo.RequiredWidth;
		}

		//Start new band with a group by band when...
		private bool NeedGroupByBand()
		{
			//Will this style use the group by band?
			if(this._LayoutHelper.HasGroupByEnabled == false)
				return false;

			//When starting group or page or events
			if((this._CurrentIndex == this._PageStartIndex && this._LayoutHelper.Continuous == false) || this.IsStartingNewGroup())
				return true;
			return false;
		}

		//Does the next event have a new group?
		private bool IsStartingNewGroup()
		{
			//At end?
			if(this._CurrentIndex < 1 || this._CurrentIndex >= this._EventList.Count)
				return true;

            var prev = this._EventList[this._CurrentIndex - 1];
            var cur = this._EventList[this._CurrentIndex];
			return prev.GroupId != cur.GroupId;
		}

		//*************************************************
		//DETERMINE EVENT POSITIONS
		//*************************************************
		public delegate void ConfigureGroupByBand(ITextResolver resolver, AssemblyPositionInfo posInfo, int eventIndex, int left, int top);
		public delegate void ConfigureItemBand(ITextResolver resolver, AssemblyPositionInfo posInfo, int eventIndex, int left, int top);

		public void DetermineEventPositions(ITextResolver resolver, AssemblyPositionInfo posInfo, ConfigureItemBand itemCallback, ConfigureGroupByBand groupByCallback)
		{
            // Positions are resolved against the resolver's own event list, which must match the
            // list used in CreateInfo for StartEventIndex to be valid.
            var eventList = resolver?.Container?.EventList;
			if(posInfo == null || posInfo.EventOnThisPage == 0 || eventList == null || !eventList.Any())
				return;

			this._Resolver = resolver;
			this._EventList = eventList;
			// Callbacks are added with += and cleared after the pass, so each call sees only its
			// own handlers.
			this.OnConfigureItem += itemCallback;
			this.OnConfigureGroupBy += groupByCallback;

			//Set the event index width, type, and flow direction
			if(this._LayoutHelper.ContentPagingType == EventListContent.PagingType.None)
				this.DetermineNoneStylePositionInfo(posInfo);
			else if(this._LayoutHelper.FillDirection == true)
				this.DetermineEventVerticalPositions(posInfo);
			else
				this.DetermineEventHorizontalPositions(posInfo);

			// Cleared so the factory keeps no references to the caller's resolver, list or
			// handlers.
			this.OnConfigureItem = null;
			this.OnConfigureGroupBy = null;
			this._Resolver = null;
			this._EventList = null;
		}

		//This is for an Event Style 1: no flow, static visible events
		//Also Zone Show with Panels: no paging, static, visual effect style
		private void DetermineNoneStylePositionInfo(AssemblyPositionInfo posInfo)
		{
			var colWidth = this._LayoutHelper.AdjustedBandWidth + this._LayoutHelper.Layout.RightMargin;
			var maxAreaRight = posInfo.RequiredWidth;
			// Uses the height computed in CreateInfo; this pass must mirror the same fit rules or
			// placed positions will drift from the page sizes.
			var maxAreaBottom = posInfo.RequiredHeight - this._LayoutHelper.BandHeight;

			// Both indexes restart at the page's first event so NeedGroupByBand gives the same
			// answers as during CreateInfo.
			this._CurrentIndex = posInfo.StartEventIndex;
			this._PageStartIndex = this._CurrentIndex;
			int thisX = this._LayoutHelper.Layout.LeftMargin;
			int thisY = 0;
			int counter = 0;

			while(true)
			{
				//Determine the required height of the next event
				var requiredHeight = this._LayoutHelper.BandHeight + this._LayoutHelper.BandGapHeight;
				var needGroupBy = this.NeedGroupByBand();
				if(needGroupBy)
					requiredHeight += this._LayoutHelper.GroupByHeight;

				if(thisY + requiredHeight <= this._LayoutHelper.TableHeight)
				{ 
					//Will fit, go ahead and fill in band
					if(needGroupBy)
					{
						OnConfigureGroupBy?.Invoke(this._Resolver, posInfo, this._CurrentIndex, thisX, thisY);
						// The item sits directly below its header at the same left edge.
						OnConfigureItem?.Invoke(this._Resolver, posInfo, this._CurrentIndex, thisX, thisY + this._LayoutHelper.GroupByHeight);
					}
					else 
						OnConfigureItem?.Invoke(this._Resolver, posInfo, this._CurrentIndex, thisX, thisY);

					//Move to next
					thisY += requiredHeight;
					this._CurrentIndex++;
					counter++;

					//Break out of this column when end of vertical space, or end of the events on this page
					if(thisY <= maxAreaBottom && counter < posInfo.EventOnThisPage)
						continue;
				}

				//Set the required of this column as this will detect the height the table must be for all the events
				if(posInfo.RequiredHeight < thisY)
					posInfo.RequiredHeight = thisY;
				thisY = 0;
				thisX += colWidth;

				if(this._LayoutHelper.IsMultiColumn == false || thisX > maxAreaRight || counter >= posInfo.EventOnThisPage)
					break;
			}
		}

		//A vertical positioner stacks events from top to bottom, columns go from left to right.
		private void DetermineEventVerticalPositions(AssemblyPositionInfo posInfo)
		{
			//We know how many events fit in a vertical column, now place them
			var colWidth = this._LayoutHelper.AdjustedBandWidth + this._LayoutHelper.Layout.RightMargin;
			// Mirrors the CreateInfo limit: a column may start only if a full band fits before
			// RequiredWidth.
			var maxAreaRight = posInfo.RequiredWidth - this._LayoutHelper.AdjustedBandWidth;
			var maxAreaBottom = posInfo.RequiredHeight;

			this._CurrentIndex = posInfo.StartEventIndex;
			this._PageStartIndex = this._CurrentIndex;
			int thisX = this._LayoutHelper.Layout.LeftMargin;
			int thisY = 0;
			int counter = 0;

			do //While Y position is less than area height
			{
				var needGroupBy = false;
				do //While X position is less than area width...
				{
					//Needs group by?
					if(this.NeedGroupByBand())
					{
						needGroupBy = true;
						OnConfigureGroupBy?.Invoke(this._Resolver, posInfo, this._CurrentIndex, thisX, thisY);
						OnConfigureItem?.Invoke(this._Resolver, posInfo, this._CurrentIndex, thisX, thisY + this._LayoutHelper.GroupByHeight);
					}
					else
						OnConfigureItem?.Invoke(this._Resolver, posInfo, this._CurrentIndex, thisX, thisY);

					//Move right, next, count
					thisX += colWidth;
					this._CurrentIndex++;
					counter++;

				//For columns, Will fit, go to next, if not at end
				} while(this._LayoutHelper.IsMultiColumn == true && (thisX <= maxAreaRight && counter < posInfo.EventOnThisPage));

				//Figure out how much space the group by band takes, and move down
				var thisAreaHeight = thisY + this._LayoutHelper.BandHeight + this._LayoutHelper.BandGapHeight;
				if(needGroupBy)
					thisAreaHeight += this._LayoutHelper.GroupByHeight;
				// The row's height, header included, is applied once after all its columns are
				// placed.
				thisY = thisAreaHeight;
				thisX = this._LayoutHelper.Layout.LeftMargin;

			//For rows, Is there room for another row, or end of rows
			} while(thisY <= maxAreaBottom && counter < posInfo.EventOnThisPage);
		}

		//A horizontal positioner stacks events from left to right, rows go from top to bottom.
		private void DetermineEventHorizontalPositions(AssemblyPositionInfo posInfo)
		{
			//We know how many events fit in a vertical column, now place them
			var colWidth = this._LayoutHelper.AdjustedBandWidth + this._LayoutHelper.Layout.RightMargin; //Event Show adjusted width
			var maxAreaRight = posInfo.RequiredWidth;
			var maxAreaBottom = posInfo.RequiredHeight - this._LayoutHelper.BandHeight;

			this._CurrentIndex = posInfo.StartEventIndex;
			this._PageStartIndex = this._CurrentIndex;
			int thisX = this._LayoutHelper.Layout.LeftMargin;
			int thisY = 0;
			int counter = 0;

			while(true)
			{
				//Determine the required height of the next event
				var requiredHeight = this._LayoutHelper.BandHeight + this._LayoutHelper.BandGapHeight;
				var needGroupBy = this.NeedGroupByBand();
				if(needGroupBy)
					requiredHeight += this._LayoutHelper.GroupByHeight;

				if(thisY + requiredHeight <= this._LayoutHelper.TableHeight)
				{
					if(needGroupBy)
					{
						OnConfigureGroupBy?.Invoke(this._Resolver, posInfo, this._CurrentIndex, thisX, thisY);
						OnConfigureItem?.Invoke(this._Resolver, posInfo, this._CurrentIndex, thisX, thisY + this._LayoutHelper.GroupByHeight);
					}
					else
						OnConfigureItem?.Invoke(this._Resolver, posInfo, this._CurrentIndex, thisX, thisY);

					thisY += requiredHeight;
					this._CurrentIndex++;
					counter++;

					if(this._LayoutHelper.IsMultiColumn == true && thisY <= maxAreaBottom && counter < posInfo.EventOnThisPage)
						continue;
				}

				if(posInfo.RequiredHeight < thisY)
					posInfo.RequiredHeight = thisY;
				thisY = 0;
				thisX += colWidth;

				if(thisX > maxAreaRight || counter >= posInfo.EventOnThisPage)
					break;
			}
		}

		//*************************************************
		//PRINT POSITION DETAILS
		//*************************************************
		private void PrintPositionDetails(List<AssemblyPositionInfo> posInfoList)
		{
			foreach(var posInfo in posInfoList)
			{
				PrintPosInfo(posInfo);
			}
		}

		/// <summary>
		/// Diagnostic hook; currently does nothing per page.
		/// </summary>
		private static void PrintPosInfo(AssemblyPositionInfo posInfo)
		{
		}
	}
}
