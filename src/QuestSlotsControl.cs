/*
 * Builds the row of quest slot controls from the user's quest list and adds slots as quests
 * unlock, so the slots shown are the unlocked quests plus one locked slot used for unlocking.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class QuestSlotsControl : Control
    {
        public QuestSlotControl questSlotPrefab;
        public RectTransform content;

        protected override void Start()
        {
            base.Start();
            for (var index = 0; index < Game.instance.user.Quests.Count; ++index)
            {
                var _quest = Game.instance.user.Quests[index];
                QuestSlotControl qsc = Control.Clone(questSlotPrefab);
                qsc.data = _quest;
                qsc.SetParent(content);
                qsc.gameObject.name = "QuestSlotControl" + index;

                // The locked quest still gets its slot before the break, so only the first locked
                // quest is shown.
                if (_quest.Locked)
                    break;
            }
            Game.instance.user.Quests.onChildChange += OnQuestsUpdate;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Game.instance.user.Quests.onChildChange -= OnQuestsUpdate;
        }

        private void OnQuestsUpdate(object sender, CallbackArg e)
        {
            var count = Game.instance.user.Quests.Count(x => !x.Locked);
            // With two unlocked quests and three slots, unlocking one makes count 3, so the loop
            // adds slot 3 for the next quest. The loop never goes past the end of the quest list.
            if (count >= content.childCount)
            {
                for (var j = content.childCount; j < count + 1 && j < Game.instance.user.Quests.Count; j++)
                {
                    var _quest = Game.instance.user.Quests[j];
                    QuestSlotControl qsc = Control.Clone(questSlotPrefab);
                    qsc.gameObject.name = "QuestSlotControl" + j;
                    qsc.data = _quest;
                    qsc.SetParent(content);
                }
            }
        }
    }
}
