/*
 * Shows one notification row, with a dot icon, a name and two text lines, for a city event or a
 * chat line, and can fade it out and destroy it through a small state machine. A NotificationData
 * is set as the control's data, and the private properties read it back. Initialize resets the
 * colors to opaque white, registers UpdateFsm with the game scheduler and starts the machine in
 * FadeOutIn, which waits and then hands over to FadeOut to lower every alpha. When the machine
 * stops, OnMachineStop fires onFadedOut and destroys the control. OnUpdateUI sets the name and dot
 * through Init and the text through SplitNotification.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using TMPro;
using Bellanor;

namespace Bellanor {
	public class ChatNotificationControl : SelectableObjectControl {
		/// <summary>
		/// The payload assigned to the control's data. Every property below casts data to this
		/// type, so data must hold a NotificationData before those properties are read.
		/// </summary>
		public class NotificationData {
			/// <summary>
			/// Notification rows have no background, get outlined brown text and use white as the
			/// base color. Chat and LoginNotification rows get a light or dark background and
			/// StylesUtils.HTML_INFO as the base color. LoginNotification wraps text at 35
			/// characters and the others at 50.
			/// </summary>
			public enum Target {
				Chat,
				Notification,
				LoginNotification
			}

			public Target target;
			public Chat.Broadcast broadcast;
			/// <summary>
			/// Only rows with this set advance their machine in UpdateFsm, so only they fade and
			/// destroy themselves on a timer.
			/// </summary>
			public bool fadeOut = false;
			/// <summary>
			/// Fired with this control from OnMachineStop, just before the control is destroyed.
			/// </summary>
			public Action<ChatNotificationControl> onFadedOut;
			/// <summary>
			/// Selects darkMat for the background when true and lightMat when false, so
			/// neighbouring rows alternate.
			/// </summary>
			public bool isOdd;

			public NotificationData(Chat.Broadcast broadcast, Target target, bool fadeOut = false, Action<ChatNotificationControl> onFadedOut = null, bool isOdd = false) {
				this.broadcast = broadcast;
				this.target = target;
				this.fadeOut = fadeOut;
				this.onFadedOut = onFadedOut;
				this.isOdd = isOdd;
			}
		}

		/// <summary>
		/// The waiting state. It adds Time.deltaTime each update and moves to FadeOut once
		/// _fadeOutInTime has been reached. The check comes before the increment, so the move
		/// happens one update after the threshold is passed. With Initialize's values of 10 and
		/// 1.0, a row stays opaque for about 10 seconds and then fades over about 1 second.
		/// </summary>
		private class FadeOutIn : State {
			private float _time;
			private float _fadeOutInTime;
			private float _fadeOutTime;

			private ChatNotificationControl _notification;

			public FadeOutIn(ChatNotificationControl notification, float fadeOutInTime, float fadeOutTime) {
				_notification = notification;
				_fadeOutInTime = fadeOutInTime;
				_fadeOutTime = fadeOutTime;
			}

			protected override Result Update() {
				if(_time >= _fadeOutInTime) {
					return Result.TransitionTo(new FadeOut(_notification, _fadeOutTime));
				}
				_time += Time.deltaTime;

				return Result.Continue;
			}
		}

		/// <summary>
		/// Lowers the alpha of the name, both text lines and the dot together, going from 1 to 0
		/// over _fadeOutTime seconds. Halfway through a 1-second fade the alpha is 0.5.
		/// </summary>
		private class FadeOut : State {
			private float _time;
			private float _fadeOutTime;

			private ChatNotificationControl _notification;

			public FadeOut(ChatNotificationControl notification, float fadeOutTime) {
				_notification = notification;
				_fadeOutTime = fadeOutTime;
			}

			protected override Result Update() {
				// If the notification's content was already destroyed in some invalid way, kill the FSM.
				if(_notification == null || !_notification.IsActive() || _notification.username == null || _notification.text1 == null || _notification.text2 == null || _notification.dot == null) {
					return Result.Stop;
				}
					// The four alphas are always set together, so the name's alpha stands for all
					// of them. Mathf.Lerp clamps t to 1, so once _time reaches _fadeOutTime the
					// alpha is exactly 0 and the next update stops the machine.
					if(_notification.username.color.a == 0) {
						return Result.Stop;
					}

					_time += Time.deltaTime;

					// Lerp starts from 1 each time, not from the current alpha, so a new FadeOut
					// state would snap the row back to fully opaque.
					_notification.username.color = new Color(_notification.username.color.r, _notification.username.color.g, _notification.username.color.b, Mathf.Lerp(1, 0, _time / _fadeOutTime));
					_notification.text1.color = new Color(_notification.text1.color.r, _notification.text1.color.g, _notification.text1.color.b, Mathf.Lerp(1, 0, _time / _fadeOutTime));
					_notification.text2.color = new Color(_notification.text2.color.r, _notification.text2.color.g, _notification.text2.color.b, Mathf.Lerp(1, 0, _time / _fadeOutTime));
					_notification.dot.color = new Color(_notification.dot.color.r, _notification.dot.color.g, _notification.dot.color.b, Mathf.Lerp(1, 0, _time / _fadeOutTime));

					return Result.Continue;
			}
		}
		/// <summary>
		/// Chooses the dot sprite and name material in Init.
		/// </summary>
		private enum NotificationType {
			Building,
			Player
		}
		public Image dot;
		public Sprite dotBuilding;
		public Sprite dotPlayer;
		public Sprite dotMayor;
		public TextMeshProUGUI username;
		public Material nameBuilding;
		public Material namePlayer;
		public Material nameMayor;
		public Material outlineBrown;
		public Material lightMat;
		public Material darkMat;
		public Sprite invisible;
		public Image background;
		public TextMeshProUGUI text1;
		public TextMeshProUGUI text2;

		/// <summary>
		/// Created on the first Initialize and kept across later Initialize calls. Each Initialize
		/// restarts it in FadeOutIn.
		/// </summary>
		Machine machine;

		bool isOdd {
			get {
				return (data as NotificationData).isOdd;
			}
		}

		Chat.Broadcast broadcast {
			get {
				return (data as NotificationData).broadcast;
			}
		}

		NotificationData.Target target {
			get {
				return (data as NotificationData).target;
			}
		}

		bool fadeOut {
			get {
				return (data as NotificationData).fadeOut;
			}
		}

		Action<ChatNotificationControl> onFadedOut {
			get {
				return (data as NotificationData).onFadedOut;
			}
		}

		protected override void Initialize() {
			base.Initialize();
			if(machine == null) {
				machine = new Machine("notificationFadeOut");
			}

			// Registered here and unregistered in Shutdown. The onStop subscription below is
			// paired with Shutdown in the same way, so the handler is not added twice across
			// Initialize/Shutdown cycles.
			Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
			machine.TransitionTo(new FadeOutIn(this, 10, 1.0f));
			machine.onStop += OnMachineStop;
			// Resets every alpha to 1, because FadeOut leaves them at 0. The visible text colors
			// come from the rich-text tags, so only the alpha matters here.
			dot.color = Color.white;
			username.color = Color.white;
			text1.color = Color.white;
			text2.color = Color.white;
		}

		protected override void Shutdown() {
			base.Shutdown();
			if(machine != null) {
				machine.onStop -= OnMachineStop;
			}
			Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);
		}

		/// <summary>
		/// Used to fade older popups early. The InIn&lt;FadeOut&gt; guard keeps a row that is
		/// already fading from getting a new FadeOut, whose timer would restart and reset its alpha
		/// to 1.
		/// </summary>
		public void NotificationFadeOut() {
			if(!machine.InIn<FadeOut>()) {
				machine.TransitionTo(new FadeOut(this, 1));
			}
		}

		/// <summary>
		/// onStop is raised for any Result.Stop, including the case where FadeOut finds its content
		/// gone. Either way the owner is told and the row is destroyed.
		/// </summary>
		private void OnMachineStop(object sender, Machine.EventArgs e) {
			Utils.Fire(onFadedOut, this);
			Control.Destroy(this);
		}


		/// <summary>
		/// Rows created without fadeOut, such as chat and login rows, never advance their machine.
		/// They stay until something else destroys them.
		/// </summary>
		void UpdateFsm() {
			if(fadeOut && machine.started) {
				machine.Update();
			}
		}

		/// <summary>
		/// A city notification is formatted by its type string. Any other broadcast is shown as a
		/// chat line. A null broadcast makes an empty filler row that only keeps the alternating
		/// background.
		/// </summary>
		protected override void OnUpdateUI() {
			if(broadcast != null) {
				dot.gameObject.SetActive(true);
				if(broadcast.data != null && broadcast.data is CityNotification) {
					CityNotification notification = broadcast.data as CityNotification;
					string formatedNotification = "";
					// Appended after each highlighted value in the templates so the text after it
					// goes back to the row's base color.
					string colorStyle = target != NotificationData.Target.Notification ? StylesUtils.HTML_INFO : "<color=white>";

					// Each branch calls Init to set the name and dot, then builds the text. An
					// unknown type leaves the text empty and skips Init, so the name and dot keep
					// whatever they held before.
					if (notification.type == "investment") {
						this.Init (notification.name, NotificationType.Player);
						ImprovementData map = Game.instance.user.City.GetImprovementData (notification.playerInvestment.family);
						// When the city lacks the improvement family, the family's first entry is
						// used for the display name instead.
						if (map == null) map = Game.instance.data.ImprovementFamilies [notification.playerInvestment.family] [0];
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_city_investment", true), StylesUtils.HTML_NOTIF_INVESTMENT + Utils.FormatNumber(notification.playerInvestment.total, ',') + colorStyle, Game.instance.data.FindImprovementName (map));
					} else if (notification.type == "add_member") {
						this.Init (notification.name, NotificationType.Player);
						formatedNotification = Game.instance.text.GetText ("notif_city_new_member", true);
					} else if (notification.type == "city_leave") {
						this.Init (notification.name, NotificationType.Player);
						formatedNotification = Game.instance.text.GetText ("notif_city_left_member", true);
					} else if (notification.type == "city_kick") {
						// For a kick, the kicked user's name is read from data["id"], and
						// notification.name is shown as the row's name.
						string kickedUserName = notification.data ["id"] as string;
						this.Init (notification.name, NotificationType.Player);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_city_kick_member", true), StylesUtils.HTML_NOTIF_KICK + kickedUserName + colorStyle);
					} else if (notification.type == "city_user_kicked") {
						string cityName = notification.data ["cityName"] as string;
						this.Init (notification.name, NotificationType.Player);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_city_user_kicked", true), cityName ?? string.Empty);
					} else if (notification.type == "building_up") {
						dot.sprite = dotBuilding;
						ImprovementData building = Game.instance.user.City.GetImprovementData(notification.building.family);
						if (building == null) building = Game.instance.data.ImprovementFamilies[notification.building.family][0];
						this.Init (Game.instance.data.FindImprovementName (building), NotificationType.Building);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_city_building_levelup", true), StylesUtils.HTML_NOTIF_LEVEL + building.level + colorStyle);
					} else if (notification.type == "building_down") {
						ImprovementData building = Game.instance.user.City.GetImprovementData(notification.building.family);
						if (building == null) building = Game.instance.data.ImprovementFamilies[notification.building.family][0];
						this.Init (Game.instance.data.FindImprovementName (building), NotificationType.Building);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_city_building_leveldown", true), StylesUtils.HTML_NOTIF_KICK + building.level + colorStyle);
					} else if (notification.type == "building_removed") {
						// A removed building is named from the family's first entry through its
						// own name field, without a lookup in the city.
						ImprovementData building = Game.instance.data.ImprovementFamilies[notification.building.family][0];
						this.Init (building.name, NotificationType.Building);
						formatedNotification = Game.instance.text.GetText ("notif_city_building_removed", true);
					} else if (notification.type == "building_new") {
						ImprovementData building = Game.instance.user.City.GetImprovementData(notification.building.family);
						if (building == null) building = Game.instance.data.ImprovementFamilies[notification.building.family][0];
						this.Init (Game.instance.data.FindImprovementName (building), NotificationType.Building);
						formatedNotification = Game.instance.text.GetText ("notif_city_building_new", true);
					} else if (notification.type == "user_login") {
						this.Init (notification.name, NotificationType.Player);
						formatedNotification = Game.instance.text.GetText ("notif_player_login", true);
					} else if (notification.type == "craft_high_quality") {
						this.Init (notification.name, NotificationType.Player);
						string itemUid = (string)notification.data["uid"];
						// Convert.ToInt32 accepts any boxed numeric type in data. The quality also
						// indexes HTML_NOTIF_ITEM_QUALITIES, so it must lie within that array.
						int quality = Convert.ToInt32(notification.data["qual"]);
						ItemData itemData = Game.instance.data.FindItem(itemUid);
						// A quality of 0 adds no prefix. Otherwise the localized quality word and
						// a space come before the item name.
						string qualityText = quality > 0 ? Game.instance.data.GetText("item_quality_" + quality) + " " : string.Empty;
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_craft_high_quality", true), Utils.FormatTitle(qualityText + itemData.name), StylesUtils.HTML_NOTIF_ITEM_QUALITIES[quality], colorStyle);
					} else if (notification.type == "user_unlock_recipe") {
						this.Init (notification.name, NotificationType.Player);
						string itemUid = (string)notification.data["uid"];
						ItemData itemData = Game.instance.data.FindItem(itemUid);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_user_unlock_recipe", true), Utils.FormatTitle(itemData.name), StylesUtils.HTML_POSITIVE, colorStyle);
					} else if (notification.type == "user_master_recipe") {
						this.Init (notification.name, NotificationType.Player);
						string itemUid = (string)notification.data["uid"];
						ItemData itemData = Game.instance.data.FindItem(itemUid);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_user_master_recipe", true), Utils.FormatTitle(itemData.name), StylesUtils.HTML_POSITIVE, colorStyle);
					} else if (notification.type == "user_levelup") {
						this.Init (notification.name, NotificationType.Player);
						int level = Convert.ToInt32(notification.data["level"]);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_user_levelup", true), level, StylesUtils.HTML_POSITIVE, colorStyle);
					} else if (notification.type == "chest_notification") {
						this.Init (notification.name, NotificationType.Player);
						string itemUid = (string)notification.data["uid"];
						ItemData itemData = Game.instance.data.FindItem(itemUid);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_chest_recipe", true), Utils.FormatTitle(itemData.name), StylesUtils.HTML_POSITIVE, colorStyle);
					} else if (notification.type == "chest_rare") {
						this.Init (notification.name, NotificationType.Player);
						string itemUid = (string)notification.data["uid"];
						ItemData itemData = Game.instance.data.FindItem(itemUid);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_chest_rare", true), Utils.FormatTitle(itemData.name), StylesUtils.HTML_NOTIF_CHEST_RARE, colorStyle);
					} else if (notification.type == "adventure_boss_kill") {
						this.Init (notification.name, NotificationType.Player);
						string adv = (string)notification.data["uid"];
						AdventureData advData = Game.instance.data.FindAdventure(adv);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_quest_adventure_boss_kill", true), advData.name, StylesUtils.HTML_NOTIF_QUEST_ADVENTURE_BOSS_KILL, colorStyle);
                    } else if (notification.type == "achievement_notification") {
						this.Init (notification.name, NotificationType.Player);
						string achievementName = (string)notification.data["uid"];
						AchievementData achievementData = Game.instance.data.FindAchievement(achievementName);
						formatedNotification = string.Format (Game.instance.text.GetText ("notif_achievement", true), Game.instance.text.GetAchievementsText(achievementData), StylesUtils.HTML_NOTIF_ACHIEVEMENT, colorStyle);
					}else if (notification.type == "city_invite") {
						this.Init(notification.name, NotificationType.Player);
						string cityName = notification.data["name"] as string;
						cityName = string.Format ("{0}{1}{2}", StylesUtils.HTML_NOTIF_JOIN, cityName, colorStyle);
						formatedNotification = string.Format(Game.instance.text.GetText("notif_player_invite", true), cityName);
					}

					// Cuts the name at '#'. For example, "Ana#12" becomes "Ana " with a trailing
					// space. A '#' at index 0 keeps the whole text and just adds the space.
					int separatorIndex = username.text.IndexOf ('#');
					if (separatorIndex >= 0) {
						username.text = string.Format ("{0} ", separatorIndex >= 1 ? username.text.Substring (0, separatorIndex) : username.text);
					}

					// Rebuilds the name's mesh at once, before the text lines are laid out.
					username.ForceMeshUpdate ();
					SplitNotification(formatedNotification);
				} else {
					// For chat lines, the sender name is cut before '#', and SplitNotification
					// puts ": " before the message.
					int separatorIndex = broadcast.senderName.IndexOf ('#');
					string playerName = broadcast.senderName;
					if (separatorIndex >= 0) {
						playerName = playerName.Substring (0, separatorIndex);
					}
					this.Init (playerName, NotificationType.Player);
					SplitNotification (broadcast.text, true);
				}
			} else {
				// Filler row: the dot is hidden and the texts are cleared, but the background
				// still alternates by isOdd.
				dot.gameObject.SetActive(false);
				username.text = string.Empty;
				text1.text = string.Empty;
				text2.text = string.Empty;
				background.material = !isOdd ? lightMat : darkMat;
			}
		}

		/// <summary>
		/// Sets the name, the dot sprite, the name material and the background for the row's
		/// target. The mayor check compares the broadcast's senderId, not the name passed in.
		/// </summary>
		private void Init(string name, NotificationType type) {
			switch (type) {
				case NotificationType.Building : 
					dot.sprite = dotBuilding;
					username.fontSharedMaterial = nameBuilding;
					break;
				case NotificationType.Player :
					// The name is lowercased before it is compared to PlayerName. On a match, the
					// localized "you" text is placed before the name, so "Ana" becomes that text,
					// a space and "Ana".
					if (name.ToLower() == Game.instance.user.PlayerName) {
						name = string.Format ("{0} {1}", Game.instance.text.GetText ("notification_you", true), name);
					}
					bool isMayor = Game.instance.user.City.mayorId == broadcast.senderId;
					dot.sprite = isMayor ? dotMayor : dotPlayer;
					username.fontSharedMaterial = isMayor ? nameMayor : namePlayer;
					break;
			}

			username.text = name;

			if(target == NotificationData.Target.Notification) {
				background.enabled = false;
				background.sprite = invisible;
			}
			else {
				background.enabled = true;
				background.material = !isOdd ? lightMat : darkMat;
			}
		}

		/// <summary>
		/// Wraps the text to lineLength with Utils.ToMultiLineString and shows at most the first
		/// two wrapped lines. Any further lines are dropped.
		/// </summary>
		private void SplitNotification(string formatedNotification, bool isChat = false) {
			var lineLength = target == NotificationData.Target.LoginNotification ? 35 : 50;
			string colorStyle = target != NotificationData.Target.Notification ? StylesUtils.HTML_INFO : "<color=white>";

			var formatedLines = Utils.ToMultiLineString(formatedNotification, lineLength, true).Split('\n');
			if (formatedLines.Length > 0) {
				text1.text = string.Format(colorStyle + (isChat ? ": {0}" : "{0}"), formatedLines[0]);
				// Length here includes the color tag and the ": " prefix. A chat line is cut to
				// lineLength characters once those and the first wrapped line together pass it,
				// and text2 then shows "...".
				if (isChat && text1.text.Length > lineLength) {
					text1.text = text1.text.Substring (0, lineLength);
					text2.text = "...";
				} else if (formatedLines.Length > 1) {
					text2.text = string.Format(colorStyle + "{0}", formatedLines[1]);
				} else {
					// A single line leaves text2 as one space.
					text2.text = " ";
				}
			} else {
				text1.text = " ";
			}

			// Only popup notifications switch the text material. Other targets keep the material
			// they already have.
			if (target == NotificationData.Target.Notification) {
				text1.fontSharedMaterial = outlineBrown;
				text2.fontSharedMaterial = outlineBrown;
			}
			text1.ForceMeshUpdate();
			text2.ForceMeshUpdate();
		}
	}
}
