/*
 * Holds the fields computed for one route point in a private Event inside its own TextResolver
 * container, which also carries the player context. SetFieldValue writes fields directly, while
 * breadcrumb values are first resolved as markup through the same resolver. ValueI18n reads a
 * field back with that context.
 */
using System;
using System.Collections.Generic;

using ZalvaTro.Wayfinding;
using ContentManager.DataModel;
using ZalvaTro.Download.Markup;

namespace ZalvaTro.Download.Wayfinding
{
	public class RoutePointFeatureSet
	{
		public RoutePointFeatureSet(RoutePoint point, IPlayerContext context)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}
			Point = point;
			TextResolver = new TextResolver(new LiveDataContainer());
			var container = TextResolver.Container;
			container.Context = context;
			container.Event = new Event();
		}

		public RoutePoint Point { get; private set; }

		/// <summary>
		/// The list of fields for this feature.
		/// </summary>
		public ITextResolver TextResolver { get; private set; }

		/// <summary>
		/// Set once any breadcrumb value is stored, whatever its resolved value.
		/// </summary>
		public bool HasBreadcrumbs { get; private set; }

		public void SetBreadcrumbValue(string name, string markup)
		{
			SetFieldValue(name, TextResolver.MarkupValue(markup));
			HasBreadcrumbs = true;
		}

		public void SetFieldValue(string name, string value)
		{
			TextResolver.Container.Event.SetValue(name, value);
		}

		public IEnumerable<string> FieldNames
		{
			get { return TextResolver.Container.Event.FieldNames; }
		}

		public string ValueI18n(string name)
		{
			var container = TextResolver.Container;
			var ev = container.Event;
			return ev.ValueI18n(name, container.Context);
		}
	}
}
