/*
 * A three-valued enum naming the source application: Service, Player or Monitor.
 */
namespace ZalvaTro.WebServicesShared
{
	public enum LogSourceApplication
		{
			Service,
			Player,
			Monitor
		}
}
