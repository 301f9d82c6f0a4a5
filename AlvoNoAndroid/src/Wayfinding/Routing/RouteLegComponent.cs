using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Download;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using ZalvaTro.Base;
using log4net;
using RENRORIX;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;

namespace AlvoNo.Wayfinding.Routing
{
	public class RouteLegComponent : ScreenComponent
	{
		#region Constants

		/// <summary>
		/// More negative offsets place a component further in front. Segments are drawn first, then
		/// elbows, path points, and the arrowhead on top.
		/// </summary>
		private const float SegmentDepthOffset    = -0.001f;
		private const float ElbowDepthOffset      = -0.002f;
		private const float PathPointDepthOffset  = -0.003f;
		private const float ArrowheadDepthOffset  = -0.004f;

		#endregion


		#region Variables

		private RouteArrowheadComponent _ArrowHead;
		private readonly object _PathAppearanceSync = new object();
		private readonly object _PathElbowAppearanceSync = new object();
		private readonly object _PathPointAppearanceSync = new object();
		private readonly object _PathArrowheadAppearanceSync = new object();
		private readonly object _EgressAppearanceSync = new object();
		private readonly object _EgressArrowheadAppearanceSync = new object();
		private float _TotalRouteLegLength;
		private float _DrawingSpeed;

		private TimeSpan _DrawingStartTime   = TimeSpan.Zero;
		private TimeSpan _PauseStartTime     = TimeSpan.Zero;
		private TimeSpan _PauseDuration      = TimeSpan.Zero;
		private TimeSpan _TotalPauseTime     = TimeSpan.Zero;
		private int _RouteLegIterationCount;
		private int _PreviousStatusCode      = -1;
		private RouteLegVariableResolver _VariableResolver;
		private ITextResolver _TextResolver;
		private RoutePathPointComponent _BreadcrumbEventSource;

		private readonly CoordinateSystem _CoordinateSystem;
		private List<RouteComponent> _RouteComponents = new List<RouteComponent>();
		private IList<RoutePointFeatureSet> _AllBreadcrumbs;

		private RoutePathAppearance _LastKnownPathAppearance;
		private RoutePathAppearance _PathAppearance;
		private RoutePathPointAppearance _LastKnownPathElbowAppearance;
		private RoutePathPointAppearance _PathElbowAppearance;
		private RoutePathPointAppearance _LastKnownPathPointAppearance;
		private RoutePathPointAppearance _PathPointAppearance;
		private RouteArrowheadAppearance _LastKnownPathArrowheadAppearance;
		private RouteArrowheadAppearance _PathArrowheadAppearance;
		private RoutePathAppearance _LastKnownEgressAppearance;
		private RoutePathAppearance _EgressAppearance;
		private RouteArrowheadAppearance _LastKnownEgressArrowheadAppearance;
		private RouteArrowheadAppearance _EgressArrowheadAppearance;

		#endregion


		#region Types

		public enum StatusCodes : int
		{
			Unknown             = -1,
			Created             = 0,
			SetupCompleted      = 1,
			BeforeDrawing       = 2,
			Drawing             = 3,
			ArrivingBreadcrumb  = 4,
			DepartingBreadcrumb = 5,
			Paused              = 6,
			DrawingCompleted    = 7,
			Done                = 8,
		}

		#endregion


		#region Properties

		public IExpandingDataHelper DataHelper { get; }
		public RouteLegData RouteLegData { get; }

		public bool IsMasterRoute => RouteLegData.IsMasterRoute;

		private bool IsLastFloorOnRoute => RouteLegData.FloorIndex == RouteLegData.IndexOfLastFloorOnRoute;

		private bool CanRaiseBreadcrumbEvents  => RouteLegData.RouteAnimationSettings != null;
		private bool HasBeforeDrawingPause     => RouteLegData.RouteAnimationSettings != null &&
		                                          RouteLegData.RouteAnimationSettings.LegInterval > TimeSpan.Zero;
		private bool HasBreadcrumbPause        => RouteLegData.RouteAnimationSettings != null &&
		                                          RouteLegData.RouteAnimationSettings.BreadcrumbPauseDuration != TimeSpan.Zero;

		/// <summary>
		/// The list is built once and cached, so changes to the feature sets after the first use
		/// are not picked up. Breadcrumb indexes refer to this list.
		/// </summary>
		private IList<RoutePointFeatureSet> AllBreadcrumbs => _AllBreadcrumbs ?? (_AllBreadcrumbs =
			RouteLegData.RouteLegFeatureSets.SelectMany(r => r.Points.Where(ShouldDrawPathPoint)).ToList());

		public RoutePathAppearance PathAppearance
		{
			get { lock (_PathAppearanceSync) return _PathAppearance; }
			set
			{
				if (value == null) throw new ArgumentNullException();
				lock (_PathAppearanceSync) _PathAppearance = value;
			}
		}

		public RoutePathPointAppearance PathElbowAppearance
		{
			get { lock (_PathElbowAppearanceSync) return _PathElbowAppearance; }
			set { lock (_PathElbowAppearanceSync) _PathElbowAppearance = value; }
		}

