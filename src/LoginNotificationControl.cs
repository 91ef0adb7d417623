/*
 * Lists the notifications queued before login in a full-screen window, with one
 * ChatNotificationControl row per broadcast. Empty rows are added until there are seven, and row
 * shading alternates. data must be a Queue of broadcasts before OnUpdateUI runs. The exit button
 * closes the current full-screen window.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Bellanor;

namespace Bellanor {
	public class LoginNotificationControl : ObjectControl {
		public TextMeshProUGUI titleText;
		public ListView listView;
		public ButtonController exitButton;
		public ChatNotificationControl chatNotificationPrefab;

		protected override void Start() {
			base.Start();
			titleText.text = Game.instance.text.GetText("login_notification_title", true);
			exitButton.onClick.AddListener (OnExit);
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			exitButton.onClick.RemoveListener (OnExit);
		}

		Queue<Chat.Broadcast> broadcasts {
			get {
				return data as Queue<Chat.Broadcast>;
			}
		}

		/// <summary>
		/// Each broadcast is inserted at index 0, so the last one in the queue ends up on top.
		/// Starting from isOdd equal to whether the count is odd makes the top row isOdd true for
		/// any count of one or more. For 2 items, the top row is true and the bottom row false.
		/// </summary>
		protected override void OnUpdateUI() {
			int numberOfItems = broadcasts.Count;
			var isOdd = !(numberOfItems % 2 == 0);
			var evenCount = !isOdd;

			foreach(var broadcast in broadcasts) {
				listView.InsertItem(new ChatNotificationControl.NotificationData(broadcast, ChatNotificationControl.NotificationData.Target.LoginNotification, false, null, isOdd), 0);
				isOdd = !isOdd;
			}
			// After the loop, isOdd is false. It is flipped for even counts so the first filler
			// row differs from the bottom broadcast row.
			if (evenCount) {
				isOdd = !isOdd;
			}
			// Pads to seven rows with filler rows that have no broadcast. Seven or more broadcasts
			// add no filler.
			for (; numberOfItems < 7; numberOfItems++) {
				listView.AddItem(new ChatNotificationControl.NotificationData(null, ChatNotificationControl.NotificationData.Target.LoginNotification, false, null, isOdd));
				isOdd = !isOdd;
			}
		}

		private void OnExit() {
			WindowManager.instance.RemoveCurrentFullScreenWindow();
		}
	}
}
