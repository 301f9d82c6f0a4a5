/*
 * Lays out live-data rows as three band collections (item, group and highlight), each building its
 * bands through one of the factory methods here, sized from LayoutHelper. SetPositionInfo stores
 * the position and resolver and flags a rebuild. The next Update then reconfigures the bands
 * through UpdateBands and ends recycling, so any visibility recorded while recycled takes effect.
 * Touches on item and highlight bands reach OnAssemblyTouched with the event index and a flag for
 * the highlight case. Highlighting pairs item bands with highlight bands and tracks their event
 * indexes in HighlightedBandList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download;
using AlvoNo.LdTable;
using AlvoNo.LiveData;
using log4net;
using Microsoft.Xna.Framework;
using IGameScreen = RENRORIX.Contracts.IGameScreen;

namespace AlvoNo
{
	public class LiveDataAssembly : RENRORIX.GameScreen
	{
		public const Boolean UpdateAssemblyPosition = true;
		public const Boolean NoAssemblyPositionUpdate = false;
		public delegate void AssemblyTouchedDelegate(LiveDataAssembly assembly, int eventIndex, bool eventHighlighted);
		public AssemblyTouchedDelegate OnAssemblyTouched;
		/// <summary>
		/// Falls back to AssemblyPositionInfo.InvalidAssemblyIndex until SetPositionInfo supplies a
		/// position, or after ClearPositionInfo.
		/// </summary>
		public  int    AssemblyIndex  { get { return (PositionInfo != null) ? PositionInfo.AssemblyIndex : AssemblyPositionInfo.InvalidAssemblyIndex; } }
		/// <summary>
		/// One static counter for every instance, pre-incremented in the constructor so each screen
		/// name is distinct; the second assembly named "Rows" becomes "Rows-Assembly2".
		/// </summary>
		private static int _sAssemblyIndex;
		public  bool   ActiveArea { get; set; }
		public  AssemblyPositionInfo PositionInfo { get; protected set; }
		public  LdTable.BandCollection ItemBands;
		public  LdTable.BandCollection GroupBands;
		public  LdTable.BandCollection HighLightBands;
		/// <summary>
		/// Consumed by Update: while set, one Update call clears it and returns at once, skipping
		/// both the band rebuild and the base update for that frame.
		/// </summary>
		public bool IgnoreOneBaseUpdate;

		private readonly RENRORIX.GameScreen      _StoredParentScreen;
		public LdTable.TableLayoutHelper LayoutHelper;
		protected  ITextResolver AssembliesResolver { get; set; }
		/// <summary>
		/// Set by SetPositionInfo and cleared by the next Update, which runs UpdateBands once per
		/// request.
		/// </summary>
		protected  bool          _UpdateAssembly;

		protected bool _Recycled;
		public bool Recycled
		{
			get { return (_Recycled); }
			// Only the two transitions act; assigning the current value again does nothing, so a
			// second true never overwrites the remembered visibility.
			set
			{
				if (_Recycled && !value) // Recycling ending
				{
					// Apply the visibility attribute
					_Visible   = _PendingVisible;
					_Recycled = value;
				}
				else if (!_Recycled && value) // Recycling beginning
				{
					// Ignore the visibility attribute, but remember it
					_Recycled = value;
					// When recycling begins, the current visibility is remembered and the section is hidden.
					// Later Visible sets only record a pending value.
					_PendingVisible = _Visible;
					_Visible = false;
				}
			}
		}

		private bool _Visible;
		protected bool _PendingVisible;
		public override bool Visible
		{
			get { return (_Visible); }
			set
			{
				// While recycled, the section stays hidden and the requested value waits in
				// _PendingVisible until recycling ends.
				if (Recycled ) { _PendingVisible = value; _Visible = false; }
				else           { _Visible = value; }
			}
		}

		LiveDataReceiverComponent _LiveDataReceiverComponent;

		public LiveDataAssembly(IGameScreen parentScreen, RENRORIX.Contracts.IMCPContentMgr contentManager, RENRORIX.PanelScaler parent, string name, int startingwidth, int startingheight)
			: base(parentScreen, contentManager, name+"-Assembly"+(++_sAssemblyIndex), parent, startingwidth, startingheight)
		{
			_StoredParentScreen = (parentScreen as RENRORIX.GameScreen);

			// Walks up from the parent's own parent and keeps the first LiveDataReceiverComponent
			// found; if none exists the field stays null and Update skips the duration reset.
			for(RENRORIX.GameScreen screen = _StoredParentScreen.Parent; screen != null; screen = screen.Parent)
			{
				if (screen is LiveDataReceiverComponent) { _LiveDataReceiverComponent = screen as LiveDataReceiverComponent; break; }
			}

			// Each collection is given its factory; the factories read LayoutHelper, so it must be
			// assigned before a collection asks for a band.
			ItemBands      = new LdTable.BandCollection(CreateItemBand);
			GroupBands     = new LdTable.BandCollection(CreateGroupBand);
			HighLightBands = new LdTable.BandCollection(CreateHighLightBand);

			AddComponent();
		}

		private bool _Updateable;

		public override void Dispose()
		{
			// Subscribers are dropped first so no touch callback reaches them while the bands are
			// torn down.
			OnAssemblyTouched = null;
			ItemBands .Dispose();
			GroupBands.Dispose();
			HighLightBands.Dispose();
			base.Dispose();
		}

		public override void Update(GameTime gameTime)
		{
			if (IgnoreOneBaseUpdate)
			{
				IgnoreOneBaseUpdate = false;
				return;
			}

			// The static gesture flag is sampled before base.Update; if it differs afterwards, a
			// child handled a gesture this frame and the receiver's durations are reset.
			Boolean        TouchWasEaten  = RENRORIX.ScreenComponent._WasGestureHandled;
			// Bands are rebuilt before recycling ends, so pending visibility is applied to a
			// section whose bands are already configured.
			if (_UpdateAssembly) { _UpdateAssembly = false; UpdateBands(); if (Recycled) { Recycled = false; } }
			base.Update(gameTime);
			if (TouchWasEaten != RENRORIX.ScreenComponent._WasGestureHandled)
				_LiveDataReceiverComponent?.ResetDurationsDueToInteraction();
		}

		public override bool Done
		{
			// Completion follows the item bands only; group and highlight bands are not consulted.
			get { return ItemBands.Done; }
		}

		public bool Updateable
		{
			get { return (_Updateable); }
			set
			{
				// Only real changes act: enabling re-attaches to the stored parent screen, while
				// disabling first stops playable components in all three collections and then
				// detaches.
				if (_Updateable != value)
				{
					_Updateable   = value;
					if (_Updateable)
					{
						AddComponent(_StoredParentScreen);
					}
					else
					{
						SetStateofPlayableComponents(false);
						RemoveComponent();
					}
				}
			}
		}
		public int LastEventIndex
		{
			// -1 when no position info is set, as in FirstEventIndex.
			get { return (PositionInfo != null) ? PositionInfo.LastEventIndex : -1; }
		}
		public int FirstEventIndex
		{
			get { return (PositionInfo != null) ? PositionInfo.StartEventIndex : -1; }
		}

		public void OnBandTouched(int eventIndex)
		{
			if (OnAssemblyTouched != null) OnAssemblyTouched(this, eventIndex, false);
		}
		public void OnHighlightedBandTouched(int eventIndex)
		{
			if (OnAssemblyTouched != null) OnAssemblyTouched(this, eventIndex, true);
		}
		public void SetStateofPlayableComponents(bool canplay)
		{
			ItemBands.SetStateofPlayableComponents(canplay);
			GroupBands.SetStateofPlayableComponents(canplay);
			HighLightBands.SetStateofPlayableComponents(canplay);
		}

		protected LiveDataBand CreateItemBand()
		{
			// Defaults to one field when the layout defines no item data.
			int             numberOfFields = 1;
			if (LayoutHelper.Layout.ItemData != null)
				numberOfFields      = LayoutHelper.Layout.ItemData.Count();
			var             param          = new ComponentCreationData(
				this.LayoutHelper.LiveDataReceiver,
				this,
				this,
				numberOfFields,
				0f,
				0f,
				LayoutHelper.AdjustedBandWidth,
				LayoutHelper.BandHeight,
				AssembliesResolver,
				true);
			var             newBand        =
				new LiveDataBand(GetNextBandName(), param, true)
				{
					RegularItemData = LayoutHelper.Layout.ItemData,
					OriginalBandSize = LayoutHelper.OriginalBandSize
				};
			// Only free-form layouts supply click behaviours; other layouts leave the band's
			// default.
			FreeFormEventListLayout freeFormEventListLayout = LayoutHelper.Layout as FreeFormEventListLayout;
			if (freeFormEventListLayout != null)
			{
				newBand.InteractivityBehaviors = freeFormEventListLayout.TranslatedClickBehaviors;
			}
			newBand.IgnoreBehaviors(false);
			newBand.OnBandTouched += OnBandTouched;
			return newBand;
		}
		/// <summary>
		/// Yields null for layouts that are not free-form, so highlight bands exist only for
		/// free-form layouts.
		/// </summary>
		private LiveDataBand CreateHighLightBand()
		{
			FreeFormEventListLayout freeFormEventListLayout = LayoutHelper.Layout as FreeFormEventListLayout;
			if (freeFormEventListLayout != null)
			{
				int             numberOfFields = 1;
				if (freeFormEventListLayout.HighlightedItemData != null)
					numberOfFields = freeFormEventListLayout.HighlightedItemData.Count();
				var param = new ComponentCreationData(
					this.LayoutHelper.LiveDataReceiver,
					this,
					this,
					numberOfFields,
					0f,
					0f,
					LayoutHelper.AdjustedBandWidth,
					LayoutHelper.BandHeight,
					AssembliesResolver,
					true);
				var newBand =
					new LiveDataHighlightBand(GetNextBandName(), param, true)
			{
				InteractivityBehaviors = freeFormEventListLayout.TranslatedClickBehaviors,
				RegularItemData = freeFormEventListLayout.HighlightedItemData,
				OriginalBandSize = LayoutHelper.OriginalBandSize
			};
				newBand.IgnoreBehaviors(false);
				newBand.OnBandTouched += OnHighlightedBandTouched;
				return newBand;
			}
			return null;
		}
		public LiveDataBand CreateGroupBand()
		{
			// Only the first group-by band is used; its height comes from its own bounds rather
			// than BandHeight, and unlike item bands no touch handler is attached.
			EventListBand[] bands           = LayoutHelper.Layout.GroupByBands.ToArray();
			EventListBand   groupbyband     = (bands.Any()) ? bands[0] : null;
			if (groupbyband == null) { return null; }
			int             numberOfFields = 1;
			if (groupbyband.ItemData != null)
				numberOfFields   = groupbyband.ItemData.Count();
			var             param          = new ComponentCreationData(
				this.LayoutHelper.LiveDataReceiver,
				this,
				this,
				numberOfFields,
				0f,
				0f,
				LayoutHelper.AdjustedBandWidth,
				groupbyband.Bounds.Height,
				AssembliesResolver,
				true);
			var             newBand        = new LiveDataBand(GetNextBandName(), param, true) { RegularItemData = groupbyband.ItemData, OriginalBandSize = LayoutHelper.OriginalGroupBandSize };
			FreeFormEventListLayout freeFormEventListLayout = LayoutHelper.Layout as FreeFormEventListLayout;
			if (freeFormEventListLayout != null)
			{
				newBand.InteractivityBehaviors = freeFormEventListLayout.TranslatedClickBehaviors;
			}
			newBand.IgnoreBehaviors(false);
			return newBand;
		}
		public static string GetNextBandName()
		{
			// The counter is static on LiveDataBand, so names are shared across every assembly;
			// post-increment means the first name uses the counter's starting value.
			return String.Format("Live Data Band Panel {0}", LiveDataBand._SBandNumber++);
		}

		public void SetPositionInfo(AssemblyPositionInfo curPos, ITextResolver resolver, bool resetPosition)
		{
			this.AssembliesResolver = resolver;
			_UpdateAssembly    = true;
			if (curPos != null)
			{
				PositionInfo = curPos;
				// Starting size is always taken from curPos, but position and current size change
				// only when resetPosition is true.
				_StartingWidth = curPos.Width;
				_StartingHeight = curPos.Height;
				
				if (resetPosition)
				{
					this.Position = curPos.Position;
					Width  = curPos.Width;
					Height = curPos.Height;
				}
			}
			else
				ClearPositionInfo();
		}
		public void ClearPositionInfo()
		{
			PositionInfo = null;
		}

		protected bool UpdateBands()
		{
			// Without a position or resolver, nothing is reset and false is returned.
			if (PositionInfo == null || AssembliesResolver == null) { return false; }
			AssemblyPosInfoFactory positionInfoFactory = new AssemblyPosInfoFactory(LayoutHelper);
			ItemBands      .ResetConfigure();
			GroupBands     .ResetConfigure();
			UnhighlightAll();
			// The resolver's cursor is moved to the first event before positioning;
			// DetermineEventPositions then fills item and group bands through their
			// OnConfigureItem callbacks.
			AssembliesResolver.Container.CurrentIndex = PositionInfo.StartEventIndex;
			positionInfoFactory.DetermineEventPositions(AssembliesResolver, PositionInfo, ItemBands.OnConfigureItem, GroupBands.OnConfigureItem);
			ItemBands      .ConfigureDone();
			GroupBands     .ConfigureDone();
			// True when at least one item band was configured.
			return ItemBands.ConfiguredCount != 0;
		}

		public List<int> HighlightedBandList = new List<int>();

		public void UnhighlightAll()
		{
			HighLightBands.HideAll();
			HighlightedBandList.Clear();
		}

		public void UnHighlightBand(int eventIndex)
		{
			(HighLightBands.GetBand(eventIndex) as LdTable.LiveDataHighlightBand)?.Clear();
			// Removes only the first matching entry, which is enough because SetHighlightedBands
			// never adds an index twice.
			HighlightedBandList.Remove(eventIndex);
		}
		
		public bool PassMediaCommandToFieldInBands(String fieldLabel,RENRORIX.Contracts.MediaCommands command,object extraData, int[] bands = null)
		{
			bool success = false;
			if (!string.IsNullOrEmpty(fieldLabel) && ItemBands != null && ItemBands.Count > 0)
			{
				if (bands != null && bands.Any())
				{
					foreach (var index in bands)
					{
						// Indexes in this list are treated as one-based, so 1 maps to GetBand(0);
						// unknown indexes are skipped, yet success is still reported.
						var band = ItemBands.GetBand(index - 1);
						if (band != null)
						{
							band.PassMediaCommandToField(fieldLabel, command, extraData);
						}
					}
					success = true;
				}
				else
				{
					// With no band list, the command goes to every item band.
					foreach (var band in ItemBands.GetAllBands())
					{
						band.PassMediaCommandToField(fieldLabel, command, extraData);
					}
					success = true;
				}
			}
			return success;
		}

		/// <summary>
		/// Indexes are looked up with ItemBands.GetBand, and those without a band are ignored. When
		/// highlighting is disabled, nothing is highlighted and only row interactivity may be
		/// triggered.
		/// </summary>
		public void SetHighlightedBands(List<int> indexs, bool triggerRowInteractivity = false)
		{
			List<LiveDataBand> highlightedBands = new List<LiveDataBand>();
			if (indexs != null && indexs.Any())
			{
				foreach (var index in indexs)
				{
					var band = ItemBands.GetBand(index);
					if (band != null)
					{
						highlightedBands.Add(band);
					}
				}
				if (highlightedBands.Any())
				{
					if (!LayoutHelper.IsHighlightingEnabled)
					{
						if (triggerRowInteractivity)
						{
							highlightedBands.ForEach(a => a.TriggerRowInteractivity());
						}
					}
					else
					{
						// Each newly highlighted row takes an empty or newly created highlight
						// band, which copies the original band and may pass the interactivity
						// trigger on.
						highlightedBands.ForEach(a =>
						{
							// Keeps HighlightedBandList free of duplicates. A highlight band is
							// claimed only for rows not yet highlighted.
							if (!HighlightedBandList.Contains(a.EventIndex))
							{
								HighlightedBandList.Add(a.EventIndex);
								(HighLightBands.GetEmptyOrCreateBand() as LdTable.LiveDataHighlightBand)?.SetOriginalBand(a, triggerRowInteractivity);
							}
							else if (triggerRowInteractivity)
							{
								a.TriggerRowInteractivity();
							}
						});
					}
					
				}
			}
		}
		
		public void SetHighlightedBand(int eventIndex, bool triggerRowInteractivity = false)
		{
			SetHighlightedBands(new List<int>() { eventIndex }, triggerRowInteractivity);
		}

		public override void OnChildComponentProcessedAnyGesture(RENRORIX.ScreenComponent triggeringComponent)
		{
			// The parent is notified before the base handling runs.
			Parent?.OnChildComponentProcessedAnyGesture(triggeringComponent);
			base.OnChildComponentProcessedAnyGesture(triggeringComponent);
		}

		public override void SignalTicketOfItemReset()
		{
			// Each collection receives the reset before the base class handles it; null
			// collections are skipped.
			ItemBands?.SignalTicketOfItemReset();
			GroupBands?.SignalTicketOfItemReset();
			HighLightBands?.SignalTicketOfItemReset();
			base.SignalTicketOfItemReset();
		}
	}
}