		public RoutePathPointAppearance PathPointAppearance
		{
			get { lock (_PathPointAppearanceSync) return _PathPointAppearance; }
			set { lock (_PathPointAppearanceSync) _PathPointAppearance = value; }
		}

		public RouteArrowheadAppearance PathArrowheadAppearance
		{
			get { lock (_PathArrowheadAppearanceSync) return _PathArrowheadAppearance; }
			set
			{
				if (value == null) throw new ArgumentNullException();
				lock (_PathArrowheadAppearanceSync) _PathArrowheadAppearance = value;
			}
		}

		public RoutePathAppearance EgressAppearance
		{
			get { lock (_EgressAppearanceSync) return _EgressAppearance; }
			set
			{
				if (value == null) throw new ArgumentNullException();
				lock (_EgressAppearanceSync) _EgressAppearance = value;
			}
		}

		public RouteArrowheadAppearance EgressArrowheadAppearance
		{
			get { lock (_EgressArrowheadAppearanceSync) return _EgressArrowheadAppearance; }
			set
			{
				if (value == null) throw new ArgumentNullException();
				lock (_EgressArrowheadAppearanceSync) _EgressArrowheadAppearance = value;
			}
		}

		#endregion


		#region Events

		public event EventHandler<RouteEventArgs> RouteEventOccurred;
		public EventHandler<WayfindingEventArgs> PathPointPressed;

		#endregion


		#region Constructor

		public RouteLegComponent(IGameScreen parentScreen, IMCPContentMgr contentManager, PanelScaler panel, IExpandingDataHelper dataHelper,
			RouteLegData routeLegData, CoordinateSystem coordinateSystem)
			: base(parentScreen, contentManager, panel)
		{
			if (dataHelper == null) throw new ArgumentNullException(nameof(dataHelper));
			if (routeLegData == null) throw new ArgumentNullException(nameof(routeLegData));

			DataHelper = dataHelper;
			RouteLegData = routeLegData;

			(panel as GroupPanel)?.AddGroupMember(this);
			UpdateStatus(StatusCodes.Created);

			_CoordinateSystem = coordinateSystem ?? new CoordinateSystem();
		}

		#endregion


		#region Methods

		public override void RemoveComponent()
		{
			(Panel as GroupPanel)?.RemoveGroupMember(this);
			base.RemoveComponent();
		}

		public override void Update(GameTime gameTime)
		{
			// In the event a user presses a Configurable Logic button that affects
			// variables in MasterRoute.xml, this component's Setup action needs to be
			// called perform updates.
			if (StatusCode == (int)StatusCodes.Created)
			{
				Setup();
			}
			// This component’s primary update loop for moving the components along.
			else if (StatusCode == (int)StatusCodes.Drawing)
			{
				TraverseRouteLeg(gameTime);
			}

			// The status check runs after traversal, so a change made while drawing is handled in
			// the same frame.
			CheckStatus(gameTime);
			base.Update(gameTime);
		}

		public override void Dispose()
		{
			_VariableResolver?.Dispose();
			_VariableResolver = null;

			_RouteComponents?.ForEach(r => r.Dispose());
			_RouteComponents = null;

			_ArrowHead?.Dispose();
			_ArrowHead = null;

			RouteEventOccurred = null;
			PathPointPressed = null;

			base.Dispose();
		}

		public override void SignalTicketOfItemReset()
		{
		}

		public RoutePointFeatureSet GetBreadcrumb(int breadcrumbIndex)
		{
			if (AllBreadcrumbs.Count == 0) return null;

			if (breadcrumbIndex < 0)
			{
				breadcrumbIndex += AllBreadcrumbs.Count;
				if (breadcrumbIndex < 0) breadcrumbIndex = 0;
			}
			else if (breadcrumbIndex >= AllBreadcrumbs.Count)
				breadcrumbIndex = AllBreadcrumbs.Count - 1;

			return AllBreadcrumbs[breadcrumbIndex];
		}

		/// <summary>
		/// Pauses this component.
		/// </summary>
		/// <returns>True if the component paused successfully; False otherwise.</returns>
		public bool PauseRoute()
		{
			// The 'external' designator is meant to toggle an always-restart setting.
			return Pause(true);
		}

