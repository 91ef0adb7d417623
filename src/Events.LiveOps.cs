/*
 * Network event that refreshes the user's live-ops data from the event payload, then returns the
 * base event result.
 */
namespace Bellanor {
    [NetworkEventMetaData]
    public class UpdateLiveOps : NetworkEvent {
        public UpdateLiveOps() { }

        public override NetworkEventExecuteResult Execute() {
            Game.instance.user.LiveOps.UpdateFrom(data);

            return base.Execute();
        }
    }
}
