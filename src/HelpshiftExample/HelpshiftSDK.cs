/*
 * Sample delegates for Helpshift inbox push-notification clicks and campaign unread counts; each
 * one only writes the value it receives to the Unity log.
 */
namespace HelpshiftExample
{
    using UnityEngine;
    using Helpshift;

    public class InboxPushNotificationDelegate : IHelpshiftInboxPushNotificationDelegate 
    {
        public void OnInboxMessagePushNotificationClicked(string messageIdentifier) {
            Debug.Log("OnInboxMessagePushNotificationClicked : " + messageIdentifier);
        }
    }

    public class CampaignsDelegate : IHelpshiftCampaignsDelegate 
    {
        public void didReceiveUnreadMessagesCount(int count) {
            Debug.Log("Campaigns : didReceiveUnreadMessagesCount : " + count);
        }
    }
}