		private bool Pause(bool external = false)
		{
			bool pauseSuccessful = false;

			switch (StatusCode)
			{
				case (int)StatusCodes.BeforeDrawing:
					if (!external)
					{
						// If info on this route leg was entered, and route leg is entered into by the arrow, component is paused until intervalPause's time is up.
						// None => StatusCodes.Paused. Finished when done pausing.
						UpdateStatus(StatusCodes.Paused);
						_PauseDuration = RouteLegData.RouteAnimationSettings.LegInterval;
						pauseSuccessful = true;
					}
					break;

				case (int)StatusCodes.Drawing:
				case (int)StatusCodes.DepartingBreadcrumb:
					// Drawing should always be pausable
					// Drawing => StatusCodes.Paused. Restart or continue when event says so.
					// DepartingBreadcrumb => StatusCodes.Paused. Same as above.
					UpdateStatus(StatusCodes.Paused);
					// TimeSpan.MaxValue means the elapsed pause time never reaches it, so only
					// ResumeRoute or a later change to _PauseDuration ends this pause.
					_PauseDuration = TimeSpan.MaxValue;
					pauseSuccessful = true;
					break;

				case (int)StatusCodes.ArrivingBreadcrumb:
					if (!external)
					{
						// If info on this route leg was entered, and component is drawing a leg, component is paused for the defined interval time.
						// ArrivingBreadcrumb => StatusCodes.Paused
						UpdateStatus(StatusCodes.Paused);
						ContentManager.DataModel.Wayfinding.RouteAnimation animSettings = RouteLegData.RouteAnimationSettings;
						// A zero or negative BreadcrumbPauseDuration becomes an open-ended pause
						// that only ResumeRoute can end.
						_PauseDuration = animSettings.BreadcrumbPauseDuration > TimeSpan.Zero
							? animSettings.BreadcrumbPauseDuration
							: TimeSpan.MaxValue;
						pauseSuccessful = true;
					}
					break;

				case (int)StatusCodes.Paused:
					// Keep pausing if still paused and 'external' designator is given.
					if (external && _PreviousStatusCode == (int)StatusCodes.ArrivingBreadcrumb)
					{
						_PauseDuration = TimeSpan.MaxValue;
						pauseSuccessful = true;
					}
					break;
			}

			return pauseSuccessful;
		}

		/// <summary>
		/// Resumes this component from a paused state.
		/// </summary>
		/// <returns>True if the component resumed successfully; False otherwise.</returns>
		public bool ResumeRoute()
		{
			return Resume();
		}

		private bool Resume()
		{
			bool resumeSuccessful = false;
			if (StatusCode == (int)StatusCodes.Paused && _PreviousStatusCode  != (int)StatusCodes.BeforeDrawing)
			{
				if (_PreviousStatusCode == (int)StatusCodes.ArrivingBreadcrumb
				    && HasBreadcrumbPause
				    && RouteLegData.RouteAnimationSettings.BreadcrumbPauseDuration > TimeSpan.Zero
					)
				{
					// ArrivingBreadcrumb occurs only after drawing has been completed once.
					// Paused => StatusCodes.ArrivingBreadcrumb.
					TimeSpan elapsedPauseTime = _Engine.CurrentGameTime.TotalGameTime - _PauseStartTime;
					_TotalPauseTime += elapsedPauseTime;
					_PauseStartTime = TimeSpan.Zero;
					UpdateStatus(StatusCodes.ArrivingBreadcrumb);
					resumeSuccessful = Pause();
				}
				else
				{
					// Assume that, if other external resume requests come up, they are not valid.
					_PauseDuration = TimeSpan.Zero;
					resumeSuccessful = true;
				}
			}

			return resumeSuccessful;
		}

		private void Setup()
		{
			//faster(?) to grab lookups once than millions of times in traversal.

			_VariableResolver = new RouteLegVariableResolver(this, DataHelper.Variables, ECHelper);
			_VariableResolver.ResolveVariables();
			_TextResolver = new RENRORIXTextResolver(
				new LiveDataContainer(DataHelper.Context) { CurrentIndex = -1, Event = new Event() });

			_ArrowHead = CreateArrowhead();

			// These copies are what textures are drawn from. Path, arrowhead and egress
			// appearances must be set before Setup, while the elbow and point appearances may be
			// null and then skip elbows or points.
			_LastKnownPathAppearance = (RoutePathAppearance)PathAppearance.Clone();
			_LastKnownPathElbowAppearance = (RoutePathPointAppearance)PathElbowAppearance?.Clone();
			_LastKnownPathPointAppearance = (RoutePathPointAppearance)PathPointAppearance?.Clone();
			_LastKnownPathArrowheadAppearance = (RouteArrowheadAppearance)PathArrowheadAppearance.Clone();
			_LastKnownEgressAppearance = (RoutePathAppearance)EgressAppearance.Clone();
			_LastKnownEgressArrowheadAppearance = (RouteArrowheadAppearance)EgressArrowheadAppearance.Clone();

			CreateRouteComponents();
			ComputeDrawingSpeed();

			UpdateStatus(StatusCodes.SetupCompleted);
		}

		private bool ShouldDrawPathPoint(RoutePointFeatureSet pointFeatureSet)
		{
			return !RouteLegData.DrawAnnotatedDataOnly || pointFeatureSet.HasBreadcrumbs;
		}

