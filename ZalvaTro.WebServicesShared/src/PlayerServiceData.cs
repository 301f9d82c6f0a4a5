using System.Runtime.Serialization;

namespace ZalvaTro.WebServicesShared
{
	// Values the player service exchanges that the clients only pass through.

	/// <summary>
	/// One condition of a player search.
	/// </summary>
	[DataContract]
	public class PlayerSearchCriteriaItem
	{
	}

	/// <summary>
	/// File information a player posts about its content.
	/// </summary>
	[DataContract]
	public class PostFileInfoRequest
	{
	}

	/// <summary>
	/// File information the service returns for a player's content.
	/// </summary>
	[DataContract]
	public class ContentFileInfo
	{
	}
}
