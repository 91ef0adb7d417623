/*
 * Shows one quest's reward once, at Start. It finds the reward data by quest uid and picks a
 * layout by its type: an item with its quality and quantity, a coin or gem icon with quantity, or
 * a recipe item labelled as a recipe. Nothing changes when questInfo has no quest data.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bellanor
{
public class QuestRewardControl : Control
{
	// rewards
	public RectTransform 		itemContent;
	public ItemControl			itemPrefab;
	private ItemControl			itemControl;

	public Image				questRewardImage;
	public TextMeshProUGUI		questRewardQty;
	public TextMeshProUGUI		questRewardText;    
	
	public QuestInfo questInfo { get; set; }

	protected override void Start()
	{
		base.Start ();
		UpdateUI();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	void UpdateUI()
	{
		if (questInfo.questData != null)
		{
			QuestRewardData questRewardData = Game.instance.data.FindQuestRewardData(questInfo.questData.uid);
			if (questRewardData.type == QuestRewardData.Type.Item)
			{
				itemContent.gameObject.SetActive(true);
				// The item control is cloned into itemContent once and reused if UpdateUI runs
				// again.
				if (itemControl == null)
				{
					itemControl = Control.Clone(itemPrefab, true);
					itemControl.SetParent(itemContent);
				}
				// Quality is set only for item rewards; a recipe keeps whatever quality the
				// control already had.
				itemControl.quality = Convert.ToInt32(questRewardData.quality);
				itemControl.data = Game.instance.data.FindItem(questRewardData.uid);
				questRewardQty.text = questRewardData.qty.ToString();

			}
			else if (questRewardData.type == QuestRewardData.Type.Gold)
			{
				// Gold and gems hide the item slot and show their icon on questRewardImage
				// instead.
				itemContent.gameObject.SetActive(false);
				questRewardImage.sprite = Game.instance.assets.GetTexture("icon_coin");
				questRewardQty.text = questRewardData.qty.ToString();
			}
			else if (questRewardData.type == QuestRewardData.Type.Gems)
			{
				itemContent.gameObject.SetActive(false);
				questRewardImage.sprite = Game.instance.assets.GetTexture("icon_gem");
				questRewardQty.text = questRewardData.qty.ToString();
			}
			else if (questRewardData.type == QuestRewardData.Type.Recipe)
			{
				itemContent.gameObject.SetActive(true);
				if (itemControl == null)
				{
					itemControl = Control.Clone(itemPrefab, true);
					itemControl.SetParent(itemContent);
				}
				itemControl.data = Game.instance.data.FindItem(questRewardData.uid);
				questRewardQty.text = string.Format("{0}", Game.instance.text.GetText("recipe", true));
			}
			questRewardText.text = Game.instance.text.GetText("reward", true);
		}
	}

}
}