		private void CreateRouteComponents()
		{
			RouteSegmentComponent lastSegment = null;
			RoutePointFeatureSet lastPoint = null;

			foreach (RouteLegFeatureSet routeLegFeatureSet in RouteLegData.RouteLegFeatureSets)
			{
				List<RoutePointFeatureSet> points = routeLegFeatureSet.Points as List<RoutePointFeatureSet>
				                                    ?? routeLegFeatureSet.Points.ToList();

				// Create the first segment in this leg.
				// The first segment in the first leg (i.e. the first segment on the floor) never has an elbow.
				RoutePointFeatureSet firstPoint = lastPoint;
				RoutePointFeatureSet secondPoint = points.FirstOrDefault();
				if (firstPoint != null && secondPoint != null)
				{
					// This egress segment joins the last point of the previous feature set to the
					// first point of this one. Only this join is flagged IsEgress and drawn with
					// the egress appearance.
					RouteSegmentComponent segment = CreateSegment(firstPoint.Point, secondPoint.Point, true);
					segment.PreviousSegment = lastSegment;

					if (_LastKnownPathElbowAppearance != null)
					{
						// lastSegment cannot be null here, because lastPoint and lastSegment are
						// set together in the loop below.
						if (!segment.Rotation.Equals(lastSegment.Rotation))
						{
							// We do not want the first element to have an elbow (instead it can be a path point),
							// but we need to check consecutive elements for an angle change.
							_RouteComponents.Add(CreateElbow(firstPoint.Point));
						}
					}

					_RouteComponents.Add(segment);
					lastSegment = segment;
				}

				// Create the remaining segments in this leg.
				// Each leg always has a "path point" at the end and end on a segment.
				for (int i = 0; i < points.Count - 1 && points.Count > 1; i++)
				{
					RoutePointFeatureSet point = points[i];
					RoutePointFeatureSet nextPoint = points[i + 1];

					// If we are at the first point of this leg, draw a point.
					if (ShouldDrawPathPoint(point))
					{
						_RouteComponents.Add(CreatePathPoint(point));
					}

					RouteSegmentComponent segment = CreateSegment(point.Point, nextPoint.Point);
					segment.PreviousSegment = lastSegment;

					if (lastSegment != null && _LastKnownPathElbowAppearance != null)
					{
						// Conditionally draw an elbow
						if (!segment.Rotation.Equals(lastSegment.Rotation))
						{
							_RouteComponents.Add(CreateElbow(point.Point));
						}
					}

					_RouteComponents.Add(segment);

					// Draw the last point at the end of the leg.
					if (i + 2 == points.Count && ShouldDrawPathPoint(nextPoint))
					{
						_RouteComponents.Add(CreatePathPoint(nextPoint));
					}

					lastSegment = segment;
					lastPoint = nextPoint;
				}
			}
		}

		private RouteArrowheadComponent CreateArrowhead()
		{
			return new RouteArrowheadComponent(Parent, _ContentManager, Panel)
			{
				Depth = Depth + ArrowheadDepthOffset
			};
		}

		private RouteSegmentComponent CreateSegment(ZalvaTro.Wayfinding.RoutePoint startPoint,
			ZalvaTro.Wayfinding.RoutePoint endPoint, bool isEgress = false)
		{
			// The variable names are swapped: endPointVectorPx holds the start point and is the
			// segment's origin. The angle runs from the start point toward the end point.
			Vector2 endPointVectorPx = _CoordinateSystem.ActualToPixelsVector(startPoint.Location.Position);
			Vector2 startPointVectorPx = _CoordinateSystem.ActualToPixelsVector(endPoint.Location.Position);

			// Angle relative to North in radians
			float angle = MathUtil.AngleBetween(endPointVectorPx, startPointVectorPx);

			float segmentLength = Vector2.Distance(endPointVectorPx, startPointVectorPx);
			// The running total is taken after this segment is added, so RouteLegStartDistance
			// marks where the segment ends along the leg. This relies on segments being created in
			// route order.
			_TotalRouteLegLength += segmentLength;

			return new RouteSegmentComponent(Parent, _ContentManager, Panel)
			{
				Position = endPointVectorPx,
				Length = segmentLength,
				Rotation = angle,
				RouteLegStartDistance = _TotalRouteLegLength,
				IsEgress = isEgress,
				Depth = Depth + SegmentDepthOffset,
			};
		}

		private RouteElbowComponent CreateElbow(ZalvaTro.Wayfinding.RoutePoint point)
		{
			return new RouteElbowComponent(Parent, _ContentManager, Panel)
			{
				Position = _CoordinateSystem.ActualToPixelsVector(point.Location.Position),
				Depth = Depth + ElbowDepthOffset
			};
		}

		private RoutePathPointComponent CreatePathPoint(RoutePointFeatureSet pointFeatureSet)
		{
			ZalvaTro.Wayfinding.RoutePoint actualPoint = pointFeatureSet.Point;

			var pathPoint = new RoutePathPointComponent(Parent, _ContentManager, Panel, pointFeatureSet)
			{
				Position = _CoordinateSystem.ActualToPixelsVector(actualPoint.Location.Position),
				BreadcrumbIndex = !CanRaiseBreadcrumbEvents ? (int?)null : AllBreadcrumbs.IndexOf(pointFeatureSet),
				Depth = Depth + PathPointDepthOffset
			};
			pathPoint.PathPointPressed += (sender, e) => PathPointPressed?.Invoke(this, e);

			return pathPoint;
		}

