/*
 * Contract for a channel subscription: its index, reference and group ids, the names of its start
 * and group-done events, and a data helper.
 */
using RENRORIX.RENRORIXDownload;
using ContentManager.DataModel;
namespace AlvoNo.Channels
{
	public interface IRenrorixChannelSubscription
	{
		Subscription Subscription { get; set; }
		int SubscriptionIndex { get; set; }
		string ChannelReferenceId { get; set; }
		string StartPlayingChannelEventName { get; set; }
		string ChannelGroupId { get; set; }
		string ChannelGroupDoneEventName { get; set; }
		IExpandingDataHelper DataHelper { get; set; }
	}
}
