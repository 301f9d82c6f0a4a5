using System;

using ContentManager;
using ContentManager.DataModel;

using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;
using RENRORIX.RENRORIXDownload.Deployments;


namespace RENRORIX.RENRORIXDownload {
    /// <summary>
    /// Expands attribute values and asset references into local files, reporting problems through
    /// the event collections.
    /// </summary>
    public interface IExpandingDataHelper {
        IVariableContainer Variables { get; set; }
        IPlayerContext Context { get; }
        ZalvaTro.Download.ITextResolver ItemTextResolver { get; }
        IDataStore DataStore { get; set; }
        Boolean AllowExpandToContent { get; set; }

        /// <summary>
        /// The ticket is passed by reference, so an expansion may replace it.
        /// </summary>
        String ExpandFile(String attrValue, ref IAssetTicket ticket, IMCPSystemEventCollection evtCollection, Boolean streamingCandidate = false);
        String ExpandFile(String attrValue, ref IAssetTicket ticket, out IMCPSystemEventCollection evtCollection, Boolean streamingCandidate = false);
        Boolean ExpandFile(IAssetUrl asset, ref IAssetTicket ticket, IMCPSystemEventCollection evtCollection);
        /// <summary>
        /// updateMilliseconds is the refresh interval used for a dynamic URL.
        /// </summary>
        Boolean ExpandFile(DynamicUrl urlOriginal, Double updateMilliseconds, ref IAssetTicket ticket, IMCPSystemEventCollection evtColl, Boolean streamingCandidate = false);
        CacheDeploymentInfo GetDeploymentInfo();
        Boolean IsContentItem(String path, out String name);
        void UpdatingItem(IVariableContainer vars, IPlayerContext context);

        /// <summary>
        /// Resolve and (optionally) obtain the path of an asset (e.g. audio or video).
        /// </summary>
        /// <param name="evtCollection">Collection in which to add a RENRORIXSystemEvent if an error occurrs.</param>
        /// <param name="asset">IAssetUrl encapsulating details of asset to resolve.</param>
        /// <returns>IAssetUrl of resolved asset, if resolution succeeded; otherwise null.</returns>
        IAssetUrl ResolveUrl(IMCPSystemEventCollection evtCollection, ref IAssetUrl asset);
    }
}
