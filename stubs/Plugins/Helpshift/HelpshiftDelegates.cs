// Stands in for the Helpshift support SDK's delegate interfaces, which the SDK calls back; here no SDK
// runs, so nothing calls them (the campaigns one keeps the member the code forwards to).
namespace Helpshift
{
	public interface IHelpshiftCampaignsDelegate
	{
		void didReceiveUnreadMessagesCount(int count);
	}

	public interface IHelpshiftInboxPushNotificationDelegate
	{
	}
}
