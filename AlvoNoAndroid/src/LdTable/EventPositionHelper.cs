/*
 * Computes the scroll offset that brings one event's band to the top-left of the view. It finds
 * the page holding the event, then replays the factory's placement of that page with an item
 * callback that records the left and top of the target event. It returns the page position,
 * negated, minus that recorded offset along the scroll axis. The resolver's CurrentIndex is saved
 * before the replay and restored after it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ContentManager.DataModel;
using ZalvaTro.Download;

namespace AlvoNo.LdTable
{
	public class EventPositionHelper
	{
		//*************************************************
		//FIELDS
		//*************************************************
		private int _EventIndex;
		private int _EventTop;
		private int _EventLeft;

		//*************************************************
		//DETERMINE EVENT POSITION	
		//*************************************************
		//Function to calculate the correct position of a single event
		public Vector2 DetermineEventPosition(List<AssemblyPositionInfo> posInfoColl, TableLayoutHelper layoutHelper, ITextResolver assemblyResolver, int eventIndex)
		{
			// Vector2.One is returned only when the list is null or empty, or the page index is
			// not below its count.
			var newPosition = Vector2.One;
			this._EventIndex = eventIndex;
			var pageIndex = GetPageIndexForEventIndex(posInfoColl, eventIndex);

			if(posInfoColl != null && posInfoColl.Count > pageIndex && pageIndex >= 0)
			{
				//Save current and Reset the resolver
				var oldResolverIndex = assemblyResolver.Container.CurrentIndex;
				// A new factory is built on each call, so no placement state carries over between
				// calls.
				var posFactory = new AssemblyPosInfoFactory(layoutHelper);
				assemblyResolver.Container.CurrentIndex = posInfoColl[pageIndex].StartEventIndex;
				//Configre the single EventBand with callbacks
				posFactory.DetermineEventPositions(assemblyResolver, posInfoColl[pageIndex], new AssemblyPosInfoFactory.ConfigureItemBand(this.OnConfigureItem), new AssemblyPosInfoFactory.ConfigureGroupByBand(this.OnConfigureBand));

				//Get the new position
				if(layoutHelper.IsVertical)
					newPosition = new Vector2(-posInfoColl[pageIndex].Position.X, -posInfoColl[pageIndex].Position.Y - this._EventTop);
				else
					newPosition = new Vector2(-posInfoColl[pageIndex].Position.X - this._EventLeft, -posInfoColl[pageIndex].Position.Y);

				//Restore current
				assemblyResolver.Container.CurrentIndex = oldResolverIndex;
			}
			return newPosition;
		}

		/// <summary>
		/// Group-by bands are ignored here. The top recorded for the item already includes
		/// GroupByHeight whenever a group-by band sits above it.
		/// </summary>
		private void OnConfigureBand(ITextResolver resolver, AssemblyPositionInfo posinfo, int eventindex, int left, int top)
		{
		}

		private void OnConfigureItem(ITextResolver resolver, AssemblyPositionInfo posinfo, int eventindex, int left, int top)
		{
			if(eventindex == this._EventIndex)
			{
				this._EventTop = top;
                this._EventLeft = left;
            }
		}

		//*************************************************
		//GET PAGE INDEX FOR EVENT INDEX
		//*************************************************
		public static int GetPageIndexForEventIndex(List<AssemblyPositionInfo> posInfoColl, int eventIndex)
		{
			// When no page contains the event, the result stays 0, so the first page is used.
			var foundIndex = 0;

			if(posInfoColl != null && posInfoColl.Count > 0)
			{
				foreach(var pageInfo in posInfoColl)
				{
					if(pageInfo.IsEventIndexOnThisPage(eventIndex))
					{
						// The result is AssemblyIndex rather than the loop position; CreateInfo
						// sets the two equal.
						foundIndex = pageInfo.AssemblyIndex;
						break;
					}
				}
			}
			return foundIndex;
		}
	}
}
