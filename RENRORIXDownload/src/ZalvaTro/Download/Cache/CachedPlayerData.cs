/*
 * Records the UTC creation time of an item and a usage counter that callers increment; Age is
 * measured against the current UTC time.
 */
using System;

namespace ZalvaTro.Download.Cache
{
	public class CachedPlayerData
	{
		DateTime _whenCreated = DateTime.UtcNow;
		Int32 _usageCount;

		public DateTime WhenCreated
		{
			get { return _whenCreated; }
		}

		public TimeSpan Age
		{
			get { return DateTime.UtcNow - WhenCreated; }
		}

		public Int32 UsageCount
		{
			get { return _usageCount; }
		}

		public void IncrementUsageCount()
		{
			_usageCount++;
		}
	}
}
