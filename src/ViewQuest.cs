/*
 * Shows one of two screens, chosen at show time by whether quest is set. With no quest, the setup
 * screen gets questData, or adventureData when questData is null. With a quest, the result screen
 * gets the quest and chest and plays success or failure music. StartQuest and StartAdventure send
 * the start command for the first free quest, and the server's reply closes this view and any
 * tavern patron view.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor {
  public class ViewQuest : View {
    public QuestControl questPrefab = null;
    public QuestResultControl questResultPrefab = null;

    private QuestControl questControl = null;
    private QuestResultControl questResultControl = null;

    public QuestData questData {
      get;
      set;
    }

    public AdventureData adventureData {
      get;
      set;
    }

    public Quest quest {
      get;
      set;
    }

    public InventoryItemProxy chest {
      get;
      set;
    }

    // Set by PveControl (the city PvE event) and ViewPveProgress (redeploy after the progress
    // graph); QuestControl has no PvE setup yet, so nothing reads them here.
    public PveInfo pveInfo {
      get;
      set;
    }

    public bool isFromPveControl {
      get;
      set;
    }

    public bool redeployed {
      get;
      set;
    }

    /// <summary>
    /// Shared by both start calls; each call subscribes OnCloseView, which removes itself on the
    /// reply.
    /// </summary>
    private ServerCommand _command = new ServerCommand();

    protected override void OnViewInit() {
    }

    protected override void OnViewShutdown() {
      // Unlocks gold on the player HUD whenever this view shuts down.
      Game.instance.playerHud.isGoldLocked = false;
      WindowManager.instance.RemoveCurrentFullScreenWindow();
    }

    protected override void OnViewShow() {
      if(quest == null) {
        questControl = Control.Clone<QuestControl>(questPrefab, false);
        WindowManager.instance.SetFullScreenWindow(questControl, false);

        if (questData != null) {
          questControl.questData = questData;
        } else if (adventureData != null) {
          questControl.adventureData = adventureData;
        }
      }
      else {
        questResultControl = Control.Clone<QuestResultControl>(questResultPrefab, false);
        WindowManager.instance.SetFullScreenWindow(questResultControl, false);

        questResultControl.quest = quest;

        bool success;
        // Story quests succeed only when every status entry is alive; other quests succeed when at
        // least one is. With 1 of 3 alive, a story quest fails and any other quest succeeds.
        if (quest.Type == "story") {
          success = quest.Status.Count(x => x.alive) == quest.Status.Count;
        } else {
          success = quest.Status.Count(x => x.alive) >= 1;
        }

        if (success) {
          Game.instance.soundManager.PlayMusicWithPriority(eMusicId.eMusic_QuestSuccess, eMusicPriority.high);
        } else {
          Game.instance.soundManager.PlayMusicWithPriority(eMusicId.eMusic_QuestFailure, eMusicPriority.high);
        }

        questResultControl.chest = chest;
      }
    }

    protected override void OnViewHide() {

    }

    /// <summary>
    /// When no quest is free nothing is sent, and the view stays open.
    /// </summary>
    public void StartAdventure(AdventureData adventure, long floor, List<Dictionary<string, object>> adventurers) {
      Quest quest = Game.instance.user.FindFreeQuest();
      if(quest != null) {
        _command.onServerResponseEvent += OnCloseView;
        _command.Send("command", "StartQuest", "adventure", adventure.uid, "floor", floor, "quest", quest.Index, "adventurers", adventurers);
      }
    }

    public void StartQuest(QuestData quest, List<Dictionary<string, object>> adventurers) {
      Quest q = Game.instance.user.FindFreeQuest();
      if (q != null) {
        _command.onServerResponseEvent += OnCloseView;
        // A hero quest is identified by its hero, while an adventure sends its uid and floor.
        _command.Send("command", "StartQuest", "hero", quest.hero, "quest", q.Index, "adventurers", adventurers);
      }
    }

    private void OnCloseView() {
      _command.onServerResponseEvent -= OnCloseView;
      Exit();
    }

    private void Exit() {
      // Also closes the tavern patron view if one exists.
      ViewClose();
      var viewTavern = Game.instance.views.GetView<ViewTavernPatron>();
      if (viewTavern != null) {
        viewTavern.ViewClose();
      }
    }
  }
}