		private void ComputeDrawingSpeed()
		{
			RouteAnimation animSettings = RouteLegData.RouteAnimationSettings;
			if (animSettings == null)
			{
				// Assume something global happened to the {Start, Stop}Route wayfinding logic action.
				_DrawingSpeed = _TotalRouteLegLength;
				return;
			}

			switch (animSettings.TimingBasis)
			{
				case RouteAnimationTimingBasis.LegDuration:
					/*
						* This calculation accounts for the total distance and processing time of the elements on my route leg times
						* the additional time delay added ontop of this which we use to delay the route.
						*
						* Speed/velocity = Distance / Time.  Time here is measured in milliseconds.
						*
						* animSettings.LegDuration is a TimeSpan and shouldn't contain negative values, but we
						* still check for them and default to 1 intentionally.
						*/
					float legDurationInMilliseconds = animSettings.LegDuration.TotalMilliseconds >= 0
						? (float)animSettings.LegDuration.TotalMilliseconds
						: 1F;
					_DrawingSpeed = _TotalRouteLegLength / legDurationInMilliseconds;
					break;

				case RouteAnimationTimingBasis.FixedSpeed:
					// Scale to milliseconds based on 1000 milliseconds per second.
					_DrawingSpeed = animSettings.LegSpeed / 1000F;
					break;

				default:
					_Log.Warn($"RouteLegComponent.ComputeDrawingSpeed: Unrecognized {nameof(RouteAnimation.TimingBasis)} value '{animSettings.TimingBasis}'.  " +
					          $"Defaulting to enum value {nameof(RouteAnimationTimingBasis.FixedSpeed)}.");
					// Scale to milliseconds based on 1000 milliseconds per second.
					_DrawingSpeed = animSettings.LegSpeed / 1000F;
					break;
			}
		}

		private void UpdateStatus(StatusCodes newStatusCode)
		{
			// The previous status is what ends a pause and decides where Paused goes next, so
			// every status change must go through here.
			_PreviousStatusCode = StatusCode;
			StatusCode = (int)newStatusCode;
		}

		private void CheckStatus(GameTime gameTime)
		{
			switch (StatusCode)
			{
				case (int)StatusCodes.Unknown:
				case (int)StatusCodes.Created:
				case (int)StatusCodes.Drawing:
				case (int)StatusCodes.Done:
					break;

				case (int)StatusCodes.SetupCompleted:
					// Upon initial setup, we always want to wait some time before drawing.
					UpdateStatus(StatusCodes.BeforeDrawing);
					break;

				case (int)StatusCodes.BeforeDrawing:
					RaiseStartFloorRouteEvent();
					// The start-floor event is raised once each time the leg reaches
					// BeforeDrawing, which includes every repeat.
					if (HasBeforeDrawingPause && Pause())
					{
						// We're waiting a specific amount of time before drawing.
					}
					else
					{
						// We're not waiting any specific amount of time before drawing.
						ResetRouteDrawing();
						UpdateStatus(StatusCodes.Drawing);
					}
					break;

				case (int)StatusCodes.ArrivingBreadcrumb:
					// With no breadcrumb pause, one event reports both arriving and departing, and
					// the DepartingBreadcrumb state is skipped.
					RaiseBreadcrumbRouteEvent(isArriving: true, isDeparting: !HasBreadcrumbPause);
					if (HasBreadcrumbPause && Pause())
					{
						// We're waiting a specific amount of time at the breadcrumb.
						// _PauseDuration was already set by Pause(), so just leave it.
					}
					else
					{
						// We're not waiting any specific amount of time before drawing.
						UpdateStatus(StatusCodes.Drawing);
					}
					break;

				case (int)StatusCodes.DepartingBreadcrumb:
					if (HasBreadcrumbPause)
					{
						RaiseBreadcrumbRouteEvent(isArriving: false, isDeparting: true);
					}
					UpdateStatus(StatusCodes.Drawing);
					break;

				case (int)StatusCodes.Paused:
					// Record the pause start time if it has not been set yet.
					if (_PauseStartTime == TimeSpan.Zero)
					{
						_PauseStartTime = gameTime.TotalGameTime;
					}

					TimeSpan elapsedPause = gameTime.TotalGameTime - _PauseStartTime;
					if (elapsedPause >= _PauseDuration)
					{
						// Set the pause start time and duration back to zero:
						_PauseStartTime = TimeSpan.Zero;
						_PauseDuration = TimeSpan.Zero;

						switch (_PreviousStatusCode)
						{
							case (int)StatusCodes.BeforeDrawing:
								ResetRouteDrawing();
								UpdateStatus(StatusCodes.Drawing);
								break;

							case (int)StatusCodes.ArrivingBreadcrumb:
								// Pause time is added so the drawn length does not jump ahead when
								// drawing resumes. Only BeforeDrawing skips this, because
								// ResetRouteDrawing clears the total.
								_TotalPauseTime += elapsedPause;
								UpdateStatus(StatusCodes.DepartingBreadcrumb);
								break;

							case (int)StatusCodes.Drawing:
							case (int)StatusCodes.DepartingBreadcrumb:
								_TotalPauseTime += elapsedPause;
								UpdateStatus((StatusCodes)_PreviousStatusCode);
								break;

							default:
								_Log.Warn($"RouteLegComponent.CheckStatus: Unexpected {nameof(_PreviousStatusCode)} value, '{_PreviousStatusCode}', when " +
								          $"transitioning from {StatusCodes.Paused} status.  Updating {nameof(StatusCode)} to {StatusCodes.Done}.");
								UpdateStatus(StatusCodes.Done);
								break;
						}
					}
					break;

				case (int)StatusCodes.DrawingCompleted:
					_RouteLegIterationCount++;
					RouteAnimation animSettings = RouteLegData.RouteAnimationSettings;
					if (animSettings != null && IsLastFloorOnRoute)
					{
						// This wayfinding route animation has repeat settings, and we're still
						// within the repeating segment of route floors.
						if (animSettings.LegCount == 0 || _RouteLegIterationCount < animSettings.LegCount)
						{
							// If LegCount is zero, this wayfinding route animation repeats indefinitely.
							// Otherwise, check if we're to the point where we need to repeat.
							UpdateStatus(StatusCodes.BeforeDrawing);
							break;
						}
					}

					// This wayfinding route has reached the maximum number of floor traversal iterations.
					UpdateStatus(StatusCodes.Done);
					_Done = true;
					break;

				default:
					_Log.Warn($"RouteLegComponent.CheckStatus: Unrecognized {nameof(StatusCode)} value '{StatusCode}'.  " +
					          $"Updating {nameof(StatusCode)} to {StatusCodes.Done}.");
					UpdateStatus(StatusCodes.Done);
					break;
			}
		}

