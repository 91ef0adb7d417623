/*
 * Runs the result screen shown after a quest ends. Start builds a state machine and has the game
 * scheduler tick it, instead of relying on Unity's own update. That machine drives the slide
 * animations, the hero results and the gold count-up. The panel also lets the player open a won
 * chest, close the quest view, skip animations by clicking, and pay gems to heal or repair all
 * heroes after a confirm dialog, which sends a server command. questersList is built by the
 * machine's first state, and the handlers and Update all loop over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bellanor
{
public class QuestResultControl : Control
{
	public Image								clickCatcher;
	public Button								clickCatcherButton;
	public TextMeshProUGUI						titleText;
	public Material								successMat;
	public Material								failMat;
	public RectTransform						successAnimContent;
	public TextMeshProUGUI						storyQuestName;
	public TextMeshProUGUI						questName;

	public TextMeshProUGUI						earnedText;
	public TextMeshProUGUI						goldText;
	public Image								goldImage;
	public Image								gemsImage;
	public Image								questStoryImage;
	public Image								questAdventureImage;
	public ButtonController						healAll;
	public ConfirmGemsPurchaseControl			healConfirm;
	public TextMeshProUGUI						healAllTitle;
	public ButtonController						repairAll;
	public ConfirmGemsPurchaseControl			repairConfirm;
	public TextMeshProUGUI						repairAllTitle;

	public RectTransform						chestPanel;
	public RectTransform						chestContent;
	public ItemControl							itemPrefab;
	public ButtonController						openChestButton;
	public ButtonController						exitButton;

	public RectTransform						questersContent;
	public QuesterResultControl					questerResultPrefab;

	public Animation							anim;
	public AnimationClip						slideBottom;
	public AnimationClip						slideTop;
	/// <summary>
	/// Created in Start with a back-reference to this control, so its states can read quest, anim,
	/// the lists and the panels.
	/// </summary>
	private QuestResultMachine					_machine;

	public MissingGemsControl					missingGemsPrefab;

	/// <summary>
	/// Counts goldText up from 0 through formatGold; the QuestResultGold state waits while it is
	/// tweening.
	/// </summary>
	public TextTweener 	goldTweener				{ get; set; }

	/// <summary>
	/// quest and chest are read by the machine's init state; a null chest hides the chest panel.
	/// </summary>
	public Quest		quest 					{ get; set; }
	public InventoryItemProxy chest				{ get; set; }

	public List<QuesterResultControl>			questersList { get; set; }

	protected override void Start()
	{
		base.Start();
		// init fsm
		_machine = new QuestResultMachine("QuestResult", this);
		// subscribe to events
		Game.instance.gameScheduler.RegisterUpdate(UpdateFsm, Scheduler.Priority.Fsm);
		// init gold tweener
		goldTweener = new TextTweener(goldText, 0, null, formatGold);
		// chest
		openChestButton.text = Game.instance.text.GetText("quest_chest_open", true);

		openChestButton.onClick.AddListener		(OnOpenChest);
		exitButton.onClick.AddListener			(OnExit);
		clickCatcherButton.onClick.AddListener	(OnClickCatcher);

        // With the free-chest flag set, the navigation bar is hidden while the result is open;
        // OnExit and OnDestroy show it again.
        if (Game.instance.user.FreeChest)
        {
            Game.instance.views.GetLayoutView<ViewNavigation>().GetNavigationControl().gameObject.SetActive(false);
        }

        healAllTitle.text = Game.instance.text.GetText("heal_all", true);
		repairAllTitle.text = Game.instance.text.GetText("repair_all", true);

		healAll.onClick.AddListener(OnHealAll);
		repairAll.onClick.AddListener(OnRepairAll);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// un-subscribe to events
		Game.instance.gameScheduler.UnregisterUpdate(UpdateFsm);

		openChestButton.onClick.RemoveListener	(OnOpenChest);
		exitButton.onClick.RemoveListener		(OnExit);
		clickCatcherButton.onClick.RemoveListener(OnClickCatcher);

		healAll.onClick.RemoveListener(OnHealAll);
		repairAll.onClick.RemoveListener(OnRepairAll);

		// Closing the quest view spawns each hero's particles first, the same steps OnExit takes.
		var view = Game.instance.views.GetView<ViewQuest>();
		if (view != null)
		{
			foreach (var questerResult in questersList)
			{
				questerResult.SpawnParticles();
			}
			view.ViewClose();
		}

		// Resets the quest only after the view is closed, since the teardown above still reads
		// questersList built from it.
		if (quest != null)
			quest.Reset();

        if (Game.instance.user.FreeChest)
        {
            Game.instance.views.GetLayoutView<ViewNavigation>().GetNavigationControl().gameObject.SetActive(true);
        }
    }

	/// <summary>
	/// Story quests count up only when every quester survived, to the first loot amount of the
	/// first status entry, over a fixed 1 second whatever duration is passed. Adventures sum gold
	/// over all status entries, e.g. 120 + 80 = 200, tweened over duration.
	/// </summary>
	public void TweenGold(float duration)
	{
		if (quest.Type == "story")
		{
			var result = quest.Status.Count(x => x.alive) == quest.Status.Count;
			if (result)
				goldTweener.TweenTo(quest.Status[0].loot[0].amount, 1.0f, TweenerEasing.Linear);
		}
		else
		{
			long totalGold = 0;
			foreach (var stat in quest.Status)
				totalGold += stat.gold;
			goldTweener.TweenTo(totalGold, duration, TweenerEasing.Linear);
		}
	}

	/// <summary>
	/// Ticked by the scheduler at Fsm priority; skipped until the machine reports it has started.
	/// </summary>
	private void UpdateFsm()
	{
		if (_machine.started)
			_machine.Update();
	}

	private void OnOpenChest()
	{
		// Stores the chest as the one being opened, closes the quest view, then moves the game
		// machine to the chest state.
		Game.instance.currentChestOpening = chest;
        
        Analytics.LogEvent("Chest:ViewOpen:ChestRecievedPopup");
        
        Game.instance.views.GetView<ViewQuest>().ViewClose();
		Game.instance.gameMachine.TransitionTo<StateChest>();
	}

	private void OnExit()
	{
		// Exit does nothing while the user's flag forbids closing the quest window.
		if (!Game.instance.user.CanCloseQuestWindow)
			return;
        
		var view = Game.instance.views.GetView<ViewQuest>();
		if (view != null)
		{
			foreach (var questerResult in questersList)
			{
				questerResult.SpawnParticles();
			}
			view.ViewClose();
		}

        if (Game.instance.user.FreeChest)
        {
            Game.instance.views.GetLayoutView<ViewNavigation>().GetNavigationControl().gameObject.SetActive(true);
        }
    }

	private string formatGold(double value)
	{
		// The tweener passes a double; it is cast to float, rounded, then abbreviated with one
		// decimal.
		return Utils.abreviateNumber(Utils.RealRound(Convert.ToSingle(value)), 1);
	}

	private void OnClickCatcher()
	{
		// Setting each clip's time to its length jumps it to its end: the two slide clips here and
		// each hero's three pop-in clips below. States waiting on the animation can then move on
		// at the next tick.
		_machine.anim[_machine.Context.slideTop.name].time = _machine.anim[_machine.Context.slideTop.name].length;
		_machine.anim[_machine.Context.slideBottom.name].time = _machine.anim[_machine.Context.slideBottom.name].length;

		foreach (QuesterResultControl questerResultControl in questersList)
		{
			questerResultControl.anim[questerResultControl.popIn.name].time = questerResultControl.anim[questerResultControl.popIn.name].length;
			questerResultControl.anim[questerResultControl.infoPopIn.name].time = questerResultControl.anim[questerResultControl.infoPopIn.name].length;
			questerResultControl.anim[questerResultControl.rewardPopIn.name].time = questerResultControl.anim[questerResultControl.rewardPopIn.name].length;
		}
	}
    
    void OnHealAll()
	{
		// Sums heal gem cost over heroes that exist, skipping controls with no hero.
		var totalHealCost = 0L;
		foreach(var questerControl in questersList)
		{
			if(questerControl.hero != null)
				totalHealCost += questerControl.hero.healGemCost;
		}

		// Gems must strictly exceed the total: with 50 gems and a cost of 50 the missing-gems
		// popup opens instead of the confirm dialog.
		bool enoughGems = (long) Game.instance.user.Gems > totalHealCost;
		if(enoughGems)
		{
			healConfirm.gameObject.SetActive(true);
			healConfirm.Init((result) => {
				if(result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
				{
					// After confirming, the request lists only heroes whose heal cost is above 0,
					// each with its uid and predicted gem cost.
					healAll.interactable = false;
					var data = new List<Dictionary<string, object>>();
					foreach(var questerControl in questersList)
					{
						if(questerControl.hero != null)
						{
							var healGemCost = questerControl.hero.healGemCost;
							if(healGemCost > 0)
							{
								var param = new Dictionary<string, object>();
								param.Add("customer", questerControl.hero.Uid);
								param.Add("gemsPrediction", healGemCost);
								data.Add(param);
							}
						}
					}

					Game.instance.ServerSend(new object[]
					{
						"command", "ResetAllHeroesCooldown",
						"heroes", data
					});
				}
			});	
		}
		else
		{
			// Clones the missing-gems prefab and shows it as the popup window.
			MissingGemsControl fab = Control.Clone<MissingGemsControl>(missingGemsPrefab);
			WindowManager.instance.SetPopupWindow(fab);
		}
		
		
	}

	void OnRepairAll()
	{
		var totalRepairCost = 0L;
		foreach(var questerControl in questersList)
		{
			// Only heroes with broken items add to the repair total.
			if((questerControl.hero != null) && questerControl.hero.HasBrokenItems)
				totalRepairCost += questerControl.hero.BrokenItemsRepairCost;
		}

		bool enoughGems = (long) Game.instance.user.Gems > totalRepairCost;
		if(enoughGems)
		{
			repairConfirm.gameObject.SetActive(true);
			repairConfirm.Init((result) => {
				if(result == ConfirmGemsPurchaseControl.DialogResult.Confirm)
				{
					repairAll.interactable = false;
					var data = new List<Dictionary<string, object>>();
					foreach(var questerControl in questersList)
					{
						if((questerControl.hero != null))
						{
							// One entry is sent per broken equipment piece, holding the hero uid,
							// the slot name from GetEquipmentType and a gem prediction from the
							// item's uid and quality.
							foreach (var kvp in questerControl.hero.equipments)
							{
								Customer.EquipmentType type = kvp.Key;
								var equipment = kvp.Value;
								if (equipment != null && (bool) equipment.broken)
								{
									var param = new Dictionary<string, object>();
									param.Add("hero", questerControl.hero.Uid);
									param.Add("equip", questerControl.hero.GetEquipmentType(type));
									param.Add("gemsPrediction", InventoryItem.CalculateRepairCost((string) equipment.uid, Convert.ToInt32((long) equipment.quality)));
									data.Add(param);
								}
							}
						}
					}
					Game.instance.ServerSend(new object[] 
					{
						"command", "RepairAllItems",
						"items", data
					});
				}
			});	
		}
		else
		{
			MissingGemsControl fab = Control.Clone<MissingGemsControl>(missingGemsPrefab);
			WindowManager.instance.SetPopupWindow(fab);
		}
	}
    
    /// <summary>
    /// Runs every frame. It recomputes both totals, writes them with comma grouping onto the
    /// buttons, and makes each button interactable only while its total is above 0.
    /// </summary>
    void Update()
	{
		var totalHealCost = 0L;
		var totalRepairCost = 0L;
		foreach(var questerControl in questersList)
		{
			if(questerControl.hero != null)
			{
				totalHealCost += questerControl.hero.healGemCost;
				if(questerControl.hero.HasBrokenItems)
					totalRepairCost += questerControl.hero.BrokenItemsRepairCost;
			}
		}

		healAll.text = Utils.FormatNumber(totalHealCost, ',');
		repairAll.text = Utils.FormatNumber(totalRepairCost, ',');

		healAll.interactable = totalHealCost > 0;
		repairAll.interactable = totalRepairCost > 0;
	}
}
}
