/*
 * A Dsm subclass for one deployment reached through a given URL, with a numeric id that keeps each
 * child's saved file apart. DeploymentStateFactory creates one of these for each distinct
 * DynamicUrlString and matches later requests by that string. GetDeploymentUrl also computes the
 * censored path that LogDeploymentInfo returns, so log text is null until it has run.
 * LoadParameters points the translation file at subDeploy{id}.xml inside the script cache folder.
 */
using System;
using System.IO;
using RENRORIX.Contracts;
using ContentManager.Util;

namespace RENRORIX.RENRORIXDownload.Deployments
{
	public class ChildDeploymentStateMachine : Dsm
	{
		protected IAssetUrl _DeploymentUrl;
		private string _CensoredUrlPath;
		protected int _ChildId;

		/// <summary>
		/// CTOR
		/// </summary>
		/// <param name="url">deployment URL</param>
		/// <param name="id">ID to distinguish saved deployments</param>
		public ChildDeploymentStateMachine(IMCPServiceContainer globalServiceContainer, IAssetUrl url, int id) : base(globalServiceContainer)
		{
			_DeploymentUrl = url;
			// Copied so DeploymentStateFactory.FindDeployment can match children by URL string; a
			// null url leaves it null.
			DynamicUrlString = _DeploymentUrl?.DynamicUrlString;
			_ChildId = id;
		}

		protected override string LogDeploymentInfo
		{
			get { return _CensoredUrlPath; }
		}

		protected override void SetThreadName(System.Threading.Thread thread)
		{
			if (thread.Name == null)
			{
				// Only names an unnamed thread, leaving any existing name untouched.
				thread.Name =
					string.Format("Child Deployment State Machine Thread {0}", _DeploymentInstance);
			}
		}

		protected override void ConfigureCheckDeployParamsEvent()
		{
			ConfigureSysEvent("ReDeploymentEventTrigger", out _CheckDeploymentEvent);
		}

		protected override IAssetUrl GetDeploymentUrl()
		{
			// Computed here, so LogDeploymentInfo stays null until the base class asks for the
			// URL.
			_CensoredUrlPath = CreateCensoredPath(_DeploymentUrl);
			return _DeploymentUrl;
		}


		protected override bool LoadParameters()
		{
			UpdateSaveLocation();

			return false;
		}

		private bool UpdateSaveLocation()
		{
			bool saveChanged = false;
			string saveFilename = string.Empty;
			if (String.IsNullOrEmpty(saveFilename))
			{
				IO.EnsureDirectoryExists(AssetManager.ScriptCacheFolder);
				// For example, id 3 gives "subDeploy3.xml" in ScriptCacheFolder, whose directory
				// is created first if needed.
				saveFilename = Path.Combine(AssetManager.ScriptCacheFolder, string.Format("subDeploy{0}.xml", _ChildId));
			}

			// The path is reassigned only when it differs, so a second call with the same id
			// reports no change.
			if (string.Compare(saveFilename, _TranslationFile, StringComparison.InvariantCulture) != 0)
			{
				_TranslationFile = saveFilename;
				saveChanged = true;
			}

			return saveChanged;
		}
	}
}