		private void ResetRouteDrawing()
		{
			_DrawingStartTime = TimeSpan.Zero;
			_TotalPauseTime = TimeSpan.Zero;
			_BreadcrumbEventSource = null;

			bool colorChanged = UpdateLastKnownAppearance(PathAppearance, ref _LastKnownPathAppearance);
			bool elbowColorChanged = UpdateLastKnownAppearance(PathElbowAppearance, ref _LastKnownPathElbowAppearance);
			bool pathPointColorChanged = UpdateLastKnownAppearance(PathPointAppearance, ref _LastKnownPathPointAppearance);
			bool egressColorChanged = UpdateLastKnownAppearance(EgressAppearance, ref _LastKnownEgressAppearance);

			foreach (RouteComponent routeComponent in _RouteComponents)
			{
				routeComponent.Visible = false;

				if (routeComponent is RouteSegmentComponent)
				{
					RouteSegmentComponent segment = (RouteSegmentComponent)routeComponent;
					segment.VisibleLength = 0;
					// Textures are cleared only when the appearance they were drawn from has
					// changed, and traversal rebuilds them lazily.
					if (segment.Texture != null && (!segment.IsEgress && colorChanged || segment.IsEgress && egressColorChanged))
						segment.ClearTexture();
				}
				else
				{
					if (routeComponent.Texture != null)
					{
						if (routeComponent is RoutePathPointComponent && pathPointColorChanged ||
							routeComponent is RouteElbowComponent && elbowColorChanged
						) routeComponent.ClearTexture();
					}
				}
			}

			bool arrowColorsChanged = UpdateLastKnownAppearance(PathArrowheadAppearance, ref _LastKnownPathArrowheadAppearance);
			bool egressArrowColorChanged = UpdateLastKnownAppearance(EgressArrowheadAppearance, ref _LastKnownEgressArrowheadAppearance);
			if (_ArrowHead.Texture != null && (arrowColorsChanged || egressArrowColorChanged))
				_ArrowHead.ClearTexture();
			_ArrowHead.Visible = false;
		}

		private static bool UpdateLastKnownAppearance<T>(T currentAppearance, ref T lastKnownAppearance)
			where T : RouteComponentAppearance
		{
			bool appearanceChanged = false;
			if (currentAppearance != null)
			{
				// A new copy is taken so later changes to the live appearance can be detected by
				// comparing against it.
				if (lastKnownAppearance != null && !lastKnownAppearance.Equals(currentAppearance) || lastKnownAppearance == null)
				{
					lastKnownAppearance = (T)currentAppearance.Clone();
					appearanceChanged = true;
				}
			}
			return appearanceChanged;
		}

