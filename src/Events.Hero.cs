/*
 * Network event carrying the outcome of unlinking an account. Execute copies all five platform
 * identifiers from the event onto the user, so every stored id is overwritten, not only the one
 * that was unlinked. It then returns the base result.
 */
namespace Bellanor {
    [NetworkEventMetaData]
    public class UnLinkAccountResultEvent : NetworkEvent {
        [NetworkEventAttributeAlias("error")]
        public string error;

        [NetworkEventAttributeAlias("result")]
        public string result;

        [NetworkEventAttributeAlias("facebookId")]
        public string facebookId;

        [NetworkEventAttributeAlias("deviceId")]
        public string deviceId;

        [NetworkEventAttributeAlias("gamecenterId")]
        public string gamecenterId;

        [NetworkEventAttributeAlias("steamId")]
        public string steamId;

        [NetworkEventAttributeAlias("googleplayId")]

        public string googleplayId;

        public UnLinkAccountResultEvent() { }

        public override NetworkEventExecuteResult Execute() {
            Game.instance.user.FacebookId = facebookId;
            Game.instance.user.DeviceId = deviceId;
            Game.instance.user.GameCenterId = gamecenterId;
            Game.instance.user.SteamId = steamId;
            Game.instance.user.GooglePlayId = googleplayId;

            return base.Execute();
        }
    }
}
