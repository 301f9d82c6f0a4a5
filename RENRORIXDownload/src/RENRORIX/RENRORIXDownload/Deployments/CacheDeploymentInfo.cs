/*
 * Holds the cached state of one deployment for callers. It keeps only a weak reference to its Dsm,
 * so the machine can be collected while callers still hold this info. Translation data lives in an
 * in-memory AssetStorage. Store and event names are built by prefixing DeployMachineName.
 * DeploymentTime starts at construction in UTC and is moved forward by DeploymentTimeChanged.
 */
using System;
using ContentManager.DataModel;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload.Deployments
{
	/// <summary>
	/// Wraps a DSM
	/// </summary>
	public class CacheDeploymentInfo : ICacheDeploymentInfo
	{
		#region Interface Members

		public String DeployMachineName { get; set; }

		/// <summary>
		/// Deployment Data
		/// </summary>
		public DeploymentData DataModel { get; set; }

		public AssetStorage TranslationStorage { get; }

		public int StateMachineCurrentState { get; set; }
		#endregion

		/// <summary>
		/// A weak reference, so this info does not keep the Dsm alive; once it is collected,
		/// GetTranslationFileTicket returns null.
		/// </summary>
		protected WeakReference<Dsm> _DeploymentStateMachine;

		protected DateTime _DeploymentTime;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="deploymentStateMachine">Cached Deployment StateMachine</param>
		public CacheDeploymentInfo(Dsm deploymentStateMachine)
		{
			_DeploymentStateMachine = new WeakReference<Dsm>(deploymentStateMachine);

			TranslationStorage = new AssetStorage(AssetStorageMedium.Memory);
			_DeploymentTime = DateTime.UtcNow;
		}

		public DateTime DeploymentTime
		{
			get { return _DeploymentTime; }
		}

		/// <summary>
		/// Returns a ticket to the Translation File
		/// </summary>
		public IAssetTicket GetTranslationFileTicket()
		{
			Dsm dsm = null;
			// TryGetTarget leaves dsm null when the target is gone, and the null-conditional call
			// below then yields null instead of throwing.
			_DeploymentStateMachine?.TryGetTarget(out dsm);
			return dsm?.CreateTranslationTicket();
		}

		public string GetDataStoreName()
		{
			// For example, DeployMachineName "Main" gives "DSMCacheDeployment_Main". A null or
			// empty name gives null here and in the two event-name methods below.
			if(!String.IsNullOrEmpty(DeployMachineName))
			{
				return "DSMCacheDeployment_" + DeployMachineName;
			}
			return null;
		}

		public string GetDataModelEvent()
		{
			if (!String.IsNullOrEmpty(DeployMachineName))
			{
				return "DSMDataModel_" + DeployMachineName;
			}
			return null;
		}

		public string GetTranslationEvent()
		{
			if (!String.IsNullOrEmpty(DeployMachineName))
			{
				return "DSMTranslation_" + DeployMachineName;
			}
			return null;
		}

		/// <summary>
		/// Resets to the current UTC time, so DeploymentTime reflects the latest change rather than
		/// construction.
		/// </summary>
		public void DeploymentTimeChanged()
		{
			_DeploymentTime = DateTime.UtcNow;
		}
	}
}