		/// <summary>
		/// Redraw the route's arrow head to the correct location.
		/// </summary>
		/// <param name="gameTime">The amount of elapsed game time since the last update.</param>
		private void TraverseRouteLeg(GameTime gameTime)
		{
			// Set the start time if not yet set.
			if (_DrawingStartTime == TimeSpan.Zero)
				_DrawingStartTime = gameTime.TotalGameTime;

			// Determines how much ‘length’ the line should be drawn to when this is called.
			// Time drawing = current time - time paused - time we started line drawing.
			// totalRouteLegLength = drawingSpeed * timeDrawing

			TimeSpan timeDrawing = gameTime.TotalGameTime - _TotalPauseTime - _DrawingStartTime;
			// Line length to show now is speed times the time spent drawing with pauses removed.
			// Example: a 600 px leg over a LegDuration of 3000 ms gives a speed of 0.2 px/ms, so
			// 1500 ms of drawing shows 300 px.
			float totalRouteLegLength = (float)(_DrawingSpeed * timeDrawing.TotalMilliseconds);

			RouteSegmentComponent nextToLastCompletedSegment = null;
			RouteSegmentComponent lastCompletedSegment = null;

			bool shouldUpdateArrowPositionOrTextures = false;

			foreach (RouteComponent routeComponent in _RouteComponents)
			{
				if (routeComponent is RouteSegmentComponent)
				{
					RouteSegmentComponent segment = (RouteSegmentComponent)routeComponent;

					// segment.RouteLegStartDistance is NOT absolute, but the position in relation to the totalRouteLegLength.
					// The RouteLegStartDistance can be larger than totalRouteLegLength only if it is less than the entire state of the leg.
					// This allows us to measure how far along we are, and how much line should be drawn _currently_.

					if (segment.RouteLegStartDistance <= totalRouteLegLength)
					{
						// Set the segment length to the entire segment length
						segment.VisibleLength = segment.Length;
						// Both markers point at this segment until a partial segment follows.
						// After that, lastCompletedSegment moves on to carry the arrowhead, and
						// nextToLastCompletedSegment stays on the last full segment for the
						// completion check.
						nextToLastCompletedSegment = lastCompletedSegment = segment;
					}
					else if (nextToLastCompletedSegment != null)
					{
						// Segment is in this last segment to traverse.
						// Clamp the segment length appropriately.
						float tmpVisibleSegLen = totalRouteLegLength - nextToLastCompletedSegment.RouteLegStartDistance;
						float clampedVisibleSegLen = tmpVisibleSegLen <= segment.Length ? tmpVisibleSegLen : segment.Length;
						segment.VisibleLength = clampedVisibleSegLen;
						lastCompletedSegment = segment;
						shouldUpdateArrowPositionOrTextures = true;
					}
					else
					{
						// The segment is minimized and no last segment was found.
						shouldUpdateArrowPositionOrTextures = true;
					}

					if (segment.Texture == null && segment.VisibleLength > 0)
					{
						UpdateSegmentPathTexture(segment);
					}

					segment.Visible = segment.VisibleLength > 0 && segment.Texture != null;
				}
				else if (routeComponent is RoutePathPointComponent)
				{
					RoutePathPointComponent pathPoint = (RoutePathPointComponent)routeComponent;
					// The next path point in breadcrumb order starts the arrival sequence. Setting
					// the event source here means HasNextBreadcrumb matches only the following
					// index on later frames, so each breadcrumb fires once per pass.
					if (CanRaiseBreadcrumbEvents && HasNextBreadcrumb(pathPoint))
					{
						_BreadcrumbEventSource = pathPoint;
						UpdateStatus(StatusCodes.ArrivingBreadcrumb);
						shouldUpdateArrowPositionOrTextures = true;
					}

					if (pathPoint.Texture == null && _LastKnownPathPointAppearance != null)
					{
						pathPoint.UpdateTexture(_LastKnownPathPointAppearance, _LastKnownPathAppearance.Color);
					}
					routeComponent.Visible = routeComponent.Texture != null;
				}
				else if (routeComponent is RouteElbowComponent)
				{
					// Elbows should not touch an unpainted segment allowing the elbows
					// to always be fully visible or not visible.
					if (routeComponent.Texture == null && _LastKnownPathElbowAppearance != null)
					{
						((RouteElbowComponent)routeComponent).UpdateTexture(_LastKnownPathElbowAppearance);
					}
					routeComponent.Visible = routeComponent.Texture != null;
				}

				// The loop stops at the drawing front, so components past it keep the hidden state
				// ResetRouteDrawing gave them.
				if (shouldUpdateArrowPositionOrTextures)
				{
					break;
				}
			}

			// Adjust the position of the arrow head to the end of the last visibly drawn line
			PlaceArrowHead(lastCompletedSegment);

			// While drawing, the leg is complete when it has no length or the last fully drawn segment reaches its end.
			if (StatusCode == (int)StatusCodes.Drawing &&
				(_TotalRouteLegLength.Equals(0f) ||
				nextToLastCompletedSegment?.RouteLegStartDistance >= _TotalRouteLegLength))
			{
				UpdateStatus(StatusCodes.DrawingCompleted);
			}
		}

		private void UpdateSegmentPathTexture(RouteSegmentComponent segment)
		{
			RoutePathAppearance appearance = !segment.IsEgress ? _LastKnownPathAppearance : _LastKnownEgressAppearance;
			segment.UpdateTexture(appearance, segment.Length);
		}

