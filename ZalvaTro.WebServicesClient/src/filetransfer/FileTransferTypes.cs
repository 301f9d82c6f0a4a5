using System;

namespace ZalvaTro.WebServicesClient.filetransfer
{
	/// <summary>
	/// Server folder that a remote path is relative to: the content folder (deployments and
	/// content) or the upload folder.
	/// </summary>
	public enum DirectoryChoice
	{
		ZalvatroUdt,
		Upload
	}

	/// <summary>
	/// One entry of a server folder listing.
	/// </summary>
	public class WebFileInfo
	{
		public string Name { get; set; }

		public string LongName { get; set; }

		public DateTime LastModifiedTime { get; set; }

		public bool IsDirectory { get; set; }
	}

	/// <summary>
	/// Sign-in sent in the header of every request: either company, user name and password, or
	/// an access token alone. Unset values are left out of the header.
	/// </summary>
	public class ZalvatroCredentials
	{
		public string Company { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public string AuthToken { get; set; }
	}
}
