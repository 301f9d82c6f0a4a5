using System;

using M = RENRORIX.Contracts;
using CMDM = ContentManager.DataModel;
using ContentManager.Util;

namespace RENRORIX.RENRORIXDownload.Deployments
{
    /// <summary>
    /// Provides a wrapper for deployment information stored in the cache.
    /// </summary>
    public interface ICacheDeploymentInfo
    {
        /// <summary>
        /// Gets or sets the name of the machine that deployed the data.
        /// </summary>
        string DeployMachineName { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DeploymentData"/> object that represents the data to be deployed.
        /// </summary>
        CMDM.DeploymentData DataModel { get; set; }

        /// <summary>
        ///   Gets the <see cref="M.IAssetTicket">translation file's ticket</see> if up-to-date is deployment was deployed.
        /// </summary>
        /// <returns>The <see cref="M.IAssetTicket">translation file's ticket</see> if up-to-date is deployment was deployed otherwise nothing.</returns>
        /// <remarks>
        ///   The translation file is always retrieved firbst due to the size of the file and space consumption in the cache.
        /// </remarks>
        M.IAssetTicket GetTranslationFileTicket();

        /// <summary>
        /// Gets the date and time when the resource was deployed to the cache.
        /// </summary>
        DateTime DeploymentTime { get; }

        /// <summary>
        /// Gets the current state of the state machine as a plain integer. It has no setter, so
        /// callers can read the state through this interface but cannot change it here.
        /// </summary>
        int StateMachineCurrentState { get; }
    }
}
