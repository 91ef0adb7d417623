// Stands in for the Helpshift support SDK's delegate interfaces (the only Helpshift types the code
// names): the SDK calls them back; here no SDK runs, so nothing calls them.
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
