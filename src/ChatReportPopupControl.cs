/*
 * A popup for reporting the sender of a chat broadcast for harassment, name or spam. Each button
 * maps to an offenceIds value and goes through OnReport, which always shows the sent message but
 * sends ReportPlayer only for a sender not yet in the chat's reportedPlayers, then closes the
 * popup. On destruction it fires onClose with whether this popup sent a report.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor {
    public class ChatReportPopupControl : Control {
        public TextMeshProUGUI topTitle;
        public ButtonController reportHarassmentButton;
        public ButtonController reportNameButton;
        public ButtonController reportSpamButton;
        public ButtonController exitButton;

        /// <summary>
        /// True only if this popup actually sent a report; reporting an already reported sender
        /// leaves it false.
        /// </summary>
        private bool _reported;

        /// <summary>
        /// The members' numeric values 0, 1 and 2 are sent as offenseId, so reordering them changes
        /// what is reported.
        /// </summary>
        public enum offenceIds {
            Harass,
            Name,
            Spam
        };


        public Chat.Broadcast broadcast { get; set; }

        public Action<bool> onClose { get; set; }

        protected override void Start() {
            base.Start();
            topTitle.text = Game.instance.text.GetText("report_title");
            reportSpamButton.text = Game.instance.text.GetText("report_spam");
            reportHarassmentButton.text = Game.instance.text.GetText("report_harass");
            reportNameButton.text = Game.instance.text.GetText("report_name");

            reportSpamButton.onClick.AddListener(OnSpam);
            reportHarassmentButton.onClick.AddListener(OnHarass);
            reportNameButton.onClick.AddListener(OnName);
            exitButton.onClick.AddListener(OnExit);
        }

        protected override void OnDestroy() {
            reportSpamButton.onClick.RemoveListener(OnSpam);
            reportHarassmentButton.onClick.RemoveListener(OnHarass);
            reportNameButton.onClick.RemoveListener(OnName);
            exitButton.onClick.RemoveListener(OnExit);

            // onClose fires on destruction rather than in OnExit, so it also runs when the popup
            // is removed by other means.
            Utils.Fire(onClose, _reported);
            base.OnDestroy();
        }

        private void OnHarass() {
            OnReport(offenceIds.Harass);
        }

        private void OnName() {
            OnReport(offenceIds.Name);
        }

        private void OnSpam() {
            OnReport(offenceIds.Spam);
        }

        private void OnReport(offenceIds offenceId) {
            Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("info_report_sent"), InfoPanel.MessageType.Info);

            // The sender is recorded in the shared dictionary before sending, so a later report of
            // the same player from any popup is not sent again.
            if (!Game.instance.chat.reportedPlayers.ContainsKey(broadcast.senderId)) {
                _reported = true;
                Game.instance.chat.reportedPlayers.Add(broadcast.senderId, 0);
                // The crc is computed over the same broadcast text that is sent as description.
                Game.instance.ServerSend(
                    "command", "ReportPlayer",
                    "playerId", broadcast.senderId,
                    "offenseId", (int)offenceId,
                    "description", broadcast.text,
                    "bTime", broadcast.time,
                    "crc", Utils.GenerateCrc(broadcast.text));
            }
            OnExit();
        }

        void OnExit() {
            WindowManager.instance.RemovePopupWindow(this);
        }
    }
}
