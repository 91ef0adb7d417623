/*
 * States of the result screen, in order. Init fills the panel, then the bottom slide plays, then
 * heroes are told to return one by one half a second apart. After that come hero xp, a
 * pass-through pick-reward step, the top slide and the gold count-up. Idle comes last: it releases
 * the click catcher and returns Continue for good. Each Update returns Continue to stay or names
 * the next state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{

public class QuestResultState : State
{
	public QuestResultMachine Machine => _Machine as QuestResultMachine;
}

 // Start

public class QuestResultInit : QuestResultState
{
	private AdventureData 	_advData;
	private QuestData 		_qstData;
	private Customer 		_leader;

	private QuestResultControl UI => Machine.Context;
	private Quest			quest => Machine.quest;

	/// <summary>
	/// Each lookup runs once, keyed by quest uid, and is cached; leader is the first party member.
	/// </summary>
	private AdventureData 	advData => _advData ?? (_advData = Game.instance.data.FindAdventure(quest.Uid));
	private QuestData 		qstData => _qstData ?? (_qstData = Game.instance.data.FindQuest(quest.Uid));
	private Customer 		leader  => _leader 	?? (_leader  = Game.instance.user.FindCustomerByUid(quest.Party[0]));

	protected override void TransitionIn(State previous)
	{
		base.TransitionIn(previous);

		UpdateUI();
	}
	protected override Result Update()
	{
		return Result.TransitionTo<QuestResultSlideBottom>();
	}

	private void UpdateUI()
	{
		// mouse collider
		UI.clickCatcher.enabled = true;

		// Adventures succeed if any quester is alive, stories only if all are: with 3 questers and
		// 1 alive, an adventure succeeds and a story fails.
		bool hasSucceeded = false;
		if (Machine.quest.Type == "adventure")
		{
			UI.goldImage.gameObject.SetActive			(true);
			UI.gemsImage.gameObject.SetActive			(false);

			hasSucceeded = Machine.quest.Status.Count(x => x.alive) > 0;
			UI.questName.text 							= advData.name;
			UI.storyQuestName.text = string.Empty;
			UI.questAdventureImage.sprite				= Game.instance.assets.GetTexture((string)quest.Uid);
			UI.questStoryImage.enabled 					= false;
		}
		else if (Machine.quest.Type == "story")
		{
			UI.goldImage.gameObject.SetActive			(false);
			UI.gemsImage.gameObject.SetActive			(true);

			hasSucceeded = Machine.quest.Status.Count(x => x.alive) == Machine.quest.Status.Count;
			UI.questName.text 							= Game.instance.text.GetQuestsText(qstData);
			// Story label combines the leader's formatted name with the leader's story value in
			// Roman numerals.
			UI.storyQuestName.text = string.Format(Game.instance.text.GetText("quest_leader", true), Utils.FormatTitle(leader.data.name), Utils.FormatToRoman(Convert.ToInt32((long)leader.Story)));
			UI.questStoryImage.sprite					= Game.instance.assets.GetTexture(leader.headTextureName);
			UI.questAdventureImage.enabled				= false;
		}

		// gold
		UI.goldText.text 								= "0";
		
		// success anim content
		UI.successAnimContent.gameObject.SetActive		(hasSucceeded);

		// title
		UI.titleText.fontSharedMaterial 				= hasSucceeded ? UI.successMat : UI.failMat;
		UI.earnedText.text								= Game.instance.text.GetText("you_earned", true);
		UI.titleText.text               				= hasSucceeded ? Game.instance.text.GetText("quest_success", true) : Game.instance.text.GetText("quest_failure", true);

		// chest reward
		if (UI.chest != null)
		{
			UI.chestPanel.gameObject.SetActive(true);

			ItemControl fab = Control.Clone(UI.itemPrefab);

			// set data
			fab.data = UI.chest;
			fab.SetParent(UI.chestContent);

			UI.openChestButton.text = Game.instance.text.GetText("open", true).ToUpper();
		}
		else
		{
			UI.chestPanel.gameObject.SetActive(false);
		}


		// set questers
		UI.questersList = new List<QuesterResultControl>();
		// One result control per status entry, paired with the party member at the same index, so
		// Party needs at least as many entries as Status. The third argument is true only for
		// index 0 of a story quest; the fourth only for a successful story quest.
		for(int j = 0; j < quest.Status.Count; j++)
		{
			QuesterResultControl fabQR = Control.Clone(UI.questerResultPrefab);

			// set data
			fabQR.data = new QuesterResultControl.QuesterResultInfo(
				quest.Status[j],
				Game.instance.user.FindCustomerByUid(quest.Party[j]),
				j == 0 && quest.Type == "story",
				hasSucceeded && quest.Type == "story");

			UI.questersList.Add(fabQR);

			fabQR.SetParent(UI.questersContent);
		}
	}
}

public class QuestResultHeroXp : QuestResultState
{
	protected override void TransitionIn(State previous)
	{
		base.TransitionIn(previous);

		foreach (var qsrControl in Machine.questersList)
		{
			// Flags each hero's own machine for xp and moves on next tick without waiting for
			// them.
			qsrControl.machine.transitionToXp = true;
		}
	}
	protected override Result Update()
	{
		return Result.TransitionTo<QuestResultPickReward>();
	}
}

public class QuestResultPickReward : QuestResultState
{
	protected override Result Update()
	{
		return Result.TransitionTo<QuestResultSlideTop>();
	}
}

public class QuestResultHeroReturn : QuestResultState
{
	/// <summary>
	/// Index of the next hero to send back. With 3 heroes, indices 0, 1 and 2 are flagged 0.5 s
	/// apart through a timer state that enters the next index; index 3 moves on to xp.
	/// </summary>
	private int _heroIndex;
	
	public QuestResultHeroReturn(int heroIndex)
	{
		_heroIndex = heroIndex;
	}
	protected override void TransitionIn(State previous)
	{
		base.TransitionIn(previous);
	}
	protected override Result Update()
	{
		if(_heroIndex < Machine.questersList.Count){
			Machine.questersList[_heroIndex].machine.transitionToReturn = true;
			return Result.TransitionTo(new TimerUtils.CallbackInState(0.5f, new QuestResultHeroReturn(_heroIndex + 1)));
		} else {
			return Result.TransitionTo<QuestResultHeroXp>();
		}
	}
}

public class QuestResultGold : QuestResultState
{
	protected override void TransitionIn(State previous)
	{
		base.TransitionIn(previous);
		// The duration scales with speed. If the base speed is 1, this machine's speed is 0.33, so
		// 0.2 / 0.33 gives about 0.61 s.
		Machine.Context.TweenGold(0.2f / Machine.animationSpeed);
	}

	protected override Result Update()
	{
		return Machine.Context.goldTweener.IsTweening ? Result.Continue : Result.TransitionTo<QuestResultIdle>();
	}
}

// transitions

public class QuestResultSlideTop : QuestResultState
{
	protected override void TransitionIn(State previous)
	{
		base.TransitionIn(previous);
		// Clip speed is set before playing; StopAll stops other clips, and Update waits until
		// nothing plays.
		Machine.anim[Machine.Context.slideTop.name].speed = Machine.animationSpeed;
		Machine.anim.Play(Machine.Context.slideTop.name, PlayMode.StopAll);
	}

	protected override Result Update()
	{
		return Machine.anim.isPlaying ? Result.Continue : Result.TransitionTo<QuestResultGold>();
	}
}

public class QuestResultSlideBottom : QuestResultState
{
	protected override void TransitionIn(State previous)
	{
		base.TransitionIn(previous);
		Machine.anim[Machine.Context.slideBottom.name].speed = Machine.animationSpeed;
		Machine.anim.Play(Machine.Context.slideBottom.name, PlayMode.StopAll);
	}

	protected override Result Update()
	{
		return Machine.anim.isPlaying ? Result.Continue : Result.TransitionTo(new QuestResultHeroReturn(0));
	}
}

public class QuestResultIdle : QuestResultState
{
	protected override void TransitionIn(State previous)
	{
		base.TransitionIn(previous);
		// Turns off the click catcher once all steps are done.
		Machine.Context.clickCatcher.enabled = false;
	}
	protected override Result Update()
	{
		return Result.Continue;
	}
}
}
