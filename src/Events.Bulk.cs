/*
 * Network event that refreshes the user's Bulk from the event payload, then returns the base event
 * result.
 */
namespace Bellanor {
    [NetworkEventMetaData]
    public class UpdateBulkEvent : NetworkEvent {
        public UpdateBulkEvent() { }

        public override NetworkEventExecuteResult Execute() {
            Game.instance.user.Bulk.UpdateFrom(data);

            return base.Execute();
        }
    }
}
