/*
 * Keeps a channel table parsed from JSON and uses it to split the playlist subscriptions:
 * GetPlaylistSubscriptions returns those no table row names, and GetRegionSubscriptions returns
 * those named by rows for one template and region. ParseTable fills the table. Both lookups read
 * Table and PlayListSubscriptions as they stand at the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using JSONSharp;
using JSONSharp.Collections;
using JSONSharp.Values;

namespace RENRORIX.RENRORIXDownload
{
	public class TranslateSubscription
	{
		internal List<SubscriptionRow> Table = new List<SubscriptionRow>();

		public IEnumerable<Subscription> PlayListSubscriptions;

		/// <summary>
		/// Expects a JSON array of objects, and items that are not objects are skipped. A null or
		/// empty string leaves the current table as it is.
		/// </summary>
		public void ParseTable(string tableString)
		{
			try
			{
				if (!string.IsNullOrEmpty(tableString))
				{
					Table = new List<SubscriptionRow>();
					if ((JSONUtil.Parse(tableString) as JSONArrayCollection) is JSONArrayCollection jSONArrayCollection)
					{
						foreach (object item in jSONArrayCollection)
						{
							if (item is JSONObjectCollection jSONObjectCollection)
							{
								SubscriptionRow item2 = new SubscriptionRow
								{
									Template = ((JSONStringValue)jSONObjectCollection.Get("Template")).Value,
									Region = ((JSONStringValue)jSONObjectCollection.Get("Region"))?.Value,
									Channel = ((JSONStringValue)jSONObjectCollection.Get("Channel"))?.Value
								};
								Table.Add(item2);
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// Any failure discards every row read so far, so the table is all or nothing. One
				// such failure is a Template value that is not a string, which fails the cast.
				Table = new List<SubscriptionRow>();
			}
		}

		public IEnumerable<Subscription> GetPlaylistSubscriptions()
		{
			Subscription[] playlistSubscriptions = PlayListSubscriptions as Subscription[] ?? PlayListSubscriptions?.ToArray();
			if (Table == null || !Table.Any() || playlistSubscriptions == null || !playlistSubscriptions.Any())
			{
				return playlistSubscriptions;
			}
			// Compares each subscription's DeploymentId with every row's Channel, ignoring case,
			// so a row "abc" removes a subscription "ABC". The query is lazy and sees Table as it
			// is when enumerated.
			return playlistSubscriptions.Where((Subscription s) => !Table.Any((SubscriptionRow r) => string.Equals(r.Channel, s.DeploymentId, StringComparison.OrdinalIgnoreCase)));
		}

		public IEnumerable<Subscription> GetRegionSubscriptions(string templateName, string regionName)
		{
			Subscription[] playlistSubscriptions = PlayListSubscriptions as Subscription[] ?? PlayListSubscriptions?.ToArray();
			if (Table == null || !Table.Any() || playlistSubscriptions == null || !playlistSubscriptions.Any())
			{
				// With no table or no subscriptions this returns null, where
				// GetPlaylistSubscriptions returns the unfiltered subscriptions.
				return null;
			}
			IEnumerable<SubscriptionRow> entriesForRegion = Table.Where((SubscriptionRow r) => templateName.Equals(r.Template, StringComparison.OrdinalIgnoreCase) && regionName.Equals(r.Region, StringComparison.OrdinalIgnoreCase));
			// entriesForRegion is lazy, so the template and region filter runs again for each
			// subscription tested.
			return playlistSubscriptions.Where((Subscription s) => entriesForRegion.Any((SubscriptionRow e) => string.Equals(e.Channel, s.DeploymentId, StringComparison.OrdinalIgnoreCase)));
		}

		internal class SubscriptionRow
		{
			public string Template;

			public string Region;

			public string Channel;
		}
	}
}
