/*
 * Network event whose payload maps slot indexes, written as strings such as "2", to dictionaries;
 * each dictionary is applied to the matching slot. A non-numeric key makes Convert.ToInt64 throw.
 */
using System.Collections.Generic;

namespace Bellanor {
    [NetworkEventMetaData]
    public class UpdateSlotsEvent : NetworkEvent {
        public UpdateSlotsEvent() { }

        public override NetworkEventExecuteResult Execute() {
            foreach (string key in data.Keys) {
                Slot slot = Game.instance.user.FindSlotByIndex(System.Convert.ToInt64(key));
                slot.UpdateFrom(data[key] as Dictionary<string, object>);
            }

            return base.Execute();
        }
    }
}
