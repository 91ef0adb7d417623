/*
 * Shows one unlock step of an item: a progress slider, the required crafting count, and one panel
 * chosen by the unlock type. The caller supplies the unlock through the base data field (read as
 * ItemUnlockData) and sets ii and progress. OnUpdateUI reads these, turns on the panel for the
 * type and fills it. One ItemControl is cloned when first needed by ParentItemControl and then
 * moved between slots. Tooltip text is built during the update and shown when the button is
 * clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
	public class DetailItemProgressControl : ObjectControl
	{
		public Slider progressBar;
		public RectTransform unlockCenter;
		public ImageLoader unlockCenterImage;
		public TextMeshProUGUI unlockCenterText;
		public RectTransform unlockLeft;
		public ImageLoader unlockLeftImage;
		public TextMeshPro unlockLeftText;
		/// <summary>
		/// Indexed by uData.bonusQuantity in the Power and PvPPower cases, so it needs an entry for
		/// every quality value that can appear there.
		/// </summary>
		public Material[] qualitiesMat;
		public RectTransform unlockRecipe;
		public RectTransform unlockRecipeItemContent;
		public RectTransform unlockMasterRecipe;
		public RectTransform unlockMasterRecipeItemContent;
		public ImageLoader unlockMasterRecipePowerImage;
		public TextMeshProUGUI unlockMasterRecipePowerText;
		public TextMeshProUGUI unlockPowerSeparator;
		public TextMeshProUGUI unlockPowerItemQuality;
		public TextMeshProUGUI unlockPowerRank;
		public TextMeshProUGUI unlockDescription;
		public TextMeshProControl craftingText;
		public ButtonController tooltipButton;
		public TooltipControl tooltipPrefab;
		public ItemControl itemPrefab;
		private ItemControl itemControl;
		/// <summary>
		/// Set only by the Power and PvPPower cases, and only when their power data is found;
		/// OnTooltip shows nothing while it is null or empty.
		/// </summary>
		private string _tooltipDescription;

		//	Properties
		private ItemUnlockData uData { get { return base.data as ItemUnlockData; } }
		public InventoryItem ii { get; set; }
		public float progress { get; set; }

		//	Override
		protected override void Initialize()
		{
			//	Base
			base.Initialize();

			//	Button Messages
			tooltipButton.onClick.AddListener(OnTooltip);
		}

		/// <summary>
		/// Removes the listener that Initialize added and hides all four panels, so the next data
		/// starts with every panel hidden.
		/// </summary>
		protected override void Shutdown()
		{
			//	Base
			base.Shutdown();

			//	Data
			data = null;
			ii = null;
			progress = 0f;
			if (itemControl != null)
			{
				// The item control itself is kept for reuse, so its data is cleared to stop it
				// showing the old item.
				itemControl.data = null;
			}

			//	Disable
			unlockCenter.gameObject.SetActive(false);
			unlockLeft.gameObject.SetActive(false);
			unlockRecipe.gameObject.SetActive(false);
			unlockMasterRecipe.gameObject.SetActive(false);

			//	Button Messages
			tooltipButton.onClick.RemoveListener(OnTooltip);
		}

		protected override void OnUpdateUI()
		{
			// With no data set, nothing is refreshed and the UI keeps its previous values.
			if (data != null)
			{
				//	Progress
				progressBar.value = progress;

				//	Crafting
				craftingText.text = Utils.FormatNumber(uData.required, ',');
				// The "normal" material is used only while progress is exactly 0; any progress at
				// all switches to "disabled".
				craftingText.SetMaterial(progress == 0f ? "normal" : "disabled");

				//	Clear
				unlockDescription.text = string.Empty;
				// Cleared before the switch so that only a case which finds power data turns the
				// tooltip on again.
				tooltipButton.interactable = false;

				//	Type
				switch (uData.type)
				{
					case ItemUnlockData.Type.Power:
					{
						//	Enable
						unlockMasterRecipe.gameObject.SetActive(true);

						//	Item
						if (itemControl != null)
						{
							// Power types show no item: the control is moved into the content
							// slot, the reference is dropped, and the control is destroyed with
							// the slot's other children, so a later Quality, Recipe or Resource
							// update clones a new one.
							itemControl.SetParent(unlockMasterRecipeItemContent);
						}
						itemControl = null;
						Utils.DestroyChildren(unlockMasterRecipeItemContent, true);

						//	Retrieve power string
						string rankSuffix = uData.bonus.Substring(uData.bonus.Length - 1);
						int rank = 0;
						bool isRoman = int.TryParse(rankSuffix, out rank);
						string powerToUse = isRoman ? uData.bonus.Substring(0, uData.bonus.Length - 1) + "1" : uData.bonus;

						//	Text
						unlockMasterRecipePowerImage.LoadAsync(powerToUse);
						string powerName = Game.instance.text.GetPowerName(powerToUse);

						//	Set
						unlockPowerRank.text = rank > 0 ? string.Format("<size=-10>{0}", Utils.FormatToRoman(rank)) : string.Empty;
						unlockMasterRecipePowerText.text = string.Format("{0}{1}", powerName, rank > 0 ? string.Format(" {0}", Utils.FormatToRoman(rank)) : string.Empty);
						unlockPowerItemQuality.text = Game.instance.text.GetText("item_quality_" + uData.bonusQuantity);
						// bonusQuantity picks both the quality text key and the material for that
						// quality.
						unlockPowerItemQuality.fontSharedMaterial = qualitiesMat[uData.bonusQuantity];

						//	Tooltip
						PowerData powerData = Game.instance.data.FindPower(uData.bonus);
						if (powerData != null)
						{
							tooltipButton.interactable = true;
							string text = string.Format("{0}\n{1}", powerName, Game.instance.text.GetPowerDescription(powerData));
							// If the text has a "%", the modifier is shown as a whole positive
							// percentage, so 0.25 and -0.25 both become "25". Otherwise the raw
							// value is inserted. The format runs over the name and the description
							// together.
							bool isPercent = Utils.FastIndexOf(text, "%") >= 0;
							_tooltipDescription = string.Format(text, isPercent ? Mathf.Abs(Mathf.RoundToInt((float)powerData.modifierValue * 100f)).ToString() : powerData.modifierValue.ToString());

							//	Add conditions
							if (powerData.condition == "leader")
							{
								// The condition is added after formatting, so any braces in it are
								// not treated as placeholders.
								_tooltipDescription += " " + Game.instance.text.GetText("power_condition_leader");
							}
						}

						break;
					}

					case ItemUnlockData.Type.PvPPower:
					{
						//	Enable
						unlockMasterRecipe.gameObject.SetActive(true);

						//	Item
						if (itemControl != null)
						{
							itemControl.SetParent(unlockMasterRecipeItemContent);
						}
						itemControl = null;
						Utils.DestroyChildren(unlockMasterRecipeItemContent, true);

						//	Retrieve power string
						string rankSuffix = uData.bonus.Substring(uData.bonus.Length - 1);
						int rank = 0;
						bool isRoman = int.TryParse(rankSuffix, out rank);
						string powerToUse = isRoman ? uData.bonus.Substring(0, uData.bonus.Length - 1) + "1" : uData.bonus;

						//	Text
						unlockMasterRecipePowerImage.LoadAsync(powerToUse);
						// As in the Power case, the lookup uses the full bonus, not powerToUse.
						PvpPowerData pvpData = Game.instance.data.FindPvPPower(uData.bonus);
						string powerName = Game.instance.text.GetPvpPowerName(pvpData);

						//	Set
						unlockPowerRank.text = rank > 0 ? string.Format("<size=-10>{0}", Utils.FormatToRoman(rank)) : string.Empty;
						unlockMasterRecipePowerText.text = string.Format("{0}{1}", powerName, rank > 0 ? string.Format(" {0}", Utils.FormatToRoman(rank)) : string.Empty);
						unlockPowerItemQuality.text = Game.instance.text.GetText("item_quality_" + uData.bonusQuantity);
						unlockPowerItemQuality.fontSharedMaterial = qualitiesMat[uData.bonusQuantity];

						//	Tooltip
						if (pvpData != null)
						{
							tooltipButton.interactable = true;
							string text = string.Format("{0}\n{1}",
								powerName,
								string.Format(Game.instance.text.GetPvpPowerDescription(pvpData), pvpData.probability * 100f));
							_tooltipDescription = text;
						}

						break;
					}

					case ItemUnlockData.Type.Price:
					{
						//	Enable
						unlockCenter.gameObject.SetActive(true);

						//	Data
						unlockCenterImage.LoadAsync("icon_coin");
						// bonus is shown as-is as a percentage: "10" becomes "+10%".
						unlockCenterText.text = string.Format("+{0}%", uData.bonus);
						unlockDescription.text = Game.instance.text.GetText("item_level_up_price_description");

						break;
					}

					case ItemUnlockData.Type.Quality:
					{
						//	Enable
						unlockMasterRecipe.gameObject.SetActive(true);

						//	Item
						ParentItemControl(unlockMasterRecipeItemContent);
						// For this type bonus holds the quality as a number; Convert.ToInt32
						// throws if it is not numeric. The inventory item ii is shown at that
						// quality.
						itemControl.quality = System.Convert.ToInt32(uData.bonus);
						itemControl.data = ii;

						//	Data
						unlockMasterRecipePowerImage.LoadAsync("invisible");
						unlockMasterRecipePowerText.text = string.Empty;
						unlockDescription.text = Game.instance.text.GetText("item_level_up_quality_description");
						unlockPowerItemQuality.text = string.Empty;
						// The separator is cleared only in this case; the other cases never set
						// it.
						unlockPowerSeparator.text = string.Empty;
						unlockPowerRank.text = string.Empty;

						break;
					}

					case ItemUnlockData.Type.Recipe:
					{
						//	Enable
						unlockRecipe.gameObject.SetActive(true);

						//	Item
						ParentItemControl(unlockRecipeItemContent);
						ItemData itemData = Game.instance.data.FindItem(uData.bonus);
						// Recipe items are always shown at quality 0.
						itemControl.quality = 0;
						itemControl.data = itemData;

						//	Data
						unlockDescription.text = Game.instance.text.GetText("item_level_up_new_recipe");

						break;
					}

					case ItemUnlockData.Type.Resource:
					{
						//	Enable
						unlockLeft.gameObject.SetActive(true);

						//	If item exists, display the item control, otherwise show the resource
						if (Game.instance.data.Items.ContainsKey(uData.bonus))
						{
							unlockLeftImage.LoadAsync("invisible");
							// When bonus names an item, the item control is placed inside the left
							// image slot, which loads "invisible"; otherwise bonus is loaded as
							// the image name.
							ParentItemControl(unlockLeftImage.GetComponent<RectTransform>());
							ItemData itemData = Game.instance.data.FindItem(uData.bonus);
							itemControl.quality = 0;
							itemControl.data = itemData;
						}
						else
						{
							unlockLeftImage.LoadAsync(uData.bonus);
						}

						//	Data
						unlockLeftText.text = string.Format("-{0}", uData.bonusQuantity);
						unlockDescription.text = Game.instance.text.GetText("item_level_up_resource_description");

						break;
					}

					case ItemUnlockData.Type.Time:
					{
						//	Enable
						unlockCenter.gameObject.SetActive(true);

						//	Data
						unlockCenterImage.LoadAsync("icon_time");
						unlockCenterText.text = string.Format("-{0}%", uData.bonus);
						unlockDescription.text = Game.instance.text.GetText("item_level_up_time_description");

						break;
					}
				}
			}
		}

		//	Helpers
		private void ParentItemControl(RectTransform rt)
		{
			//	Clone item control if it doesn't already exist
			if (itemControl == null)
			{
				// Created once and reused by later updates until a Power or PvPPower case destroys
				// it.
				itemControl = Control.Clone<ItemControl>(itemPrefab, true);
			}

			//	Set size
			itemControl.size = ItemControl.Size.Small;

			//	Set parent
			itemControl.SetParent(rt);
		}

		private void OnTooltip()
		{
			if (!string.IsNullOrEmpty(_tooltipDescription))
			{
				TooltipControl tooltipControl = Control.Clone<TooltipControl>(tooltipPrefab, false);
				// The tooltip is always anchored to the master recipe content, which is the panel
				// that the power cases use.
				tooltipControl.Init(unlockMasterRecipeItemContent, _tooltipDescription);
			}
		}
	}
}
