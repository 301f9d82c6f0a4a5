/*
 * Scrolls a sequence of page positions (AssemblyPositionInfo) past a view window, drawing them
 * with a pool of at most seven LiveDataAssembly objects. Every Position assignment moves the
 * window and runs ProcessAssemblyChange. That method finds the one or two positions in view and a
 * staging position one step ahead in the direction of travel. It archives assemblies that are no
 * longer needed and shows or stages the rest, creating assemblies until the pool is full and then
 * recycling distant ones. The current page is the in-view position with the largest visible
 * fraction; changing it reselects the primary assembly that receives media commands. The paging
 * methods return target positions, and the drag handler and completed transitions drive further
 * updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX;
using RENRORIX.Contracts;
using Microsoft.Xna.Framework;
using AlvoNo.LdTable;
using ZalvaTro.Download;

namespace AlvoNo
{
	public class LiveDataAssembliesPanel : PanelScaler
	{
		#region Public delegates
		public delegate void PanelMovementCompleteDelegate();
		#endregion

		#region Public events
		public OnCurrentPageIndexChangedDelegate OnCurrentPageChanged;
		public PanelMovementCompleteDelegate OnPanelMovementComplete;
		#endregion

		#region Public Properties
		/// <summary>
		/// Cap on the assembly pool; CreateNewAssemblyWithPosition stops creating at this count and
		/// recycling takes over.
		/// </summary>
		public int MaxActiveAssemblies { get { return 7; } }

		/// <summary>
		/// The setter clamps into 0..Count-1 and uses 0 when the list is null or empty; for
		/// example, with 4 positions, assigning 9 stores 3. The event and the primary reselection
		/// fire only when the stored value actually changes.
		/// </summary>
		public int CurrentPage
		{
			get
			{
				return _CurrentPage;
			}
			set
			{
				if (value < 0 || PositionInfoCollection == null || !PositionInfoCollection.Any())
				{
					value = 0;
				}
				else if (value >= PositionInfoCollection.Count)
				{
					value = PositionInfoCollection.Count - 1;
				}
				if (_CurrentPage != value)
				{
					_CurrentPage = value;
					if (OnCurrentPageChanged != null)
						OnCurrentPageChanged(_CurrentPage);

					SetPrimaryToCurrentAssembly();
				}
			}
		}

		public int LastPage
		{
			get
			{
				int index = 0;
				if (PositionInfoCollection != null && PositionInfoCollection.Any())
				{
					index = PositionInfoCollection.Count - 1;
				}
				return index;
			}
		}

		public AssemblyPositionInfo CurrentPageInfo
		{
			get
			{
				if (_CurrentPage < 0 || PositionInfoCollection == null || !PositionInfoCollection.Any() || _CurrentPage >= PositionInfoCollection.Count)
					return null;

				return PositionInfoCollection[_CurrentPage];
			}
		}
		#endregion

		#region Public Members
		public List<AssemblyPositionInfo> PositionInfoCollection = new List<AssemblyPositionInfo>();
		#endregion

		#region Protected/Private Properties
		/// <summary>
		/// Two entries holding the first and second position index in view. A first entry of -1
		/// means nothing is in view, and a second entry of -1 means only one position is visible.
		/// The array is null after InvalidateAllAssemblies.
		/// </summary>
		protected int[] _ViewIndexes;

		/// <summary>
		/// Shared by all panels and incremented before use, so the first panel's name ends in
		/// "-AssembliesPanel1" and later panels get higher numbers.
		/// </summary>
		private static int _sAssemblyIndex;

		private Vector2 _ViewWindowLeftTop;
		private Vector2 _ViewWindowRightBottom;

		/// <summary>
		/// True while the view moves toward higher position indexes; it decides where the staging
		/// index goes and how recycling breaks ties.
		/// </summary>
		private bool _MovingDownPositionList = true;
		private bool _NeedToPopulateVisibleAssembliesList = true;

		private ZalvaTro.Download.ITextResolver AssembliesResolver { get; set; }

		private List<LiveDataAssembly> _VisibleAssemblies = new List<LiveDataAssembly>();

		/// <summary>
		/// A Position change must exceed this distance along the layout axis to flip
		/// _MovingDownPositionList.
		/// </summary>
		private const double MinMovementToBeDirectionChange = 3.0;

		/// <summary>
		/// Position index prepared off screen ahead of the view, or -1 when there is none.
		/// </summary>
		protected int _StagingIndex = -1;

		private int _CurrentPage = 0;

		/// <summary>
		/// Assembly shown at the current page; PassOnMediaCommandToBands sends commands only to it.
		/// </summary>
		public LiveDataAssembly _AssemblyPrimary;

		private readonly LDAssembliesDragHandler _DragHandler;
		private readonly TableLayoutHelper _LayoutHelper;

		#endregion

		#region Internal and Private Members
		/// <summary>
		/// The assembly pool. Entries are matched to positions by AssemblyIndex, not by their place
		/// in this list.
		/// </summary>
		public readonly List<LiveDataAssembly> _AssemblyList = new List<LiveDataAssembly>();
		#endregion

		#region Constructor
		public LiveDataAssembliesPanel(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler parent, 
			string name, TableLayoutHelper layoutHelper)
			: base(parentScreen, contentManager, parent, name + "-AssembliesPanel" + (_sAssemblyIndex += 1), layoutHelper.TotalWidth, layoutHelper.TotalHeight)
		{
			_LayoutHelper = layoutHelper;
			TransHelper.OnAllTransitionsComplete += OnAllTransitionsComplete;

			_DragHandler = new LDAssembliesDragHandler(this, _LayoutHelper.ContentPagingType, layoutHelper.TableWidth, layoutHelper.TableHeight);
		}
		#endregion

		#region Initialization/Cleanup
		/// <summary>
		/// The first call clones the given resolver's container, or starts an empty one, into the
		/// panel's own resolver; later calls copy display data into it. Assemblies are invalidated
		/// before the position list is replaced, so the old view and staging indexes cannot point
		/// into the new list.
		/// </summary>
		public void ArrangeAssembliesWithPositionChange(List<AssemblyPositionInfo> posInfoList, ZalvaTro.Download.ITextResolver resolver)
		{
			if (AssembliesResolver == null)
			{
				var container = (resolver != null ? resolver.Container.Clone() : new ZalvaTro.Download.LiveDataContainer()) as ZalvaTro.Download.LiveDataContainer;

				AssembliesResolver = new RENRORIX.RENRORIXDownload.RENRORIXTextResolver(container);
			}
			else
			{
				AssembliesResolver.Container.CopyDisplayData(resolver != null ? resolver.Container : null);
			}

			_StartingWidth = _LayoutHelper.TotalWidth;
			_StartingHeight = _LayoutHelper.TotalHeight;

			Width = _LayoutHelper.TotalWidth;
			Height = _LayoutHelper.TotalHeight;

			// The window is the panel offset negated: a panel at Y -200 shows content from Y 200
			// to 200 + TableHeight.
			_ViewWindowLeftTop = -Position;

			_ViewWindowRightBottom.X = _ViewWindowLeftTop.X + _LayoutHelper.TableWidth;
			_ViewWindowRightBottom.Y = _ViewWindowLeftTop.Y + _LayoutHelper.TableHeight;

			InvalidateAllAssemblies();

			this.PositionInfoCollection = posInfoList;

			AssembliesResolver.Container.Data["_TotalPages"] = _LayoutHelper.AssembliesNeedToHoldAllEvents;

			ProcessAssemblyChange();
		}
		#endregion

		#region Per Frame Data
		public override void Update(GameTime gameTime)
		{
			_DragHandler.Update(gameTime);

			base.Update(gameTime);
		}
		#endregion

		#region Data Handling
		/// <summary>
		/// When the user dragged into the stretch zone, the completion callback and reprocessing
		/// are skipped; the drag flag is cleared either way.
		/// </summary>
		private void OnAllTransitionsComplete()
		{
			if (!_DragHandler.DidUserDragAssemblyIntoStretchZone)
			{
				if (OnPanelMovementComplete != null)
					OnPanelMovementComplete();

				ProcessAssemblyChange();
			}
			_DragHandler.ResetDragInStretchZoneBool();
		}

		/// <summary>
		/// With nothing in view the page becomes 0, and with a single position in view the page is
		/// that index. Otherwise the page is the AssemblyIndex of whichever position shows the
		/// larger fraction. For example, with a window from 0 to 600, a position at 0 with height
		/// 400 is 400/400 = 1.0 visible and one at 400 with height 400 is (600-400)/400 = 0.5
		/// visible, so the first wins; on a tie the earlier one is kept.
		/// </summary>
		private void RecalculatePageIndex()
		{
			AssemblyPositionInfo posInfo = null;
			float greatestPercentVisiblilty = 0.0f;

			if (!AnyPositionInView())
			{
				CurrentPage = 0;
				return;
			}
			else if (_ViewIndexes[1] == -1)
			{
				CurrentPage = _ViewIndexes[0];
				return;
			}

			if (_LayoutHelper.IsVertical)
			{
				float heightVisibleInView = 0f;

				foreach (var positionIndex in _ViewIndexes)
				{
					var positionInfo = PositionInfoCollection[positionIndex];

					if (positionInfo.Position.Y >= _ViewWindowLeftTop.Y)
					{
						heightVisibleInView = Math.Min(_ViewWindowRightBottom.Y, positionInfo.Bottom) - positionInfo.Position.Y;
					}
					else if (positionInfo.Bottom >= _ViewWindowLeftTop.Y)
					{
						heightVisibleInView = Math.Min(_ViewWindowRightBottom.Y, positionInfo.Bottom) - _ViewWindowLeftTop.Y;
					}

					if (heightVisibleInView > 0f && positionInfo.Height > 0)
					{
						float percentVisible = heightVisibleInView / positionInfo.Height;

						if (greatestPercentVisiblilty < percentVisible)
						{
							greatestPercentVisiblilty = percentVisible;
							posInfo = positionInfo;
						}
					}
				}
			}
			else if (_LayoutHelper.IsHorizontal)
			{
				float widthVisibleInView = 0f;

				foreach (var positionIndex in _ViewIndexes)
				{
					var positionInfo = PositionInfoCollection[positionIndex];

					if (positionInfo.Position.X >= _ViewWindowLeftTop.X)
					{
						widthVisibleInView = Math.Min(_ViewWindowRightBottom.X, positionInfo.Right) - positionInfo.Position.X;
					}
					else if (positionInfo.Right >= _ViewWindowLeftTop.X)
					{
						widthVisibleInView = Math.Min(_ViewWindowRightBottom.X, positionInfo.Right) - _ViewWindowLeftTop.X;
					}

					if (widthVisibleInView > 0f && positionInfo.Width > 0)
					{
						float percentVisible = widthVisibleInView / positionInfo.Width;

						if (greatestPercentVisiblilty < percentVisible)
						{
							greatestPercentVisiblilty = percentVisible;
							posInfo = positionInfo;
						}
					}
				}
			}

			if (posInfo != null)
			{
				CurrentPage = posInfo.AssemblyIndex;
			}
		}

		/// <summary>
		/// Next and previous both wrap and update the page number, and both fall back to the origin
		/// when nothing is in view. The two current-page cases leave the position alone.
		/// </summary>
		public void UpdatePanel(LiveDataTableScreen.UpdateEventsType updateType)
		{
			switch (updateType)
			{
				case LiveDataTableScreen.UpdateEventsType.ResetToFirstPage:
					Position = Vector2.Zero;
					break;
				case LiveDataTableScreen.UpdateEventsType.UpdateNextPage:
				{
					if (AnyPositionInView())
					{
						Position = FindNextPagePosition(true, true);
					}
					else
					{
						Position = Vector2.Zero;
					}
					break;
				}
				case LiveDataTableScreen.UpdateEventsType.UpdatePreviousPage:
					{
					if (AnyPositionInView())
					{
						Position = FindPreviousPagePosition(true, true);
					}
					else
					{
						Position = Vector2.Zero;
					}
					break;
				}
				case LiveDataTableScreen.UpdateEventsType.UpdateCurrentPage:
				case LiveDataTableScreen.UpdateEventsType.UpdateCurrentPageResetDuration:
					break;
			}
		}

		/// <summary>
		/// Returns the current Position unchanged when the list is empty or offset is below 1. On
		/// the last page it wraps to the first only when wrap is set. A step that reaches or passes
		/// the last page aligns that page's far edge with the table: with 5 pages, page 2 and
		/// offset 2, 4 &gt;= 4 gives last-page alignment and page 4.
		/// </summary>
		public Vector2 FindNextPagePosition(bool wrap, bool changePageNumber, int offset = 1)
		{
			Vector2 newPosition = Position;

			if (PositionInfoCollection.Count > 0 && offset >= 1)
			{ 
				if (CurrentPage >= PositionInfoCollection.Count - 1)
				{ 
					if (wrap)
					{ 
						newPosition = -PositionInfoCollection[0].Position;
						
						if (changePageNumber)
						{ 
							CurrentPage = 0;
						}
					}
				}
				else if (CurrentPage + offset >= PositionInfoCollection.Count - 1)
				{ 
					FindPositionForLastPage(ref newPosition);

					if (changePageNumber)
					{ 
						CurrentPage = PositionInfoCollection.Count - 1;
					}
				}
				else
				{ 
					newPosition = -PositionInfoCollection[CurrentPage + offset].Position;

					if (changePageNumber)
					{
						CurrentPage += offset;
					}
				}
			}

			return newPosition;
		}

		/// <summary>
		/// The offset must be negative. On page 0, or when the page is out of range, it wraps to
		/// the last-page alignment only when wrap is set. Otherwise the target is clamped at 0:
		/// page 2 with offset -5 gives page 0.
		/// </summary>
		public Vector2 FindPreviousPagePosition(bool wrap, bool changePageNumber, int offset = -1)
		{
			Vector2 newPosition = Position;
			int newPage = CurrentPage + offset;

			if (PositionInfoCollection.Count > 0 && offset <= -1)
			{ 
				if (CurrentPage <= 0 || CurrentPage >= PositionInfoCollection.Count)
				{
					if (wrap)
					{
						FindPositionForLastPage(ref newPosition);

						if (changePageNumber)
						{
							CurrentPage = PositionInfoCollection.Count - 1;
						}
					}
				}
				else
				{
					if (newPage < 0)
					{
						newPage = 0;
					}

					newPosition = -PositionInfoCollection[newPage].Position;

					if (changePageNumber)
					{
						CurrentPage = newPage;
					}
				}
			}

			return newPosition;
		}


		public Vector2 FindEventPosition(int eventIndex)
		{
			EventPositionHelper helper = new EventPositionHelper();
			return helper.DetermineEventPosition(PositionInfoCollection, _LayoutHelper, AssembliesResolver, eventIndex);
		}

		/// <summary>
		/// Places the last position flush with the far edge of the table rather than its start. For
		/// example, with Bottom 2000 and TableHeight 600, Y becomes -1400, so the window covers
		/// 1400 to 2000.
		/// </summary>
		private void FindPositionForLastPage(ref Vector2 newPosition)
		{
			int index = PositionInfoCollection.Count - 1;

			if (_LayoutHelper.IsVertical)
			{
				newPosition.X = -PositionInfoCollection[index].Position.X;
				newPosition.Y = -(PositionInfoCollection[index].Bottom - _LayoutHelper.TableHeight);
			}
			else
			{
				newPosition.X = -(PositionInfoCollection[index].Right - _LayoutHelper.TableWidth);
				newPosition.Y = -PositionInfoCollection[index].Position.Y;
			}
		}

		/// <summary>
		/// Clears the position list after disposing the pool; later calls that read
		/// PositionInfoCollection would find null.
		/// </summary>
		public override void Dispose()
		{
			_DragHandler.Dispose();

			OnPanelMovementComplete = null;
			OnCurrentPageChanged = null;

			_VisibleAssemblies.Clear();

			foreach (var item in _AssemblyList)
			{
				item.Dispose();
			}
			_AssemblyList.Clear();

			PositionInfoCollection = null;

			base.Dispose();
		}

		#endregion

		#region Positioning
		/// <summary>
		/// Example: Y going from 0 to -10 gives diff 10 &gt; 3, so movement counts as down the
		/// list. The window is then recomputed and assemblies are reprocessed on every assignment,
		/// including one to the same value.
		/// </summary>
		public override Vector2 Position
		{
			get
			{
				return base.Position;
			}
			set
			{ 
				double diff;

				if (_LayoutHelper.IsVertical)
				{
					diff = base.Position.Y - value.Y;
				}
				else
				{
					diff = base.Position.X - value.X;
				}

				// A movement smaller than the threshold in either direction leaves the direction
				// flag as it was.
				if (diff > MinMovementToBeDirectionChange)
				{
					_MovingDownPositionList = true;
				}
				else if (diff < -MinMovementToBeDirectionChange)
				{
					_MovingDownPositionList = false;
				}

				base.Position = value;

				_ViewWindowLeftTop = -value;

				_ViewWindowRightBottom.X = _ViewWindowLeftTop.X + _LayoutHelper.TableWidth;
				_ViewWindowRightBottom.Y = _ViewWindowLeftTop.Y + _LayoutHelper.TableHeight;

				ProcessAssemblyChange();
			}
		}
		#endregion

		#region Utility Methods
		private bool AnyPositionInView()
		{
			return ((_ViewIndexes != null) && (_ViewIndexes[0] != -1));
		}

		/// <summary>
		/// When the previous view pair still overlaps the window and the new pair is identical,
		/// only the page index is refreshed. Archiving runs before _ViewIndexes and _StagingIndex
		/// are replaced because it reads the old values. Visible positions obtain assemblies before
		/// the staged one, so a full pool serves them first.
		/// </summary>
		private void ProcessAssemblyChange()
		{
			if (PositionInfoCollection == null || !PositionInfoCollection.Any())
				return;

			bool atLeastOneViewable = AreCurrentAssemblieViewable();

			if (atLeastOneViewable)
			{
				RecalculatePageIndex();
			}

			int[] newViews = GetPositionsInView();

			if (atLeastOneViewable && _ViewIndexes != null && newViews[0] == _ViewIndexes[0] && newViews[1] == _ViewIndexes[1])
				return;

			int newStagingIndex = DetermineStageIndex(newViews);

			DetermineShouldArchivePositions(newViews, newStagingIndex);

			_ViewIndexes = newViews;
			_NeedToPopulateVisibleAssembliesList = true;

			RecalculatePageIndex();

			if (AnyPositionInView())
			{
				foreach (int posIndex in _ViewIndexes)
				{
					ViewPosition(posIndex);
				}
			}


			_StagingIndex = newStagingIndex;
			StagePosition(_StagingIndex);
		}

		/// <summary>
		/// Rebuilt only when marked dirty. An entry is null when no pooled assembly carries that
		/// position's index, so callers must skip nulls.
		/// </summary>
		private void PopulateVisibleAssembliesList()
		{
			if (_NeedToPopulateVisibleAssembliesList &&
				_ViewIndexes != null && _ViewIndexes.Any() &&
				_AssemblyList != null && _AssemblyList.Any())
			{
				_VisibleAssemblies.Clear();
				_NeedToPopulateVisibleAssembliesList = false;
				foreach (int posIndex in _ViewIndexes)
				{
					_VisibleAssemblies.Add(_AssemblyList.FirstOrDefault(a => (a.AssemblyIndex == posIndex)));
				}
			}
		}

		/// <summary>
		/// Checks whether the previously computed view positions still overlap the window, with
		/// strict comparisons at both edges. When only one position was in view, it is checked
		/// twice.
		/// </summary>
		private bool AreCurrentAssemblieViewable()
		{
			bool ret = false;

			if (AnyPositionInView())
			{
				var viewInfo = PositionInfoCollection[_ViewIndexes[0]];
				var viewInfoSecond = ((_ViewIndexes.Length > 1) && (_ViewIndexes[1] != -1)) ? PositionInfoCollection[_ViewIndexes[1]] : viewInfo;

				if (_LayoutHelper.IsVertical)
				{
					if (viewInfo.Position.Y < _ViewWindowRightBottom.Y &&
						(viewInfo.Position.Y + viewInfo.Height) > _ViewWindowLeftTop.Y &&
						viewInfoSecond.Position.Y < _ViewWindowRightBottom.Y &&
						(viewInfoSecond.Position.Y + viewInfoSecond.Height) > _ViewWindowLeftTop.Y)
					{
						ret = true;
					}
				}
				else
				{
					if (viewInfo.Position.X < _ViewWindowRightBottom.X &&
						(viewInfo.Position.X + viewInfo.Width) > _ViewWindowLeftTop.X &&
						viewInfoSecond.Position.X < _ViewWindowRightBottom.X &&
						(viewInfoSecond.Position.X + viewInfoSecond.Width) > _ViewWindowLeftTop.X)
					{
						ret = true;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Moving down, the staging index is the position after the last visible one; moving up, it
		/// is the one before the first. It is -1 at either end: views {3,4} with 5 positions and
		/// moving down gives 5, which is not below 5, so -1.
		/// </summary>
		private int DetermineStageIndex(int[] views)
		{
			int ret = -1;
			if (views != null && views[0] != -1)
			{
				if (_MovingDownPositionList)
				{
					var viewIndex = ((views.Length > 1) && (views[1] != -1)) ? views[1] : views[0];

					if (viewIndex + 1 < PositionInfoCollection.Count)
					{
						ret = viewIndex + 1;
					}
				}
				else
				{
					if (views[0] > 0)
					{
						ret = views[0] - 1;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// The first entry is the first position in list order whose far edge passes the window's
		/// start. The second is the next position, taken only when the first ends before the
		/// window's end and the next starts before it. Example: window 0 to 600 with positions
		/// spanning 0–400 and 400–800 gives {0, 1}.
		/// </summary>
		private int[] GetPositionsInView()
		{
			int[] ret = new int[2] { -1, -1 };

			AssemblyPositionInfo posInfo = null;

			if (_LayoutHelper.IsVertical)
			{
				int index = 0;
				for (; index < PositionInfoCollection.Count; ++index)
				{
					posInfo = PositionInfoCollection[index];
					if (posInfo.Bottom > _ViewWindowLeftTop.Y)
					{
						ret[0] = index;
						break;
					}
				}

				++index;
				if (posInfo != null && posInfo.Bottom < _ViewWindowRightBottom.Y)
				{
					if (index < PositionInfoCollection.Count)
					{
						posInfo = PositionInfoCollection[index];
						if (posInfo.Position.Y < _ViewWindowRightBottom.Y)
						{
							ret[1] = index;
						}
					}
				}
			}
			else
			{
				int index = 0;
				for (; index < PositionInfoCollection.Count; ++index)
				{
					posInfo = PositionInfoCollection[index];
					if (posInfo.Right > _ViewWindowLeftTop.X)
					{
						ret[0] = index;
						break;
					}
				}

				++index;
				if (posInfo != null && posInfo.Right < _ViewWindowRightBottom.X)
				{
					if (index < PositionInfoCollection.Count)
					{
						posInfo = PositionInfoCollection[index];
						if (posInfo.Position.X < _ViewWindowRightBottom.X)
						{
							ret[1] = index;
						}
					}
				}
			}

			return ret;
		}

		#endregion

		#region Event/Position Handling
		/// <summary>
		/// Checks the old staging index and each old view index, and archives any that are neither
		/// in the new view nor the new staging index.
		/// </summary>
		private void DetermineShouldArchivePositions(int[] newViews, int newStagingIndex)
		{
			DetermineShouldArchivePosition(newViews, newStagingIndex, _StagingIndex);

			if (AnyPositionInView())
			{ 
				foreach (int oldIndex in _ViewIndexes)
				{
					DetermineShouldArchivePosition(newViews, newStagingIndex, oldIndex);
				}
			}
		}

		private void DetermineShouldArchivePosition(int[] newViews, int newStagingIndex, int cmpValue)
		{
			if (cmpValue != -1)
			{ 
				bool found = (cmpValue == newStagingIndex);

				if (!found)
				{ 
					foreach (int newIndex in newViews)
					{ 
						if (cmpValue == newIndex)
						{
							found = true;
							break;
						}
					}
				}

				if (!found)
				{
					ArchivePosition(cmpValue);
				}
			}
		}

		/// <summary>
		/// Only stops updates; the assembly keeps its position info, so FindAssemblyWithPosition
		/// can still return it if the position comes back into view.
		/// </summary>
		private void ArchivePosition(int index)
		{
			var asm = FindAssemblyWithPosition(index);

			if (asm != null)
			{ 
				asm.Updateable = false;
			}
		}

		/// <summary>
		/// A staged assembly keeps updating but is hidden and has its playable components turned
		/// off, ready to be shown.
		/// </summary>
		private void StagePosition(int index)
		{
			var asm = GetAssemblyWithPosition(index);

			if (asm != null)
			{
				asm.Visible = false;
				asm.Updateable = true;
				asm.SetStateofPlayableComponents(false);
			}
		}

		private void ViewPosition(int index)
		{
			var asm = GetAssemblyWithPosition(index);

			if (asm != null)
			{
				asm.Visible = true;
				asm.Updateable = true;
				asm.SetStateofPlayableComponents(true);
			}
		}

		/// <summary>
		/// Detaches every assembly from its position and resets view, staging and visible-list
		/// state, so the next ProcessAssemblyChange starts from nothing.
		/// </summary>
		private void InvalidateAllAssemblies()
		{
			foreach (var item in _AssemblyList)
			{
				item.SetStateofPlayableComponents(false);
				item.ClearPositionInfo();
				item.Updateable = false;
			}

			_ViewIndexes = null;
			_VisibleAssemblies.Clear();
			_NeedToPopulateVisibleAssembliesList = true;
			_StagingIndex = -1;
		}
		#endregion

		#region Bookkeeping Utilities
		/// <summary>
		/// Order of preference: an assembly already at this position, then a new one while the pool
		/// is below its cap, then a recycled one. Out-of-range indexes, including -1, yield null.
		/// </summary>
		private LiveDataAssembly GetAssemblyWithPosition(int index)
		{
			LiveDataAssembly asm = null;
			if (index >= 0 && index < PositionInfoCollection.Count)
			{
				asm = FindAssemblyWithPosition(index);

				if (asm == null)
				{
					asm = CreateNewAssemblyWithPosition(index);
				}

				if (asm == null)
				{
					asm = RecycleAssemblyWithPosition(index);
				}
			}
			return asm;
		}

		/// <summary>
		/// An assembly with the invalid index is taken at once. Otherwise the assembly whose
		/// AssemblyIndex is furthest from the target's is chosen, with ties going to the higher
		/// index when moving down and the lower when moving up. For example, with target 6 and
		/// candidates 1 and 11 (both at distance 5), moving down picks 11.
		/// </summary>
		private LiveDataAssembly RecycleAssemblyWithPosition(int index)
		{
			var posInfo = PositionInfoCollection[index];
			LiveDataAssembly asmReturn = null;
			int recyclerAssemblyDiff = 0;

			foreach (LiveDataAssembly asmRecycleCandidate in _AssemblyList)
			{
				if (asmRecycleCandidate.AssemblyIndex == AssemblyPositionInfo.InvalidAssemblyIndex)
				{
					asmReturn = asmRecycleCandidate;
					break;
				}
				else
				{
					var newDiff = Math.Abs(posInfo.AssemblyIndex - asmRecycleCandidate.AssemblyIndex);
					if (asmReturn == null)
					{
						asmReturn = asmRecycleCandidate;
						recyclerAssemblyDiff = newDiff;
					}
					else if (recyclerAssemblyDiff == newDiff)
					{
						if (_MovingDownPositionList)
						{
							if (asmRecycleCandidate.AssemblyIndex > asmReturn.AssemblyIndex)
							{
								asmReturn = asmRecycleCandidate;
								recyclerAssemblyDiff = newDiff;
							}
						}
						else
						{
							if (asmRecycleCandidate.AssemblyIndex < asmReturn.AssemblyIndex)
							{
								asmReturn = asmRecycleCandidate;
								recyclerAssemblyDiff = newDiff;
							}
						}
					}
					else if (recyclerAssemblyDiff < newDiff)
					{
						asmReturn = asmRecycleCandidate;
						recyclerAssemblyDiff = newDiff;
					}
				}
			}

			if (asmReturn != null)
			{ 
				asmReturn.Recycled = true;
				asmReturn.SetPositionInfo(posInfo, AssembliesResolver, true);
			}

			return asmReturn;
		}

		private LiveDataAssembly FindAssemblyWithPosition(int index)
		{
			LiveDataAssembly asmReturn = null;

			if (index >= 0 && index < PositionInfoCollection.Count)
			{
				var posInfo = PositionInfoCollection[index];

				foreach (var asm in _AssemblyList)
				{
					if (posInfo.AssemblyIndex == asm.AssemblyIndex)
					{
						asmReturn = asm;
						break;
					}
				}
			}

			return asmReturn;
		}

		/// <summary>
		/// Returns null once the pool is full. The primary is filled in after creation, so the new
		/// assembly can already be found for the current page.
		/// </summary>
		private LiveDataAssembly CreateNewAssemblyWithPosition(int index)
		{
			LiveDataAssembly asmReturn = null;
			if (_AssemblyList.Count < MaxActiveAssemblies)
			{ 
				asmReturn = CreateAssembly();
				asmReturn.SetPositionInfo(PositionInfoCollection[index], AssembliesResolver, true);
			}

			if (_AssemblyPrimary == null)
			{
				SetPrimaryToCurrentAssembly();
			}

			return asmReturn;
		}

		/// <summary>
		/// The assembly's depth is set 0.001 below the panel's. It is added to the pool and marks
		/// the visible list for rebuilding; touches are forwarded only when the parent is a paging
		/// table screen.
		/// </summary>
		public LiveDataAssembly CreateAssembly()
		{
			var assem = new LiveDataAssembly(Parent, _ContentManager, this, this.Name, _LayoutHelper.TableWidth, _LayoutHelper.TableHeight){
				Depth = this.Depth - .001f,
				Visible = true,
				Width = _LayoutHelper.TableWidth,
				Height = _LayoutHelper.TableHeight,
				Updateable = false,
				ActiveArea = false,
				LayoutHelper = _LayoutHelper
			};

			var parentPagingScreen = Parent as LiveDataPagingTableScreen;
			if (parentPagingScreen != null)
			{
				assem.OnAssemblyTouched += parentPagingScreen.OnUserPressAssembly;
			}

			_AssemblyList.Add(assem);
			_NeedToPopulateVisibleAssembliesList = true;
			return assem;
		}
		#endregion

		#region Data Utilities
		/// <summary>
		/// Returns -1 when no visible assembly has position info.
		/// </summary>
		public int GetGreatestVisibleEventIndex()
		{
			int eventIndex = -1;
			PopulateVisibleAssembliesList();
			if (_VisibleAssemblies != null && _VisibleAssemblies.Any())
			{
				foreach (var asm in _VisibleAssemblies)
				{
					if (asm != null && asm.PositionInfo != null && eventIndex < asm.PositionInfo.LastEventIndex)
					{
						eventIndex = asm.PositionInfo.LastEventIndex;
					}
				}
			}
			return eventIndex;
		}

		/// <summary>
		/// Only the first visible assembly whose event range contains eventNum is highlighted; a
		/// negative eventNum does nothing.
		/// </summary>
		public void HighlightVisibleAssemblyBandIndex(int eventNum, bool triggerRowInteractivity)
		{
			PopulateVisibleAssembliesList();
			if (_VisibleAssemblies != null && _VisibleAssemblies.Any() && eventNum > -1)
			{
				foreach (var asm in _VisibleAssemblies)
				{
					if (asm != null && asm.PositionInfo != null && eventNum >= asm.PositionInfo.StartEventIndex && eventNum <= asm.PositionInfo.LastEventIndex)
					{
						asm.SetHighlightedBand(eventNum, triggerRowInteractivity);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing until a view has been computed, and it can set the primary to null when no
		/// assembly carries the current page's index.
		/// </summary>
		public void SetPrimaryToCurrentAssembly()
		{
			if (_ViewIndexes != null)
			{
				_AssemblyPrimary = FindAssemblyWithPosition(_CurrentPage);
			}
		}

		public bool PassOnMediaCommandToBands(string fieldLabel, MediaCommands command, object extraData, int[] bands)
		{
			bool ret = false;

			if (_AssemblyPrimary != null)
			{
				ret = _AssemblyPrimary.PassMediaCommandToFieldInBands(fieldLabel, command, extraData, bands);
			}

			return ret;
		}
		#endregion

		#region Virtual Function Overrides

		public override void SignalTicketOfItemReset()
		{
			if (_AssemblyList != null)
			{
				foreach (var asm in _AssemblyList)
				{
					if (asm != null)
					{
						asm.SignalTicketOfItemReset();
					}
				}
			}

			base.SignalTicketOfItemReset();
		}
		#endregion
	}
}
