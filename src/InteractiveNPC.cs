/*
 * Configures an interactive NPC: its assets, text keys, talk behaviour and spawn timing, all with
 * defaults. The interaction count lives in the game cookie under "InteractionCount_" plus Uid.
 * Dialog keys are handed out in a loop.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;
using Bellanor;

namespace Bellanor {
public class InteractiveNPC : NetworkObject {
	public enum ESpawnTrigger {
		Timer,
	}

	public enum EOnTalkedToAction {
		Stay,
		LeaveScene,
	}

	public enum EPlaySpeechBubbleSoundInstruction {
		AlwaysPlay,
    DontPlay,
    PlayUntilFirstInteraction,
	}

  public Bellanor.NPC.NPCBehaviour DefaultBehaviour = new Bellanor.NPC.NPCBehaviour();

  public string Uid = "yue";
  public string MiniAsset = "yue";
  public string HdAsset = "yue_dialog";
  public string Level = "55";
  public string Name = "yue_name";
  public string Class = "class_fighter";
  public List<string> Dialog = new List<string>() { "yue_speech_intro1", "yue_speech_intro2", "yue_speech_intro3" };
  public string Background = "yue_description";
  
  public EOnTalkedToAction OnTalkedToAction = EOnTalkedToAction.LeaveScene;

  public ESpawnTrigger SpawnTrigger;
  public float SpawnDelay = 30.0f;
  public float LastSpawnTime = -30.0f;

  public int WanderingWaypointGroupIndex;

  public bool InScene { get; set; }

  private int m_nextDialogIndex = 0;

  /// <summary>
  /// -1 means the count has not been read yet. The first read loads it from the cookie, with 0 as
  /// the default.
  /// </summary>
  private int m_interactionCount = -1;
	public int InteractionCount {
    get {
      if (m_interactionCount < 0) {
        m_interactionCount = Game.instance.gameCookie.GetInt("InteractionCount_" + Uid, 0);
      }
      return m_interactionCount;
    }
	}

  public int IncrementInteractionCount() {
    m_interactionCount = InteractionCount + 1;
    Game.instance.gameCookie.SetInt("InteractionCount_" + Uid, m_interactionCount);
    // The flush writes the new count at once, so it survives a restart.
    Game.instance.gameCookie.Flush();
    return m_interactionCount;
  }

  /// <summary>
  /// Despite the name, keys come in list order and wrap around. With three keys, the order is
  /// intro1, intro2, intro3, intro1. An empty Dialog list fails on indexing.
  /// </summary>
  public string GetRandomDialogKey() {
    string key = Dialog[m_nextDialogIndex];
    m_nextDialogIndex++;
    if (m_nextDialogIndex >= Dialog.Count) {
      m_nextDialogIndex = 0;
    }

    return key;
  }
}
}
