/*
 * Shows one PVP power card for a hero and lets the player choose it. Data is a HeroPvpSkillInfo,
 * and the data setter ties the card to the hero's PvpPower onChange so the card redraws when the
 * chosen power changes. OnUpdateUI formats the description, icon and Roman level. It then uses
 * unlocked styling when hero.Story has reached storyReq or unlock mode is on, and locked styling
 * with the unlock requirement otherwise. It ends with UpdateGrid, which lights the target cells in
 * the blocks. Selecting sends PvpSetHeroPower with storyReq as the power.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class DetailHeroPvpSkillControl : SelectableObjectControl
	{
		public class HeroPvpSkillInfo
		{
			public Customer.PvpPowerInfo pvpPowerInfo;
			public Customer hero;

			public HeroPvpSkillInfo(Customer.PvpPowerInfo pi, Customer h)
			{
				this.pvpPowerInfo = pi;
				this.hero = h;
			}
		}
		#region Public Variables
		public ButtonController selectionButton;
		public ImageLoader image;
		public Image background;
		public TextMeshProControl skill;
		public TextMeshProControl skillLevel;
		public TextMeshProControl description;
		public TextMeshProUGUI triggerChance;
		public TextMeshProUGUI unlockLevel;
		public TextMeshProUGUI suggestedSlots;
		public Image lockedImage;
		public Image selectedImage;
		public Image selectedBackground;
		public RectTransform gridPanel;
		public DetailHeroPvpSkillGridBlockControl[] blocks;

		public Color grayColor;
		public Color unlockBackgroundColor;
		public Material grayMat;
		public Material lightMat;
		public Material selectedMat;
		public Material desaturate;
		#endregion


		#region Private Variables
		private Material _powersDesaturate;
		public bool isUnlockMode = false;
		#endregion

		#region accessors
		/// <summary>
		/// The setter unsubscribes from the previous hero before replacing data, so a reused card
		/// stops listening to its old hero. OnDestroy sets data to null for the same reason.
		/// </summary>
		public override object data
		{
			get
			{
				return base.data;
			}
			set
			{
				if (this.data != null)
				{
					this.hero.PvpPower.onChange -= OnPvpPowerChange;
				}
				base.data = value;
				if (this.data != null)
				{
					this.hero.PvpPower.onChange += OnPvpPowerChange;
				}
			}
		}

		Customer hero
		{
			get
			{
				if (this.data != null)
				{
					return ((HeroPvpSkillInfo)this.data).hero;
				}
				return null;
			}
		}

		Customer.PvpPowerInfo pvpPowerInfo
		{
			get
			{
				if (this.data != null)
				{
					return ((HeroPvpSkillInfo)this.data).pvpPowerInfo;
				}
				return null;
			}
		}
		#endregion

		#region Protected Methods
		protected override void Start()
		{
			base.Start();
			selectionButton.onClick.AddListener(OnSelectPower);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			selectionButton.onClick.RemoveListener(OnSelectPower);
			this.data = null;
			_powersDesaturate = null;
		}
		#endregion

		#region Private Methods
		private void OnSelectPower()
		{
			// Selection only goes to the server once the hero's story has reached the power's
			// requirement.
			if (this.data != null && hero.Story >= pvpPowerInfo.storyReq)
			{
				Game.instance.ServerSend("command", "PvpSetHeroPower", "hero", hero.Uid, "power", pvpPowerInfo.storyReq);
			}
		}

		private void OnPvpPowerChange(object sender, CallbackArg e)
		{
			UpdateUI();
		}

		protected override void OnUpdateUI()
		{
			if (data != null)
			{
				name = string.Format("{0}{1}", "DetailHeroPvpSkillControl", pvpPowerInfo.storyReq);
				selectionButton.interactable = hero.Story >= pvpPowerInfo.storyReq && !this.isUnlockMode;
				// A per-card copy of the desaturate material is made once, so the contrast and
				// glow changes don't alter the shared asset.
				if (_powersDesaturate == null)
				{
					_powersDesaturate = UnityEngine.Object.Instantiate<Material>(this.desaturate);
					_powersDesaturate.SetFloat("_Contrast", 0.5f);
				}

				string desc = Game.instance.text.GetPvpPowerDescription(pvpPowerInfo.pvpPowerData);
				bool isProbability = Utils.FastIndexOf(desc, "%") >= 0;
				// The value is turned into a percentage difference from 1: a value of 1.25 gives
				// 25, and 0.8 gives 20. It is used only when the description contains "%";
				// otherwise the raw value is inserted.
				int val = pvpPowerInfo.pvpPowerData.value > 1f ? Mathf.RoundToInt(pvpPowerInfo.pvpPowerData.value * 100) - 100 : 100 - Mathf.RoundToInt(pvpPowerInfo.pvpPowerData.value * 100);
				description.text = string.Format(desc, isProbability ? val.ToString() : pvpPowerInfo.pvpPowerData.value.ToString());

				// The uid's last character is read as the level. For "abc3" the level is 3 and the
				// icon loads "abc1". A non-digit leaves the level at 0 and loads the uid
				// unchanged.
				string uidLevel = pvpPowerInfo.pvpPowerData.uid.Substring(pvpPowerInfo.pvpPowerData.uid.Length - 1);
				int level = 0;
				bool isUidValid = int.TryParse(uidLevel, out level);
				//HACK: Weapon skills have a level value at the end of the uid but do not have the correct icon
				image.LoadAsync(isUidValid ? pvpPowerInfo.pvpPowerData.uid.Substring(0, pvpPowerInfo.pvpPowerData.uid.Length - 1) + "1" : pvpPowerInfo.pvpPowerData.uid);

				string L = Utils.FormatToRoman(level);
				skillLevel.text = L;
				skill.text = string.Format("{0} {1}", Game.instance.text.GetPvpPowerName(pvpPowerInfo.pvpPowerData), L);
				selectedImage.gameObject.SetActive(false);
				selectedBackground.gameObject.SetActive(false);
				if (pvpPowerInfo.storyReq <= hero.Story || this.isUnlockMode)
				{
					triggerChance.text = string.Format("{0} {1}%", Game.instance.text.GetText("activation", true, true, false), pvpPowerInfo.pvpPowerData.probability * 100);
					unlockLevel.text = string.Empty;
					skill.SetMaterial(this.isUnlockMode ? "unlock" : "normal");
					skillLevel.SetMaterial(this.isUnlockMode ? "unlock" : "normal");
					description.SetMaterial(this.isUnlockMode ? "unlock" : "normal");
					image.SetMaterial(null);
					// In normal mode the background is highlighted when the hero's PvpPower equals
					// this card's storyReq.
					background.material = this.isUnlockMode ? null : (hero.PvpPower == pvpPowerInfo.storyReq) ? selectedMat : lightMat;
					background.color = this.isUnlockMode ? this.unlockBackgroundColor : Color.white;
					skill.color = Color.white;
					gridPanel.gameObject.SetActive(true);
					suggestedSlots.gameObject.SetActive(true);
					lockedImage.gameObject.SetActive(false);
					selectedImage.gameObject.SetActive(!this.isUnlockMode && hero.PvpPower == pvpPowerInfo.storyReq);
					selectedBackground.gameObject.SetActive(!this.isUnlockMode && hero.PvpPower == pvpPowerInfo.storyReq);
				}
				else
				{
					// Clears the glow on this card's own material copy before it is applied to the
					// locked icon.
					_powersDesaturate.SetColor("_GlowColor", new Color(0, 0, 0, 0));
					gridPanel.gameObject.SetActive(false);
					suggestedSlots.gameObject.SetActive(false);
					lockedImage.gameObject.SetActive(true);
					triggerChance.text = string.Format("{0} {1}%", Game.instance.text.GetText("activation", true, true, false), pvpPowerInfo.pvpPowerData.probability * 100);
					// The quest uid is the hero uid plus storyReq as two digits: storyReq 3
					// appends "03". Below the quest's level the card shows the required level;
					// otherwise it shows the mission to complete.
					QuestData quest = Game.instance.data.FindQuest((hero.Uid.value + string.Format("{0:00}", pvpPowerInfo.storyReq)));
					if (hero.Level < quest.level)
					{
						unlockLevel.text = string.Format(Game.instance.text.GetText("require_lv", true, true, false), quest.level);
					}
					else
					{
						unlockLevel.text = string.Format(Game.instance.text.GetText("complete_character_mission", true, true, false), Utils.FormatToRoman((int)pvpPowerInfo.storyReq));
					}
					skill.SetMaterial("disabled");
					skillLevel.SetMaterial("disabled");
					description.SetMaterial("disabled");
					image.SetMaterial(_powersDesaturate);
					background.material = grayMat;
					background.color = grayColor;
					skill.color = new Color(1f, 1f, 1f, 0.75f);
				}
				UpdateGrid();
			}
		}

		/// <summary>
		/// Target offsets from the power's comma list are placed on the blocks array around a hero
		/// cell, with the hero at index 2 by default. The suggested-slots hint is also built here.
		/// </summary>
		private void UpdateGrid()
		{
			// Every block is hidden first, so cells lit for an earlier power don't stay visible.
			foreach (var block in blocks)
			{
				block.gameObject.SetActive(false);
			}

			var isAlly = pvpPowerInfo.pvpPowerData.targetTeam == "ally";
			var offsets = pvpPowerInfo.pvpPowerData.targetOffsets.Split(',');
			var offsetsX = new System.Collections.Generic.List<int>();
			for (int i = 0; i < offsets.Length; i++)
			{
				offsetsX.Add(Convert.ToInt32(offsets[i]));
			}
			var maxOffset = 0;
			var maxOffsetPos = 0;
			var maxOffsetNeg = 0;
			var heroX = 2;
			var containsCenter = false;

			foreach (var offset in offsetsX)
			{
				if (offset == 0)
					containsCenter = true;

				if (Math.Abs(offset) > Math.Abs(maxOffset))
					maxOffset = offset;

				if (offset > maxOffsetPos && offset > 0)
					maxOffsetPos = offset;

				if (offset < maxOffsetNeg && offset < 0)
					maxOffsetNeg = offset;
			}

			// When the farthest offset is beyond 2, the hero cell is moved so that target lands on
			// the edge index. An offset of +3 puts the hero at 1, and -4 puts it at 4.
			if (Math.Abs(maxOffset) > 2)
			{
				if (maxOffset > 0)
				{
					heroX = 4 - maxOffset;
				}
				else
				{
					heroX = Math.Abs(maxOffset);
				}
			}

			// get the slot ranges for the hint
			string slotString = string.Empty;
			var negOffset = 0;
			var posOffset = 4;
			// Slot ranges are shown 1-based. For offsets "-1,1,2" the range is 2 to 5 minus 2, so
			// "2-3". With only negative offsets it runs to 5, and with only 0 it is "1-5". Equal
			// ends show a single number.
			if (maxOffsetPos > 0)
			{
				negOffset = maxOffsetNeg < 0 ? Math.Abs(maxOffsetNeg) : 0;
				posOffset = 4 - maxOffsetPos;
			}
			else if (maxOffsetNeg < 0)
			{
				negOffset = Math.Abs(maxOffsetNeg);
				posOffset = 4;
			}

			slotString = negOffset != posOffset ? string.Format("{0}-{1}", negOffset + 1, posOffset + 1) : (negOffset + 1).ToString();
			suggestedSlots.text = string.Format(Game.instance.text.GetText("suggested_slots", true, true, false), slotString);

			for (int i = 0; i < offsetsX.Count; i++)
			{
				// For offsets "-1,1,2" with the hero at 2, blocks 1, 3 and 4 are lit.
				var idx = heroX + offsetsX[i];
				blocks[idx].gameObject.SetActive(true);
				blocks[idx].isAlly = isAlly;
				blocks[idx].isHero = false;
				blocks[idx].disableHero = false;
			}

			// The hero cell is set after the target loop, so isHero ends true even when offset 0
			// lit it as a target. Without a 0 offset its fill is hidden.
			blocks[heroX].gameObject.SetActive(true);
			blocks[heroX].isHero = true;
			blocks[heroX].disableHero = !containsCenter;
			blocks[heroX].isAlly = isAlly;

			// Every block is refreshed, including hidden ones, so their flags and sprites stay
			// current.
			for (int i = 0; i < blocks.Length; i++)
			{
				blocks[i].UpdateBlock();
			}
		}
		#endregion
	}
}
