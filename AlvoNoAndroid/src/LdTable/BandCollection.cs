using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENRORIX;
using ContentManager;
using ContentManager.DataModel;
using ZalvaTro.Download;

namespace AlvoNo.LdTable
{
	//Some Event band collection management methods
	public class BandCollection : IDisposable
	{
		//*************************************************
		//CONSTRUCTOR
		//*************************************************
		public BandCollection(CreateBand createCallback)
		{
			this.OnCreateBand += createCallback;
		}

		//*************************************************
		//MEMBERS
		//*************************************************
		//*************************************************
		//CREATE BAND

		public delegate LiveDataBand CreateBand();
		protected CreateBand OnCreateBand;

		//*************************************************
		//BANDS
		public List<LiveDataBand> _Bands = new List<LiveDataBand>();

		public List<LiveDataBand> GetAllBands()
		{
			// Returns null rather than an empty list when there are no bands; the copy lets
			// callers iterate while the pool changes.
			if(this._Bands == null || this._Bands.Any() == false)
				return null;
			
			return new List<LiveDataBand>(this._Bands);
		}

		public int Count => this._Bands?.Count ?? 0;

		private int _NextBandToConfigure = 0;
		public int ConfiguredCount => this._NextBandToConfigure;
		public bool Done
		{
			get
			{
				// An empty pool counts as done.
				if(this._Bands.Any())
					return this._Bands.All(band => band.Done);
				return true;
			}
		}

		//*************************************************
		//FUNCTIONS
		//*************************************************
		//*************************************************
		//RESET CONFIGURATION

		//Call when starting configureation of all bands. Usually when a page changes to a new one
		public void ResetConfigure()
		{
			this._NextBandToConfigure = 0; //When a page is changed, must start configuring over from top band
		}

		//*************************************************
		//GET BANDS

		//Available bands that are showing data can be reused.
		//Get the one that contains the passed in event index
		public LiveDataBand GetBand(int eventIndex)
		{
			foreach(var band in this._Bands)
				if(band.EventIndex == eventIndex)
					return band;
			return null;
		}

		public LiveDataBand GetNextOrCreateBand()
		{
			LiveDataBand band;
			// Bands are reused in order each pass; only when the pool runs out is a new one
			// created, and the counter advances even if creation returned null.
			if(this._NextBandToConfigure < this._Bands.Count)
				band = this._Bands[this._NextBandToConfigure];
			else
			{
				band = this.OnCreateBand?.Invoke();
				if(band != null)
					this.AddBand(band);
			}
			this._NextBandToConfigure++;
			return band;
		}

		//Available bands that are not showing event data reported by their EventIndex of -1
		public LiveDataBand GetEmptyOrCreateBand()
		{
			// An EventIndex of -1 marks a band freed by ConfigureDone.
			var newBand = this.GetBand(-1);
			if(newBand == null)
			{
				newBand = this.OnCreateBand?.Invoke();
				if(newBand != null)
					this.AddBand(newBand);
			}
			return newBand;
		}

		//Call when bands have been configured to hide any extra unused ones
		public void ConfigureDone()
		{
			// Every band past the last configured one is cleared and hidden, so a shorter page
			// leaves no stale rows.
			for(var i = this._NextBandToConfigure; i < this._Bands.Count; i++)
			{
				this._Bands[i].EventIndex = LiveDataBand.EmptyEventId;
				this._Bands[i].Hide();
			}
		}

		//OnConfigureItem. Callback for each event when it is configured in an AssemblyPosInfoFactory
		public void OnConfigureItem(ITextResolver resolver, AssemblyPositionInfo posInfo, int eventIndex, int left, int top)
		{
			var newBand = this.GetNextOrCreateBand();
			var thisEvent = resolver.Container.EventList[eventIndex];

			//Initialize it's postion factors and event resolver indexes
			if(newBand != null && thisEvent != null)
			{
				newBand.Position = new Vector2(left, top);
				// The shared resolver container is repointed to this event before UpdateEventData
				// reads it, so callbacks must run one at a time.
				resolver.Container.Event = thisEvent;
				resolver.Container.ParentEvent = thisEvent;
				resolver.Container.PageIndex = posInfo.AssemblyIndex;
				resolver.Container.VisibleRowCount = posInfo.EventOnThisPage;
				newBand.EventIndex = eventIndex;
				newBand.UpdateEventData(resolver);
				newBand.Show();
			}
		}

		//*************************************************
		//ADD
		//*************************************************
		protected void AddBand(LiveDataBand band)
		{
			this._Bands.Add(band);
			// New bands take the last playable state so they match bands created before the
			// change.
			band?.SetStateOfPlayableContent(this._LastPlayableStateCanPlay);
		}

		//*************************************************
		//SET STATE OF PLAYABLE COMPONENTS
		//*************************************************
		private bool _LastPlayableStateCanPlay = false; //Bands created later need to know this setting
		public void SetStateofPlayableComponents(bool canplay)
		{
			this._LastPlayableStateCanPlay = canplay;
			if(this._Bands != null && this._Bands.Any())
				foreach(var band in this._Bands)
					band.SetStateOfPlayableContent(canplay);
		}

		//*************************************************
		//DEPTH CHANGED
		//*************************************************
		public void DepthChanged()
		{
			foreach(var band in this._Bands)
				band.DepthChanged();
		}

		//*************************************************
		//DISPOSE
		//*************************************************
		public void Dispose()
		{
			if(this._Bands != null)
			{
				foreach(var band in this._Bands)
					band.Dispose();
				this._Bands.Clear();
				this._Bands = null;
			}
			this.OnCreateBand = null;
		}

		//*************************************************
		//HIDE ALL BANDS
		//*************************************************
		public void HideAll()
		{
			// Resetting first makes ConfigureDone hide every band in the pool.
			this.ResetConfigure();
			this.ConfigureDone();
		}

		//*************************************************
		//SIGNAL TICKET OF ITEM RESET
		//*************************************************
		public void SignalTicketOfItemReset()
		{
			if(this._Bands != null)
				foreach(var band in this._Bands)
					band?.SignalTicketOfItemReset();
		}
	}
}
