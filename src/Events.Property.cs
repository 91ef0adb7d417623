/*
 * Network event that marks one slot, quest or trade as premium, chosen by kind and index, and logs
 * the unlock to analytics.
 */
namespace Bellanor {
    [NetworkEventMetaData]
    public class UnlockPremiumSlotEvent : NetworkEvent {
        [NetworkEventAttributeAlias("index")]
        public long index;

        [NetworkEventAttributeAlias("kind")]
        public string kind;

        public UnlockPremiumSlotEvent() { }

        public override NetworkEventExecuteResult Execute() {
            if (kind == "slots") {
                Game.instance.user.FindSlotByIndex(index).Premium.Set(true);
            } else if (kind == "quests") {
                Game.instance.user.FindQuestByIndex(index).Premium.Set(true);
            } else if (kind == "trades") {
                // Unlocking a trade also zeroes its cooldown and sets its local completion time to
                // -1; the other kinds change only the premium flag.
                Trade trade = Game.instance.user.findTradeByIndex(index);
                trade.Premium.Set(true);
                trade.Cooldown.Set(0);
                trade.CooldownLocalCompleteAt.Set(-1);
            }

            // The index is padded to two digits, so kind trades with index 3 logs
            // SlotPremium:trades:03. An unmatched kind still logs.
            Analytics.LogEvent(string.Format("SlotPremium:{0}:{1}", kind, index.ToString("00")));

            // Returns Stop rather than the base result.
            return NetworkEventExecuteResult.Stop;
        }
    }
}
