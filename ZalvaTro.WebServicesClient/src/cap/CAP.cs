namespace ZalvaTro.WebServicesClient.cap
{
	/// <summary>
	/// Client of the content server's CAP service; it only holds the service address.
	/// </summary>
	public class CAP
	{
		public string Url { get; set; }
	}
}
