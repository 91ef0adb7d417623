/*
 * Shows one floor of an adventure quest as a toggle button with its reward, and locks floors
 * beyond the one the user has reached. The control reads a QuestInfo from its data and listens to
 * that quest's floor and questers, refreshing through UpdateUI whenever either changes. A click
 * writes this control's floorIndex into the shared floor value. Each floor control then compares
 * that value with its own index to decide whether it is selected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class AdventureFloorControl : SelectableObjectControl 
	{
		public ButtonToggleController floorButton;
		public Image lockImage;
		public Sprite buttonSelected;
		public Sprite buttonNormal;

		public RectTransform rewardContent;
		public ItemControl itemPrefab;
		private ItemControl itemControl;

		public RectTransform itemContent;
		public TextMeshProUGUI rewardQuantity;

		/// <summary>
		/// Floor number starting at 1; the lock rule and the reward lookup both key off it.
		/// </summary>
		public long floorIndex { get; set; }

		QuestInfo questInfo { get { return data as QuestInfo; } }

		AdventureRewardData _adventureRewardData;
		/// <summary>
		/// Looks up the reward again on every access, keyed by adventure uid and floor, so the
		/// backing field only holds the latest result.
		/// </summary>
		AdventureRewardData adventureRewardData 
		{ 
			get
			{ 
				_adventureRewardData = Game.instance.data.FindAdventureRewardData(questInfo.adventureData.uid, floorIndex);
				return _adventureRewardData;
			}
		}

		/// <summary>
		/// Floor 1 is open whenever the quest has adventure data. A higher floor is locked when it
		/// exceeds the user's "&lt;uid&gt;_max_floor" modifier: with a maximum of 3, floors 4 and 5
		/// are locked. If there is no adventure data, the floor is locked.
		/// </summary>
		bool isLocked
		{
			get 
			{ 
				if(questInfo.adventureData != null)
				{
					if (floorIndex == 1)
					{
						return false;
					}
					else
					{
						return floorIndex > (long)Game.instance.user.Modifier.value[questInfo.adventureData.uid+"_max_floor"];
					}
				}
				else
				{
					return true;
				}
			}
		}

		bool isNextLocked
		{
			get
			{
				if(questInfo.adventureData != null)
				{
					return floorIndex > (long)Game.instance.user.Modifier.value[questInfo.adventureData.uid+"_max_floor"];
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Data must already be a QuestInfo here; the same handlers are removed again in OnDestroy.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			questInfo.floor.onChange += OnFloorChange;
			questInfo.questers.onChange += OnQuestersChange;
			questInfo.questers.onChildChange += OnQuestersChange;

			floorButton.onClick.AddListener(OnClick);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			questInfo.floor.onChange -= OnFloorChange;
			questInfo.questers.onChange -= OnQuestersChange;
			questInfo.questers.onChildChange -= OnQuestersChange;

			floorButton.onClick.RemoveListener(OnClick);
		}

		void OnFloorChange (object sender, CallbackArg e)
		{
			// Every floor control sharing this QuestInfo receives the change, so only the one
			// whose index matches the new floor stays selected.
			selected = (questInfo.floor == floorIndex);

			UpdateUI();
		}

		void OnQuestersChange (object sender, CallbackArg e)
		{
			UpdateUI();
		}

		protected override void OnUpdateUI()
		{
			// update individual floor button here

			bool _isLocked = isLocked;

		    floorButton.interactable = !isLocked;
			// A forced reward overrides the lock: only the floor whose reward uid matches it stays
			// interactable.
			if(Game.instance.user.ForceSelectQuestReward != null)
			{
				floorButton.interactable = Game.instance.user.ForceSelectQuestReward == adventureRewardData.uid;
			}

			itemContent.gameObject.SetActive(false);

			lockImage.gameObject.SetActive(_isLocked);
			rewardQuantity.gameObject.SetActive(!_isLocked);

			rewardContent.gameObject.name = "Reward"+ adventureRewardData.uid; 
			//check if reward is item or recipe then show.
			if(!_isLocked)
			{
				switch (adventureRewardData.type)
				{
					case AdventureRewardData.Type.Item:
					{
						// Quantity reads "x3" when min and max are both 3, and "x2-5" for a range
						// of 2 to 5.
						rewardQuantity.text = string.Format("x{0}", adventureRewardData.minQty.ToString() + (adventureRewardData.minQty != adventureRewardData.maxQty? "-" + adventureRewardData.maxQty : string.Empty));
						itemContent.gameObject.SetActive(true);

						ItemData itemData = Game.instance.data.FindItem(adventureRewardData.uid);

						// The item control is cloned once and reused on later refreshes, only its
						// data being replaced.
						if(itemControl == null)
						{
							itemControl = Clone<ItemControl>(itemPrefab, true);
							itemControl.SetParent(itemContent);
						}

						itemControl.data = itemData;
					}
					break;
					case AdventureRewardData.Type.Recipe:
						{
							itemContent.gameObject.SetActive(true);

							ItemData itemData = Game.instance.data.FindItem(adventureRewardData.uid);
							if(itemControl == null)
							{
								itemControl = Clone<ItemControl>(itemPrefab, true);
								itemControl.SetParent(itemContent);
							}

							itemControl.data = itemData;
						}
						break;
				}
			}
		}

		//what happen when click on each individual floor button

		void OnClick()
		{
			questInfo.floor.value = floorIndex;
		}
	}
}
