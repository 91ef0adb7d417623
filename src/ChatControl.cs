/*
 * Runs a tabbed chat window on top of the shared chat model. Start wires the buttons and the input
 * filter, subscribes to broadcasts and population changes, then opens the world tab. ShowTarget
 * rebuilds the list from the broadcasts the model keeps for a tab. OnBroadcast then appends only
 * the live broadcasts whose target matches the open tab. _target is the one piece of state the tab
 * switching, sending and population display share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The chat window over the Chat model, added as a HUD control: one tab per Chat.Target (world,
	/// city, notifications) listing that target's broadcasts, new ones appended as they arrive, and
	/// an input line that sends to the current tab (ChatMessage). The notifications tab has no
	/// input; the city tab needs a city.
	/// </summary>
	public class ChatControl : Control {
		/// <summary>
		/// Applied as the input field's character limit, so typed messages are cut at 140
		/// characters.
		/// </summary>
		public const int MAX_MESSAGE_LENGTH = 140;

		public ButtonToggleController worldTab;
		public ButtonToggleController cityTab;
		public ButtonToggleController notificationTab;
		public TextMeshProUGUI populationText;
		public ListView listView;
		public ChatPlayerControl messagePrefab;
		public ChatNotificationControl notificationPrefab;
		public InputFieldController inputField;
		public ButtonController sendButton;
		public ButtonController exitButton;

		private Chat.Target _target = Chat.Target.World;

		public Chat.Target target {
			get { return _target; }
		}

		protected override void Start() {
			base.Start();

			worldTab.onClick.AddListener(OnWorldTab);
			cityTab.onClick.AddListener(OnCityTab);
			notificationTab.onClick.AddListener(OnNotificationTab);
			sendButton.onClick.AddListener(OnSend);
			exitButton.onClick.AddListener(OnExit);

			worldTab.text = Game.instance.text.GetText("chat_world", true);
			cityTab.text = Game.instance.text.GetText("chat_city", true);
			notificationTab.text = Game.instance.text.GetText("chat_notifications", true);

			inputField.characterLimit = MAX_MESSAGE_LENGTH;
			// Every typed character passes through Utils.FilterEmoji before it is accepted. The
			// same delegate is removed in OnDestroy.
			inputField.onValidateInput += Utils.FilterEmoji;

			// With no chat model the window still opens, but it receives nothing.
			if (Game.instance.chat != null) {
				Game.instance.chat.onBroadcast += OnBroadcast;
				Game.instance.chat.onChannelPopulationChanged += OnChannelPopulationChanged;
			}

			ShowTarget(Chat.Target.World);
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			worldTab.onClick.RemoveListener(OnWorldTab);
			cityTab.onClick.RemoveListener(OnCityTab);
			notificationTab.onClick.RemoveListener(OnNotificationTab);
			sendButton.onClick.RemoveListener(OnSend);
			exitButton.onClick.RemoveListener(OnExit);
			inputField.onValidateInput -= Utils.FilterEmoji;

			// Game.instance can be gone during teardown, so the unsubscribe is guarded.
			if (Game.instance != null && Game.instance.chat != null) {
				Game.instance.chat.onBroadcast -= OnBroadcast;
				Game.instance.chat.onChannelPopulationChanged -= OnChannelPopulationChanged;
			}
		}

		/// <summary>
		/// A city counts only when it exists and has a non-empty id. The city tab is enabled from
		/// this value, and OnSend relies on it for the city id.
		/// </summary>
		private bool hasCity {
			get { return Game.instance.user.City != null && !string.IsNullOrEmpty(Game.instance.user.City.id); }
		}

		/// <summary>
		/// Lists the broadcasts kept for t, oldest first.
		/// </summary>
		public void ShowTarget(Chat.Target t) {
			// Asking for the city tab without a city shows an error and leaves the current tab and
			// list unchanged.
			if (t == Chat.Target.City && !hasCity) {
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("warning_chat_no_city"), InfoPanel.MessageType.Error);
				return;
			}

			_target = t;
			worldTab.isToggled = t == Chat.Target.World;
			cityTab.isToggled = t == Chat.Target.City;
			notificationTab.isToggled = t == Chat.Target.Notification;
			cityTab.interactable = hasCity;

			listView.DeleteAll();
			// The prefab is switched before the list is refilled, because every added item is
			// cloned from itemPrefab.
			listView.itemPrefab = t == Chat.Target.Notification ? (ObjectControl)notificationPrefab : messagePrefab;
			if (Game.instance.chat != null) {
				foreach (Chat.Broadcast broadcast in Game.instance.chat.GetBroadcasts(t)) {
					AddBroadcast(broadcast);
				}
			}

			bool canWrite = t != Chat.Target.Notification;
			inputField.gameObject.SetActive(canWrite);
			sendButton.gameObject.SetActive(canWrite);
			UpdatePopulation();
		}

		private void AddBroadcast(Chat.Broadcast broadcast) {
			if (_target == Chat.Target.Notification) {
				// The last argument alternates with list position: the first notification sees
				// count 0 and gets false, the second gets true, and so on.
				listView.AddItem(new ChatNotificationControl.NotificationData(broadcast, ChatNotificationControl.NotificationData.Target.Chat, false, null, listView.ItemCount % 2 == 1));
			} else {
				listView.AddItem(broadcast);
			}
		}

		private void OnBroadcast(Chat.Broadcast broadcast) {
			// Broadcasts for other tabs are dropped here. They reach the list only through
			// GetBroadcasts when that tab is opened. The comparison casts the enum to long to
			// match targetType.
			if (broadcast != null && broadcast.targetType == (long)_target) {
				AddBroadcast(broadcast);
				// Refreshes every item control after the append.
				listView.UpdateList();
			}
		}

		private void OnChannelPopulationChanged(long channel, long population) {
			UpdatePopulation();
		}

		private void UpdatePopulation() {
			long population;
			// Any population change refreshes the open tab only. The count is hidden on the
			// notifications tab, and for a channel with no stored count.
			if (Game.instance.chat != null && _target != Chat.Target.Notification && Game.instance.chat.channelPopulations.TryGetValue((long)_target, out population)) {
				populationText.gameObject.SetActive(true);
				populationText.text = Utils.FormatNumber(population, ',');
			} else {
				populationText.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Sends the typed line to the current tab's target and clears it.
		/// </summary>
		public void OnSend() {
			// Whitespace-only input is trimmed to nothing and is not sent. The field is cleared
			// only after a send.
			string message = inputField.text != null ? inputField.text.Trim() : string.Empty;
			if (message.Length == 0 || _target == Chat.Target.Notification || Game.instance.chat == null) {
				return;
			}

			// Only city messages carry a target id, which is the user's city id.
			string targetId = _target == Chat.Target.City ? Game.instance.user.City.id : null;
			Game.instance.chat.SendMessage(message, _target, targetId);
			inputField.text = string.Empty;
		}

		private void OnWorldTab() {
			ShowTarget(Chat.Target.World);
		}

		private void OnCityTab() {
			ShowTarget(Chat.Target.City);
		}

		private void OnNotificationTab() {
			ShowTarget(Chat.Target.Notification);
		}

		/// <summary>
		/// Closes the chat: the chat view when it was opened as one, the control otherwise.
		/// </summary>
		public void OnExit() {
			ViewChat view = Game.instance.views.GetView<ViewChat>();
			// Only the instance held by the chat view closes that view. Any other instance, such
			// as one added to the HUD, just destroys itself.
			if (view != null && view.chatControl == this) {
				view.ViewClose();
			} else {
				Control.Destroy(this);
			}
		}
	}
}
