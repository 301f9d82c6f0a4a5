using System;
using System.Collections.Generic;
using System.Linq;
using RENRORIX.Contracts;
using ContentManager.Util;

namespace RENRORIX.RENRORIXDownload.Deployments
{
	/// <summary>
	/// This class is responsible for dishing out the cached Deployments to callers.
	/// </summary>
	public class DeploymentStateFactory
	{
		public static IMCPServiceContainer SGlobalServiceContainer { get; set; }

		protected static object _LockObject = new Object();

		/// <summary>
		/// Every list and the id counter are guarded by _LockObject, so all public entry points
		/// take that lock.
		/// </summary>
		protected static List<MainDeploymentStateMachine> _MainStateMachineList = new List<MainDeploymentStateMachine>();

		protected static List<ChildDeploymentStateMachine> _StateMachineChildList = new List<ChildDeploymentStateMachine>();

		protected static int _ChildDeploymentId = 1;

		/// <summary>
		/// Any running main machines are stopped before a single new one is started, so at most one
		/// main machine runs at a time.
		/// </summary>
		public static void Start()
		{
			lock (_LockObject)
			{
				StopMainDeployments();

				MainDeploymentStateMachine dsm = new MainDeploymentStateMachine(SGlobalServiceContainer);

				dsm.Start();

				_MainStateMachineList.Add(dsm);
			}
		}

		public static void Stop()
		{
			lock(_LockObject)
			{
				StopMainDeployments();

				StopAllChildDeployments();
			}
		}

		private static void StopMainDeployments()
		{
			// Cleanup any DSMs--no need to keep them all we have the play deployment event
			foreach (var machine in _MainStateMachineList.ToArray().Reverse())
			{
				machine.Stop();
			}

			_MainStateMachineList.Clear();
		}

		/// <summary>
		/// Each child is stopped in reverse order of creation. A failure in one child is swallowed
		/// so the rest still get stopped.
		/// </summary>
		private static void StopAllChildDeployments()
		{
			// Cleanup any DSMs--no need to keep them all we have the play deployment event
			foreach (var machine in _StateMachineChildList.ToArray().Reverse())
			{
				try
				{
					machine.Stop();

					machine.Dispose();
				}
				catch (Exception)
				{
				}
			}

			_StateMachineChildList.Clear();

			// Reset the index, better to provide a clean number count each run.
			_ChildDeploymentId = 1;
		}

		/// <summary>
		/// This method will return the correct deployment based on the path.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static ICacheDeploymentInfo GetDeploymentInfo(IAssetUrl url)
		{
			lock (_LockObject)
			{
				CacheDeploymentInfo temp = FindDeployment(url);
				if (null == temp)
				{
					ChildDeploymentStateMachine dsm = new ChildDeploymentStateMachine(SGlobalServiceContainer, url, _ChildDeploymentId++);
					temp = dsm.GetCachedInfo();
					_StateMachineChildList.Add(dsm);
					dsm.Start();
				}
				return temp;
			}
		}

		/// <summary>
		/// Find the DSM in the Deployment state machine list.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private static CacheDeploymentInfo FindDeployment(IAssetUrl url)
		{
			// A null url, or one with a null DynamicUrlString, throws here when children exist.
			// Matching is exact and case-sensitive.
			string urlString = url.DynamicUrlString;

			if (_StateMachineChildList.Any())
			{
				IEnumerable<ChildDeploymentStateMachine> found = _StateMachineChildList.Where(
					child => urlString.Equals(child.DynamicUrlString));
				ChildDeploymentStateMachine[] array = found as ChildDeploymentStateMachine[] ?? found.ToArray();
				if (array.Any())
				{
					return array[0].GetCachedInfo();
				}
			}

			return null;
		}

		public static void ReleaseDeploymentInfo(ICacheDeploymentInfo info)
		{
		}

		/// <summary>
		/// Children are all dropped when the main deployment changes, and get recreated on the next
		/// GetDeploymentInfo call.
		/// </summary>
		public static void MainDeploymentUpdated()
		{
			lock (_LockObject)
			{
				// Stop any children
				StopAllChildDeployments();
			}
		}

	}
}
