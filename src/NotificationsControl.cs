/*
 * Shows floating popups for chat broadcasts that are not world broadcasts, and keeps a list of the
 * live popups. When the list passes maxNotification, the oldest are told to fade. In Start, this
 * instance subscribes to chat broadcasts, and if there are queued Notification broadcasts it opens
 * a LoginNotificationControl window once. Each popup fades on its own, and through OnFadedOut it
 * removes itself from the list when its fade ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using Bellanor;

namespace Bellanor {
	public class NotificationsControl : Control {
		public RectTransform notificationContent;
		public ChatNotificationControl notificationPrefab;
		public LoginNotificationControl loginNotificationPrefab;
		public int maxNotification = 4;
		private LoginNotificationControl loginNotificationControl;

		/// <summary>
		/// In creation order, oldest first. A popup stays in the list while it fades and leaves
		/// only through OnFadedOut.
		/// </summary>
		private List<ChatNotificationControl> notificationControl = new List<ChatNotificationControl>();
		private bool hasPoppedNotificationControl = false;

		protected override void Start() {
			base.Start();
			this.Register();
			// With no chat, an empty queue is used, so no login window opens.
			Queue<Chat.Broadcast> broadcasts = Game.instance.chat != null ? Game.instance.chat.GetBroadcasts(Chat.Target.Notification) : new Queue<Chat.Broadcast>();
			if (!hasPoppedNotificationControl && broadcasts.Count > 0) {
				loginNotificationControl =  Control.Clone (loginNotificationPrefab, false);
				loginNotificationControl.data = broadcasts;
				WindowManager.instance.SetFullScreenWindow (loginNotificationControl, false);
				hasPoppedNotificationControl = true;
			}
		}

		protected override void OnDestroy() { 
			base.OnDestroy();

			if (Game.instance.chat != null) {
				Game.instance.chat.onBroadcast -= OnBroadcast;
			}
		}

		public void Register() {
			if (Game.instance.chat != null) {
				// Removing the handler before adding it means repeated Register calls leave one
				// subscription. Removing a handler that is not subscribed does nothing.
				Game.instance.chat.onBroadcast -= OnBroadcast;
				Game.instance.chat.onBroadcast += OnBroadcast;
			}
		}

		private void OnBroadcast(Chat.Broadcast broadcast) {
			if(broadcast.targetType != (long)Chat.Target.World) {
				// The check runs before the new popup is added. With maxNotification 4 and 6 live
				// popups, GetRange(0, 2) fades the two oldest and then a seventh is added. Popups
				// that are already fading are counted again, and NotificationFadeOut's guard
				// leaves them as they are.
				if(notificationControl.Count > maxNotification) {
					var notifications = notificationControl.GetRange(0, notificationControl.Count - maxNotification);
					foreach (var notification in notifications) {
						notification.NotificationFadeOut();
					}
				}

				var notif = Control.Clone(notificationPrefab, true);
				notif.data = new ChatNotificationControl.NotificationData(broadcast, ChatNotificationControl.NotificationData.Target.Notification, true, OnFadedOut);
				notif.SetParent(notificationContent);
				notificationControl.Add(notif);

				Game.instance.soundManager.PlaySound(eSoundId.eSFX_ChatNotification);
			}
		}

		/// <summary>
		/// Called from the popup's OnMachineStop, just before that popup is destroyed.
		/// </summary>
		private void OnFadedOut(ChatNotificationControl nControl) {
			notificationControl.Remove(nControl);
		}
	}
}
