/*
 * Tracks cleanup eligibility for a cached asset from the reference count in its ticket storage,
 * implementing IAssetDemeanor with no update, reset notification or observer tracking.
 * RequestedTicket clears eligibility and marks the asset registered for the deployment; a zero
 * count sets eligibility again, and only FlushCache also signals cleanup.
 */
using Common;


namespace RENRORIX.RENRORIXDownload.Assets
{
	public class DemeanorNative : IAssetDemeanor
	{
		protected CachedAsset _Asset;

		#region Properties
		public bool StoreInCacheMap
		{
			get;
			protected set;
		}

		public bool NotifyOnResetContent
		{
			get
			{
				return false;
			}
		}

		public void ReferenceDecrement()
		{
			// This only sets the flag; unlike FlushCache, it does not call SignalCleanup.
			if (_Asset._TicketAssetStorage.ReferenceCount == 0)
			{
				EligibleForCleanup = true;
			}
		}

		public bool RegisteredThisDeployment
		{
			get;
			protected set;
		}
		#endregion

		#region IAssetDemeanor Members
		public DemeanorNative(CachedAsset asset)
		{
			_Asset = asset;
		}

		public void RequestedTicket()
		{
			RegisteredThisDeployment = true;
			EligibleForCleanup = false;
		}

		public void AssetWasDownloaded() { }

		public bool UpdateRequired()
		{
			return false;
		}

		public bool EligibleForCleanup
		{
			get;
			protected set;
		}

		public bool ReleaseOnItemDestroy
		{
			get
			{
				return false;
			}
		}
		#endregion

		#region IAssetDemeanor Members


		public void FlushCache()
		{
			if (_Asset._TicketAssetStorage.ReferenceCount == 0)
			{
				this.EligibleForCleanup = true;
				_Asset.SignalCleanup();
			}
		}

		public void ForceUpdate() { }

		public void AddObserverReference() { }

		public void RemoveObserverReference() { }

		public void DeploymentReset()
		{
			// Clears only the deployment flag; cleanup eligibility keeps whatever value it had.
			this.RegisteredThisDeployment = false;
		}

		public void ItemReset() { }

		#endregion
	}
}
