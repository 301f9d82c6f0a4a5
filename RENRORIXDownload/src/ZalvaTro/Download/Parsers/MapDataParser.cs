/*
 * Builds Events from the asset list of a map's floor data rather than from the stream, which is
 * ignored. The content is looked up by the format's content ID. Each asset becomes one Event with
 * X, Y, floor and zone fields, followed by one field per asset attribute name.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalvaTro.Download.Parsers
{
	public class MapDataParser : DataParser
	{
		private MapDataFormat _format;
		private IDataLookupHelper _dataHelper;

		public MapDataParser(MapDataFormat format, IDataLookupHelper dataHelper)
		{
			_format = format;
			_dataHelper = dataHelper;
		}

		public override List<Event> ParsedDataFromStream(Stream stream)
		{
			var mapContent = (MapContent)_dataHelper.FindContent(_format.ContentId);
			if (mapContent == null)
			{
				// A content ID that can't be found is an error, not an empty result.
				throw new InvalidOperationException("Unable to find content with ID " + _format.ContentId);
			}

			var events = new List<Event>(mapContent.FloorData.Assets.Count());
			foreach (var asset in mapContent.FloorData.Assets)
			{
				var _event = new Event();

				string x, y, floor, zone;
				// Assets without a location still produce an Event, with all four location fields
				// set to empty strings.
				if (asset.Location != null)
				{
					x = asset.Location.Position.X.ToString();
					y = asset.Location.Position.Y.ToString();
					floor = asset.Location.Floor.ToString();
					zone = asset.Location.Zone;
				}
				else
				{
					x = string.Empty;
					y = string.Empty;
					floor = string.Empty;
					zone = string.Empty;
				}

				_event.SetValue(FloorData.XFieldName, x);
				_event.SetValue(FloorData.YFieldName, y);
				_event.SetValue(FloorData.FloorFieldName, floor);
				_event.SetValue(FloorData.ZoneFieldName, zone);

				// Names and values are paired by position: the i-th attribute name gets the
				// asset's i-th attribute, so each asset needs at least as many attributes as there
				// are names.
				for (int i = 0; i < mapContent.FloorData.AssetAttributeNames.Count(); ++i)
				{
					var name = mapContent.FloorData.AssetAttributeNames.ElementAt(i);
					var value = asset.Attributes.ElementAt(i);
					_event.SetValue(name, value);
				}

				events.Add(_event);
			}

			return events;
		}
	}
}
