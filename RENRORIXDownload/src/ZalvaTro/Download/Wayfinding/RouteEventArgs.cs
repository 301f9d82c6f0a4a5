/*
 * Event arguments for route display events, built only through two factories. Building them also
 * writes the event type and breadcrumb values into the text resolver's container event as named
 * fields.
 */
#region Using

using System;

using ContentManager.DataModel;
using ZalvaTro.Base;

#endregion

namespace ZalvaTro.Download.Wayfinding
{
	public class RouteEventArgs : EventArgs
	{
		public RouteEventType EventType { get; }
		public ITextResolver TextResolver { get; }
		public int? BreadcrumbIndex { get; set; }
		public int? BreadcrumbCount { get; set; }
		public TimeSpan TimeToNextBreadcrumb { get; set; }

		private RouteEventArgs(RouteEventType eventType, ITextResolver textResolver)
		{
			this.EventType = eventType;
			this.TextResolver = textResolver;

			// Every instance writes its event type name into the shared container event as the
			// EventType field, so constructing the args changes that event.
			this.SetFieldValue("EventType", eventType.ToString());
		}

		private void SetFieldValue(string name, string value)
		{
			this.TextResolver.Container.Event.SetValue(name, value);
		}

		public static RouteEventArgs CreateStartFloor(ITextResolver textResolver)
		{
			return new RouteEventArgs(RouteEventType.StartFloor, textResolver);
		}

		public static RouteEventArgs CreateBreadcrumb(RoutePointFeatureSet breadcrumb, int breadcrumbCount, int? breadcrumbIndex, bool isArriving, bool isDeparting, TimeSpan? timeToNextBreadcrumb)
		{
			if (breadcrumbIndex.HasValue)
			{
				breadcrumb.SetFieldValue("BreadcrumbIndex", breadcrumbIndex.Value.ToString());
			}
			breadcrumb.SetFieldValue("BreadcrumbCount", breadcrumbCount.ToString());

			// The time is written only when it is positive, as whole milliseconds truncated toward
			// zero: 1.9 seconds becomes 1900.
			if (timeToNextBreadcrumb.HasValue && timeToNextBreadcrumb > TimeSpan.Zero)
			{
				var ms = (int)Math.Truncate(timeToNextBreadcrumb.Value.TotalMilliseconds);
				breadcrumb.SetFieldValue("TimeToNextBreadcrumb", ms.ToString());
			}

			// bool.ToString writes these as True or False.
			breadcrumb.SetFieldValue("BreadcrumbArriving", isArriving.ToString());
			breadcrumb.SetFieldValue("BreadcrumbDeparting", isDeparting.ToString());

			return new RouteEventArgs(RouteEventType.Breadcrumb, breadcrumb.TextResolver);
		}
	}
}
