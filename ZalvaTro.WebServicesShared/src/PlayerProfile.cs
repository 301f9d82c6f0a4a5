using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZalvaTro.WebServicesShared
{
	/// <summary>
	/// A player as the player service registers it. The server assigns PublicId; each device
	/// profile names the deployment that profile plays.
	/// </summary>
	[DataContract]
	public class PlayerProfile
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public Guid PublicId { get; set; }

		[DataMember]
		public List<ProfileData> DeviceProfiles { get; set; }

		[DataMember]
		public int PlayerPlatformId { get; set; }
	}

	[DataContract]
	public class ProfileData
	{
		[DataMember]
		public string ProfileName { get; set; }

		[DataMember]
		public string DeploymentId { get; set; }
	}
}
