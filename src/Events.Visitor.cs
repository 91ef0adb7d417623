/*
 * Network event for a visitor leaving. The visitor at the given index is reset only when it still
 * has a Uid, so an already empty visitor is left alone; the base result is then returned.
 */
using UnityEngine;

namespace Bellanor {
    [NetworkEventMetaData]
    public class VisitorLeaveEvent : NetworkEvent {
        [NetworkEventAttributeAlias("index")]
        public long index;

        public VisitorLeaveEvent() { }

        public override NetworkEventExecuteResult Execute() {
            Visitor visitor = Game.instance.user.FindVisitorByIndex(index);

            if (visitor.Uid != null) {
                visitor.Reset();
            }

            return base.Execute();
        }
    }
}
