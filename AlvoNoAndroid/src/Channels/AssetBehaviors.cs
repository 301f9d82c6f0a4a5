using System;

namespace AlvoNo.Channels
{
	/// <summary>
	/// How the asset manager treats a channel file. The values line up with DeploymentBehavior:
	/// DO_KEEPUPDATED alone is CopySource (fetched once and kept), with FORCE_UPDATES it is
	/// DownloadSource (fetched again every update interval).
	/// </summary>
	[Flags]
	public enum AssetBehaviors
	{
		DO_KEEPUPDATED = 1,
		FORCE_UPDATES = 2
	}
}
