/*
 * Shows one chat message row: the sender's name with mayor marking, the message, the local time
 * and online status. The row also has an options panel to visit, invite or report the sender. The
 * static current field points to the row whose panel was opened last, so selecting another row
 * closes it. Button listeners are added in Start and removed in OnDestroy. Invite and report both
 * open a confirm popup first, and that popup is removed whatever the answer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;
using System.Linq;
using TMPro;
using Bellanor;

namespace Bellanor {
	public class ChatPlayerControl : ObjectControl {
		/// <summary>
		/// Shared by all rows and hides the base class's current. It lets OnSelection close the
		/// panel of the row selected before.
		/// </summary>
		public static new ChatPlayerControl current;

		public Image statusImage;
		public Sprite onlineSprite;
		public Sprite offlineSprite;
		public TextMeshProUGUI playerName;
		public TextMeshProUGUI text;
		public TextMeshProUGUI timestamp;
		public Material normalPlayer;
		public Material mayorPlayer;
		public Image mayorIcon;
		public ButtonController selectionButton;
		public RectTransform optionsPanel;
		public ButtonController visitButton;
		public ButtonController inviteButton;
		public ButtonController reportButton;
		public ConfirmSmallControl confirmPrefab;
		public ChatReportPopupControl reportPrefab;

		/// <summary>
		/// Toggled by OnSelection and cleared when another row takes over as current.
		/// </summary>
		bool _isSelected;

		protected override void Start() {
			base.Start();

			selectionButton.onClick.AddListener(OnSelection);
			visitButton.onClick.AddListener(OnVisit);
			inviteButton.onClick.AddListener(OnInvite);
			reportButton.onClick.AddListener(OnReport);
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			selectionButton.onClick.RemoveListener(OnSelection);
			visitButton.onClick.RemoveListener(OnVisit);
			inviteButton.onClick.RemoveListener(OnInvite);
			reportButton.onClick.RemoveListener(OnReport);
		}

		Chat.Broadcast broadcast {
			get {
				return data as Chat.Broadcast;
			}
		}

		protected override void OnUpdateUI() {
			if(broadcast != null) {
				if(Game.instance.user.City.mayorId == broadcast.senderId) {
					mayorIcon.gameObject.SetActive(true);
					playerName.fontSharedMaterial = mayorPlayer;
				} else {
					mayorIcon.gameObject.SetActive(false);
					playerName.fontSharedMaterial = normalPlayer;
				}
				// senderName must contain '#': IndexOf returns -1 otherwise, and Substring(0, -1)
				// throws. Only the part before '#' is shown.
				playerName.text = broadcast.senderName.Substring(0, broadcast.senderName.IndexOf('#'));
				text.text = broadcast.text;
				// broadcast.time is Unix time shown in local time. D2 pads to two digits, so
				// 9:05:03 becomes "09:05:03".
				var time = Utils.FromUnixTime (broadcast.time).ToLocalTime();
				timestamp.text = string.Format ("{0:D2}:{1:D2}:{2:D2}", time.Hour, time.Minute, time.Second);

				// The local user's own messages always show as online. Other senders show online
				// unless the city reports them offline.
				if(Game.instance.user.Id == broadcast.senderId ||!Game.instance.user.City.isOffline(broadcast.senderId)) {
					statusImage.sprite = onlineSprite;
				} else {
                    statusImage.sprite = offlineSprite;
				}

			}
		}

		/// <summary>
		/// Does nothing on the user's own messages. Clicking another row closes the old row's panel
		/// and clears its flag. Clicking the same row again toggles its panel closed.
		/// </summary>
		private void OnSelection() {
			if(broadcast.senderId != Game.instance.user.Id) {
				if(current != this && current != null) {
					current._isSelected = false;
					current.optionsPanel.gameObject.SetActive(false);
				}
				current = this;
				_isSelected = !_isSelected;
				optionsPanel.gameObject.SetActive(_isSelected);

				if(_isSelected) {
					// Report stays disabled for a sender already in reportedPlayers.
					reportButton.interactable = !Game.instance.chat.reportedPlayers.ContainsKey(broadcast.senderId);
					// Invite is shown only when the user is the mayor and the sender is not a
					// member of the city. Because the button is then inactive in the hierarchy,
					// the next line also makes it non-interactable.
					inviteButton.gameObject.SetActive(Game.instance.user.Id == Game.instance.user.City.mayorId && Game.instance.user.City.members.Count(x => x.id == broadcast.senderId) == 0);
					inviteButton.interactable = inviteButton.gameObject.activeInHierarchy && !Game.instance.chat.invitedPlayers.ContainsKey(broadcast.senderId);
				}
			}
		}

		private void OnVisit() {
			var nav = Game.instance.views.GetLayoutView<ViewNavigation>();
			// Closes the chat view first, if the navigation has one open, and then asks the server
			// to visit the sender using their full lowercased name.
			if(nav != null && nav.GetNavigationControl().chatControl != null) {
				var c = nav.GetNavigationControl();
				if(c != null && c.chatControl != null) {
					c.chatControl.OnExit();
				}
			}
			Game.instance.ServerSend(
				"command", "VisitUser",
				"playername", broadcast.senderName.ToLower()
			);
		}

		private void OnInvite() {
			var confirm = Control.Clone(confirmPrefab, false);
			// On Confirm, disables the button, logs the event, sends the invite, shows an info
			// message and records the sender in invitedPlayers so that later selections keep
			// Invite disabled.
			confirm.callback += result => {
				if(result == ConfirmSmallControl.DialogResult.Confirm) {
					inviteButton.interactable = false;
					Analytics.LogEvent("City:Invite:Sent");
					Game.instance.ServerSend(
						"command", "InviteCityMember",
						"memberName", broadcast.senderName.ToLower()
					);
					Game.instance.infoPanel.PushMessage (Game.instance.text.GetText ("info_invite_sent", true), InfoPanel.MessageType.Info);
					Game.instance.chat.invitedPlayers.Add(broadcast.senderId, 0);
				}
				WindowManager.instance.RemovePopupWindow(confirm);
			};

			confirm.topTitle.text = Game.instance.text.GetText("chat_confirm_invite", true);
			WindowManager.instance.SetSystemPopupWindow(confirm, true);
		}

		private void OnReport() {
			var confirm = Control.Clone(confirmPrefab, false);
			// Only Confirm opens the report popup, which receives this row's broadcast. The button
			// is disabled before the popup opens.
			confirm.callback += result => {
				if(result == ConfirmSmallControl.DialogResult.Confirm) {
					reportButton.interactable = false;
					// The report popup sends the report, records it and says it was sent.
					var report = Control.Clone(reportPrefab, false);
					report.broadcast = broadcast;
					WindowManager.instance.SetPopupWindow(report, true);
				}
				WindowManager.instance.RemovePopupWindow(confirm);
			};

			confirm.topTitle.text = Game.instance.text.GetText("chat_confirm_report", true);
			WindowManager.instance.SetSystemPopupWindow(confirm, true);
		}
	}
}
