using System;
using System.IO;
using System.Linq;
using CommonShared;
using Common.Engine;
using log4net;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Constants;

namespace RENRORIX.Engine
{
    /// <summary>
    /// Holds the player's configuration for the session. Menus and plug-ins edit working copies and
    /// move what they changed into SystemConfigMain, which is then saved to the configuration file.
    /// Whether something changed is told by the hash of the serialized configuration (the volume
    /// is not part of it).
    /// </summary>
    public class SystemConfigHandler : ISystemConfigHandler
    {
        /// <summary>
        /// Raised through the event system after a save that changed the configuration.
        /// </summary>
        public const string ConfigUpdatedEventName = DataDictionary.SystemConfigUpdateEvent;

        private readonly object _Lock = new object();
        private readonly IDataStore _DataStore;
        private readonly IMCPSystemEventNotify _EventNotify;
        private readonly ILog _Log;
        private string _SavedHash;

        public SystemConfigHandler(SystemConfig systemConfig, IDataStore dataStore, IMCPSystemEventNotify eventNotify, ILog log)
        {
            SystemConfigMain = systemConfig;
            _DataStore = dataStore;
            _EventNotify = eventNotify;
            _Log = log;
            _SavedHash = systemConfig.GetSystemConfigHash();
        }

        /// <summary>
        /// The configuration the player runs with.
        /// </summary>
        public SystemConfig SystemConfigMain { get; }

        /// <summary>
        /// A separate copy of SystemConfigMain, made by serializing it and reading it back. The
        /// script list, which is not serialized, is shared.
        /// </summary>
        public ISystemConfig GetNewWorkingCopy()
        {
            lock (_Lock)
            {
                byte[] configBytes;
                using (MemoryStream stream = new MemoryStream())
                {
                    SystemConfigMain.Save(stream);
                    configBytes = stream.ToArray();
                }

                SystemConfig copy = MiscUtilityFunctions.GetClass<SystemConfig>(configBytes, _Log) ?? new SystemConfig();
                copy.Scripts = SystemConfigMain.Scripts;
                copy.StartupScriptIntro = SystemConfigMain.StartupScriptIntro;
                return copy;
            }
        }

        /// <summary>
        /// True when the given hash differs from that of SystemConfigMain, that is when the
        /// configuration it was taken from holds changes not in SystemConfigMain.
        /// </summary>
        public bool CheckForChange(string hashCurrent)
        {
            lock (_Lock)
            {
                return !string.Equals(hashCurrent, SystemConfigMain.GetSystemConfigHash(), StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Writes SystemConfigMain to its file. When its hash differs from the one last saved,
        /// ConfigUpdatedEventName is raised.
        /// </summary>
        public void SaveAndNotifyChanges()
        {
            bool changed;
            lock (_Lock)
            {
                string hash = SystemConfigMain.GetSystemConfigHash();
                SystemConfigMain.Save();
                changed = !string.Equals(hash, _SavedHash, StringComparison.Ordinal);
                _SavedHash = hash;
            }

            if (changed)
            {
                _EventNotify?.TriggerEvent(ConfigUpdatedEventName);
            }
        }

        /// <summary>
        /// Takes the deployment list and the deployment status icon setting from the given
        /// configuration into SystemConfigMain. The deployments are copied, not shared.
        /// </summary>
        public void UpdateDeploymentData(SystemConfig fromSystemConfig)
        {
            if (fromSystemConfig == null)
            {
                return;
            }

            lock (_Lock)
            {
                SystemConfigMain.CachedDeploymentData = fromSystemConfig.CachedDeploymentData
                    .Select(deployment =>
                    {
                        DeploymentDataConfig copy = new DeploymentDataConfig();
                        copy.SetData(deployment);
                        return copy;
                    }).ToList();
                SystemConfigMain.DeploymentStatusIconEnabled = fromSystemConfig.DeploymentStatusIconEnabled;
            }
        }

        /// <summary>
        /// Puts the active deployment of SystemConfigMain into the data store entry the deployment
        /// state machine reads and raises the redeploy event, so the deployment is fetched again.
        /// </summary>
        public void RedeployActiveDeployment()
        {
            DeploymentDataConfig activeDeployment;
            lock (_Lock)
            {
                activeDeployment = SystemConfigMain.CachedDeploymentData?.Find(deployment => deployment.Active);
            }

            if (activeDeployment == null || _DataStore == null)
            {
                _Log?.Warn("RedeployActiveDeployment: there is no active deployment to deploy.");
                return;
            }

            try
            {
                DeploymentConfigHelper.GetDeploymentUrlAndCensoredUrl(activeDeployment, out string url, out string censoredUrl, out string deploymentName);
                DeploymentConfigHelper.SetDeploymentUrl(_DataStore, url);
                DeploymentConfigHelper.SetDeploymentUrlCensored(_DataStore, censoredUrl);
                DeploymentConfigHelper.SetDeploymentName(_DataStore, deploymentName);
                DeploymentConfigHelper.SetDeploymentUser(_DataStore, activeDeployment.User);
                DeploymentConfigHelper.SetDeploymentPassword(_DataStore, activeDeployment.Password);
                DeploymentConfigHelper.SetUpdateInterval(_DataStore, activeDeployment.UpdateIntervalStr);
                DeploymentConfigHelper.SetRetrievalServerZalvatroServices(_DataStore, activeDeployment.IsZalvatroService);
                DeploymentConfigHelper.SetDeploymentAdditionalParameters(_DataStore, activeDeployment.AdditionalParameters != null && activeDeployment.AdditionalParameters.Count > 0);
                DeploymentConfigHelper.SetDeploymentResourceServer(_DataStore, activeDeployment);
            }
            catch (Exception ex)
            {
                _Log?.Error("RedeployActiveDeployment: could not store the active deployment.", ex);
                return;
            }

            _EventNotify?.TriggerEvent(DataDictionary.RedeployEventTrigger);
        }

        /// <summary>
        /// True when the given configuration matches SystemConfigMain in everything but the
        /// deployment list.
        /// </summary>
        public bool CompareConfigsWithoutDeploymentList(byte[] systemConfigBytes)
        {
            SystemConfig other = MiscUtilityFunctions.GetClass<SystemConfig>(systemConfigBytes, _Log);
            if (other == null)
            {
                return false;
            }

            lock (_Lock)
            {
                other.CachedDeploymentData = SystemConfigMain.CachedDeploymentData;
                return string.Equals(other.GetSystemConfigHash(), SystemConfigMain.GetSystemConfigHash(), StringComparison.Ordinal);
            }
        }
    }
}
