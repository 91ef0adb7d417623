/*
 * Draws one reward tier of a cvc building's reward list and handles claiming it. The row's data is
 * an Info that pairs the CvcInfo with the reward's position in cvcData.rewards. OnUpdateUI picks
 * locked or unlocked styling from IsItemPastCap and the current user's member entry, then passes
 * the reward, or for some recipes its alt, to UpdateReward to fill the icon, name and quantity. A
 * click on the claim button runs OnClaim, which marks the reward claimed locally, plays effects,
 * sends CvcClaimReward, raises CvcRewards.OnRewardClaimed and redraws. Initialize and Shutdown add
 * and remove that click listener.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class CvcRewardsControl : SelectableObjectControl
	{
		/// <summary>
		/// Row payload assigned to data; index is the reward's position in cInfo.cvcData.rewards
		/// and is also used for the tier icon and the claim request.
		/// </summary>
		public class Info
		{
			public CvcInfo cInfo;
			public int index;

			public Info(CvcInfo cInfo, int index)
			{
				this.cInfo = cInfo;
				this.index = index;
			}
		}

		public ImageLoader cvcRewardImage;
		public ImageLoader tierImage;
		public TextMeshProUGUI		cvcRewardQuantity;
		public TextMeshProUGUI		cvcRewardName;
		public Button claimButton;
		public ItemControl			itemPrefab;
		private ItemControl			cvcRewardControl;
		public RectTransform itemContent;
		public Material desaturate;
		public Image[] imagesToDesaturate;
		public Image claimedIcon;
		public Image background;
		public Image lockedBackground;
		public Material light;
		public Material dark;
		public Color claimedColor;
		public Color unclaimedColor;
		private ServerCommand	_command = new ServerCommand();

		#region accessors
		/// <summary>
		/// With no data this yields 0, so the row would address the first reward.
		/// </summary>
		int index
		{
			get
			{
				if (this.data != null)
				{
					return ((Info)this.data).index;
				}
				return 0;
			}
		}

		CvcInfo cInfo
		{
			get
			{
				if (this.data != null)
				{
					return ((Info)this.data).cInfo;
				}
				return null;
			}
		}
		#endregion

		#region Protected Methods


		protected override void OnUpdateUI()
		{
			claimedIcon.gameObject.SetActive(false);
			if (this.data != null)
			{
				if (this.cvcRewardControl == null)
				{
					// The item control is cloned once per row and reused on later redraws.
					this.cvcRewardControl = ItemControl.Clone(this.itemPrefab, true);
					this.cvcRewardControl.SetParent(this.itemContent);
					this.cvcRewardControl.isMaskable = true;
				}

				// Reset on every redraw because only the Recipe branch of UpdateReward sets it
				// back to true.
				this.cvcRewardControl.isBlueprint = false;
				// Tiers are numbered from 1: index 2 loads "icon_tier3.$ns", unless 3 equals
				// LAST_TIER, which loads the endless icon instead.
				if (this.index + 1 == cInfo.LAST_TIER)
				{
					this.tierImage.LoadAsync("icon_tier_endless.$ns");
				}
				else
				{
					this.tierImage.LoadAsync("icon_tier" + (this.index + 1) + ".$ns");
				}
				var reward = cInfo.cvcData.rewards[index];
				var building = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == cInfo.cvcData.uid);
				var mem = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
				// Past the cap the tier is unlocked. A user with no member entry counts as not
				// claimed, so the button stays enabled and OnClaim reports the error.
				if (cInfo.IsItemPastCap(index))
				{
					foreach (var img in imagesToDesaturate)
					{
						img.material = null;
					}
					cvcRewardControl.isHalfDesaturated = false;
					var isClaimed = mem != null && mem.IsRewardClaimed(index);
					claimButton.interactable = !isClaimed;
					background.material = isClaimed ? dark : light;
					background.GetComponent<Outline>().enabled = true;
					background.GetComponent<Outline>().effectColor = !isClaimed ? claimedColor : unclaimedColor;
					claimedIcon.gameObject.SetActive(isClaimed);
					lockedBackground.gameObject.SetActive(false);
				}
				else
				{
					foreach (var img in imagesToDesaturate)
					{
						img.material = desaturate;
					}
					cvcRewardControl.isHalfDesaturated = true;
					claimButton.interactable = false;
					claimedIcon.gameObject.SetActive(false);
					background.material = dark;
					lockedBackground.gameObject.SetActive(true);
					background.GetComponent<Outline>().enabled = false;
				}

				if (reward.type == CvcRewardData.Type.Recipe)
				{
					var userItem = Game.instance.user.FindInventoryItemByUid(reward.uid);
					CvcRewardData targetReward;
					// A recipe the user already owns and can craft, unlocked more than 7 days ago,
					// is shown as reward.alt. Unlocked 10 days ago gives the alt; 3 days ago gives
					// the recipe itself.
					if (userItem != null && userItem.CanCraft && (Utils.FromUnixTime(userItem.UnlockDate).ToLocalTime()).AddDays(7) < DateTime.Now)
					{
						targetReward = reward.alt;
					}
					else
					{
						targetReward = reward;
					}
					UpdateReward(targetReward);
				}
				else
				{
					UpdateReward(reward);
				}
			}
		}


		protected override void Initialize()
		{
			base.Initialize();
			claimButton.onClick.AddListener(OnClaim);

		}

		protected override void Shutdown()
		{
			base.Shutdown();
			claimButton.onClick.RemoveListener(OnClaim);
		}

		/// <summary>
		/// Gold, Gems, BPF and Charm show the single image loader and hide the item control, while
		/// Item and Recipe do the opposite. Each case also renames the GameObject from the type and
		/// index, adding the uid for items.
		/// </summary>
		private void UpdateReward(CvcRewardData rData)
		{
			switch (rData.type)
			{
				case CvcRewardData.Type.Gold:
					{
						cvcRewardControl.gameObject.SetActive(false);
						cvcRewardImage.gameObject.SetActive(true);
						cvcRewardImage.LoadAsync("icon_coin");
						this.gameObject.name = rData.type.ToString() + "_" + this.index;
						cvcRewardName.text = Utils.FormatTitle(Game.instance.text.GetText("gold", true, true, false), false);
					}
					break;
				case CvcRewardData.Type.Gems:
					{
						cvcRewardControl.gameObject.SetActive(false);
						cvcRewardImage.gameObject.SetActive(true);
						cvcRewardImage.LoadAsync("icon_gem");
						this.gameObject.name = rData.type.ToString() + "_" + this.index;
						cvcRewardName.text = Game.instance.text.GetText("gems_iap", true, true, false);
					}
					break;
				case CvcRewardData.Type.BPF:
					{
						cvcRewardControl.gameObject.SetActive(false);
						cvcRewardImage.gameObject.SetActive(true);
						cvcRewardImage.LoadAsync("fragment.$ns");
						this.gameObject.name = rData.type.ToString() + "_" + this.index;
						cvcRewardName.text = Game.instance.text.GetText("roulette_bpf", true, true, false);
					}
					break;
				case CvcRewardData.Type.Charm:
					{
						cvcRewardControl.gameObject.SetActive(false);
						cvcRewardImage.gameObject.SetActive(true);
						cvcRewardImage.LoadAsync(rData.uid);
						this.gameObject.name = rData.type.ToString() + "_" + this.index;
						cvcRewardName.text = Game.instance.text.GetText("charms", true, true, false);
					}
					break;
				case CvcRewardData.Type.Item:
					{
						cvcRewardControl.gameObject.SetActive(true);
						cvcRewardImage.gameObject.SetActive(false);
						// The reward's quality is converted to an int for the item control.
						cvcRewardControl.quality = Convert.ToInt32(rData.quality);
						var itemData = Game.instance.data.FindItem(rData.uid);
						cvcRewardControl.data = itemData;
						string quality = rData.quality > 0 ? Game.instance.data.GetText("item_quality_" + rData.quality) + " " : string.Empty;
						cvcRewardName.text = string.Format("{0} {1}", Game.instance.text.GetText("blueprint", true, true, false), Utils.FormatTitle(itemData.name, false));
						this.gameObject.name = rData.type.ToString() + "_" + rData.uid + "_" + this.index;
					}
					break;
				case CvcRewardData.Type.Recipe:
					{
						cvcRewardControl.gameObject.SetActive(true);
						cvcRewardImage.gameObject.SetActive(false);
						cvcRewardControl.isBlueprint = true;
						var itemData = Game.instance.data.FindItem(rData.uid);
						cvcRewardControl.data = itemData;
						cvcRewardName.text = string.Format("{0} {1}", Game.instance.text.GetText("blueprint", true, true, false), Utils.FormatTitle(itemData.name, false));
						// Only the Recipe case changes the quantity object's active state. The
						// quantity text below is still set for every type.
						cvcRewardQuantity.gameObject.SetActive(false);
						this.gameObject.name = rData.type.ToString() + "_" + rData.uid + "_" + this.index;
					}
					break;
			}
			// Runs for every type: a quantity of 1500 is shown as "x" plus the abbreviated number,
			// and 0 or less leaves the text empty.
			cvcRewardQuantity.text = rData.quantity > 0 ? string.Format("x{0}", Utils.abreviateNumber(rData.quantity)) : string.Empty;
		}

		private void OnClaim()
		{
			// Without a member entry for this user, the claim stops with an error message and no
			// request is sent.
			var building = Game.instance.user.City.cvc.SingleOrDefault(x => x.uid == cInfo.cvcData.uid);
			var mem = building.members.SingleOrDefault(x => x.id == Game.instance.user.Id);
			if (mem == null)
			{
				Game.instance.infoPanel.PushMessage(Game.instance.text.GetText("cvc_locked_must_participate", true, true, false), InfoPanel.MessageType.Error);
				return;
			}

			// Effects play first and start from the row's current image positions. The local
			// claimed state is then set, so the redraw shows it before the server answers.
			PlayFx();
			// update ui immediately first
			mem.SetRewardClaimed(this.index);

			// send server request
			_command.Send("command", "CvcClaimReward", "uid", cInfo.cvcData.uid, "index", this.index);
			// hasUnclaimedRewards is read after SetRewardClaimed, so listeners get the value taken
			// after the local change.
			if (CvcRewards.OnRewardClaimed != null)
			{
				CvcRewards.OnRewardClaimed.Invoke(building.hasUnclaimedRewards);
			}

			UpdateUI();
		}

		private void OnClaimReward()
		{
			// server response
			_command.onServerResponseEvent -= OnClaimReward;
			// hide button
			claimButton.gameObject.SetActive(false);
		}

		private void PlayFx()
		{
			// Effects use the reward at index directly and never its alt.
			var rData = cInfo.cvcData.rewards[this.index];
			switch (rData.type)
			{
				case CvcRewardData.Type.Gems:
					// Gem particle count is the quantity over ten with a floor of 5: a quantity of
					// 200 gives 20, and anything under 50 gives 5.
					Game.instance.fxManager.GemsFxToGemsTarget(Convert.ToInt32(Math.Max(5, (rData.quantity / 10))), this.cvcRewardImage.transform.position, WindowManager.instance.currentCamera);
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_CollectGems, null, eSoundId.eInvalidSoundId, 1f, 1f);
					break;
				case CvcRewardData.Type.Gold:
					Game.instance.fxManager.CoinsFxToCoinsTarget(this.cvcRewardImage.transform.position, WindowManager.instance.currentCamera);
					break;
				case CvcRewardData.Type.Charm:
					Game.instance.fxManager.StoreItem(this.cvcRewardImage.GetComponent<RectTransform>(), this.cvcRewardImage.GetTargetSprite());
					break;
				case CvcRewardData.Type.BPF:
					Game.instance.fxManager.StoreItem(this.cvcRewardImage.GetComponent<RectTransform>(), this.cvcRewardImage.GetTargetSprite());
					break;
				case CvcRewardData.Type.Item:
					// Item and Recipe effects start from the image loader's rect but use the item
					// control's sprite.
					Game.instance.fxManager.StoreItem(this.cvcRewardImage.GetComponent<RectTransform>(), this.cvcRewardControl.itemImage.GetTargetSprite());
					break;
				case CvcRewardData.Type.Recipe:
					Game.instance.fxManager.StoreItem(this.cvcRewardImage.GetComponent<RectTransform>(), this.cvcRewardControl.itemImage.GetTargetSprite());
					break;
			}
		}
		#endregion
	}
}
