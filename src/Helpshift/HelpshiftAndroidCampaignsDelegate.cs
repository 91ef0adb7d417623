/*
 * Bridges Helpshift's Android campaigns callback into C#. The proxy implements the named Java
 * interface, and when Java calls didReceiveUnreadMessagesCount, the count is passed unchanged to
 * the C# delegate given to the constructor.
 */
using UnityEngine;
using UnityEngine.Scripting;

namespace Helpshift {
    public class HelpshiftAndroidCampaignsDelegate : AndroidJavaProxy {

        public HelpshiftAndroidCampaignsDelegate(IHelpshiftCampaignsDelegate externalDelegate) :
                    base("com.helpshift.campaigns.HelpshiftCampaignsDelegate") {
            this.externalCampaignsDelegate = externalDelegate;
        }

        IHelpshiftCampaignsDelegate externalCampaignsDelegate;

        /// Callback for number of campaigns with message are unread in foreground.
        public void didReceiveUnreadMessagesCount(int count) {
            externalCampaignsDelegate.didReceiveUnreadMessagesCount(count);
        }
    }
}
