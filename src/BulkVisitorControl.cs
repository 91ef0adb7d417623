/*
 * Shows a visiting bulk order's three rewards and three requirements and lets the player accept it
 * now or put it off. data is the Bulk itself, and OnUpdateUI copies the first three entries of its
 * rewards and requirements into the fixed item controls, so both arrays must hold at least three
 * entries. Both buttons set the local state to Wait at once; accepting sends VisitorBulk, while
 * deferring sets isLater and sends CompleteBulk with retry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor {
    public class BulkVisitorControl : ObjectControl {
        public TextMeshProUGUI rewardTitle;
        public BulkItemControl[] rewards;
        public TextMeshProUGUI objectivesTitle;
        public BulkItemControl[] objectives;

        public ButtonController okButton;
        public ButtonController laterButton;

        /// <summary>
        /// Set to true only by OnLater; nothing in this class resets it.
        /// </summary>
        public bool isLater { get; set; }

        private Bulk bulk {
            get { return data as Bulk; }
        }

        protected override void Start() {
            base.Start();
            okButton.onClick.AddListener(OnOk);
            laterButton.onClick.AddListener(OnLater);
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            okButton.onClick.RemoveListener(OnOk);
            laterButton.onClick.RemoveListener(OnLater);
        }

        protected override void OnUpdateUI() {
            if (data != null) {
                okButton.text = Game.instance.text.GetText("ok");
                laterButton.text = Game.instance.text.GetText("bulk_later");

                rewardTitle.text = Game.instance.text.GetText("bulk_rewards");
                rewards[0].data = bulk.data.rewards[0];
                rewards[1].data = bulk.data.rewards[1];
                rewards[2].data = bulk.data.rewards[2];

                objectivesTitle.text = Game.instance.text.GetText("bulk_objectives");
                objectives[0].data = bulk.data.requirements[0];
                objectives[1].data = bulk.data.requirements[1];
                objectives[2].data = bulk.data.requirements[2];
            }
        }

        private void OnOk() {
            Game.instance.soundManager.PlayMusicWithPriority(eMusicId.eMusic_StartQuest, eMusicPriority.high);
            Game.instance.ServerSend("command", "VisitorBulk");
            // The state changes locally right away, without waiting for a server reply.
            bulk.state.Set((long)Bulk.State.Wait);
        }

        private void OnLater() {
            isLater = true;
            bulk.state.Set((long)Bulk.State.Wait);
            Game.instance.ServerSend("command", "CompleteBulk", "retry", true);
        }
    }
}