		private void PlaceArrowHead(RouteSegmentComponent segment)
		{
			if (segment != null)
			{
				// Find where the arrow should go on the line
				float xLength = (float)Math.Cos(segment.Rotation) * segment.VisibleLength;
				float yLength = (float)Math.Sin(segment.Rotation) * segment.VisibleLength;
				Vector2 offset = new Vector2(xLength, yLength);
				Vector2 pos = Vector2.Add(segment.Position, offset);

				_ArrowHead.Position = pos;
				_ArrowHead.Rotation = segment.Rotation;

				// The arrowhead texture is rebuilt when the drawing front crosses between a normal
				// segment and an egress segment.
				if (_ArrowHead.Texture == null || _ArrowHead.IsEgress != segment.IsEgress)
				{
					UpdateArrowheadTexture(segment);
					_ArrowHead.IsEgress = segment.IsEgress;
				}
				_ArrowHead.Visible = segment.Visible && _ArrowHead.Texture != null;
			}
			else
			{
				_ArrowHead.Visible = false;
			}
		}

		private void UpdateArrowheadTexture(RouteSegmentComponent segment)
		{
			RouteArrowheadAppearance appearance = !segment.IsEgress ? _LastKnownPathArrowheadAppearance : _LastKnownEgressArrowheadAppearance;
			// The arrowhead is sized to the line texture height, and 6 is used when the segment
			// has no texture.
			int lineHeight = segment.Texture?.Height ?? 6;
			_ArrowHead.UpdateTexture(appearance, lineHeight);
		}

		private void OnRouteEventOccurred(RouteEventArgs e)
		{
			RouteEventOccurred?.Invoke(this, e);
		}

		private void RaiseStartFloorRouteEvent()
		{
			OnRouteEventOccurred(RouteEventArgs.CreateStartFloor(_TextResolver));
		}

		private void RaiseBreadcrumbRouteEvent(bool isArriving, bool isDeparting)
		{
			if (_BreadcrumbEventSource == null)
			{
				// Jump out if no breadcrumb point has been recorded.
				return;
			}

			// The time to the next breadcrumb is worked out once, on the first departure, and is
			// not computed for the last breadcrumb.
			if (!_BreadcrumbEventSource.TimeToNextBreadcrumb.HasValue && isDeparting
			    && _BreadcrumbEventSource.BreadcrumbIndex != null
			    && _BreadcrumbEventSource.BreadcrumbIndex != AllBreadcrumbs.Count - 1
				)
			{
				// In case a route event has been departed without arriving at this breadcrumb
				// a second time, update the _TimeToNextBreadcrumb property.
				_BreadcrumbEventSource.TimeToNextBreadcrumb = ComputeTimeToNextBreadcrumb(_BreadcrumbEventSource);
			}

			RoutePointFeatureSet eventBreadcrumb = _BreadcrumbEventSource.FeatureSet;
			OnRouteEventOccurred(RouteEventArgs.CreateBreadcrumb(
				eventBreadcrumb,
				AllBreadcrumbs.Count,
				_BreadcrumbEventSource.BreadcrumbIndex,
				isArriving: isArriving,
				isDeparting: isDeparting,
				timeToNextBreadcrumb: isDeparting ? _BreadcrumbEventSource.TimeToNextBreadcrumb : null
				));
		}

		private TimeSpan? ComputeTimeToNextBreadcrumb(RoutePathPointComponent pathPoint)
		{
			if (!pathPoint.BreadcrumbIndex.HasValue)
			{
				return null;
			}

			RoutePointFeatureSet nextBreadcrumb = GetNextBreadcrumb(pathPoint.BreadcrumbIndex.Value);
			if (nextBreadcrumb == null)
			{
				return null;
			}

			Vector2 nextBreadcrumbVector2Px = _CoordinateSystem.ActualToPixelsVector(nextBreadcrumb.Point.Location.Position);
			float remainingDistance = Vector2.Distance(pathPoint.Position, nextBreadcrumbVector2Px);
			// Straight-line distance divided by the drawing speed in pixels per millisecond gives
			// an estimate that ignores any bends between the two breadcrumbs.
			float remainingTime = remainingDistance / _DrawingSpeed;
			return TimeSpan.FromMilliseconds(remainingTime);
		}

		private RoutePointFeatureSet GetNextBreadcrumb(int currentBreadcrumbIndex)
		{
			RoutePointFeatureSet nextBreadcrumb = null;
			if (currentBreadcrumbIndex < AllBreadcrumbs.Count - 1)
			{
				nextBreadcrumb = AllBreadcrumbs[currentBreadcrumbIndex + 1];
			}
			return nextBreadcrumb;
		}

		private bool HasNextBreadcrumb(RoutePathPointComponent pathPoint)
		{
			// With no current source, -1 + 1 makes breadcrumb index 0 the first one expected.
			return pathPoint.BreadcrumbIndex != null &&
				   pathPoint.BreadcrumbIndex ==  (_BreadcrumbEventSource?.BreadcrumbIndex ?? -1) + 1;
		}

		#endregion
	}
}
