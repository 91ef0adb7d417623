/*
 * Defines an NPC behaviour as a looping list of sequence items, together with the item types that
 * list can hold. NPCBehaviour keeps only the list; the running position and the on/off switch live
 * in StateData, owned by each AI. Update moves to the next item when the current one reports
 * complete, stopping the old item and starting the new one, and wraps to the first item after the
 * last. Builder methods append items, so they must be called in the order the items should run.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor.NPC
{
    [Serializable]
    public class NPCBehaviour
    {
        public enum EOnPlayerInteracted
        {
            ContinueSequence,
            NewBehaviour
        }

        /// <summary>
        /// Per-AI progress through a behaviour: SequenceIndex selects the current item, and
        /// InteractiveNPCAI checks Active before each Update.
        /// </summary>
        public class StateData
        {
            public int SequenceIndex = 0;
            public bool Active = true;

            public InteractiveNPCAI AI { get; private set; }

            public StateData(InteractiveNPCAI ai)
            {
                AI = ai;
            }
        }

        public NPCSequenceItem_EnterScene EnterSceneInstruction;
        public List<NPCSequenceItem> SequenceItems = new List<NPCSequenceItem>();

        public NPCBehaviour OnPlayerInteractedBehaviour;

        /// <summary>
        /// Starts the item at the current index. SequenceItems must not be empty, or the indexer
        /// throws.
        /// </summary>
        public void Start(StateData stateData)
        {
            SequenceItems[stateData.SequenceIndex].Start(stateData.AI);
        }

        private void Next(StateData stateData)
        {
            NPCSequenceItem current = SequenceItems[stateData.SequenceIndex];
            if (current != null)
            {
                Debug.Log("Finished current " + current.GetType());
                current.Stop(stateData.AI);
            }

            // With three items, finishing index 2 makes it 3, which is not below the count, so the
            // index wraps to 0 and the first item starts again.
            stateData.SequenceIndex++;
            if (stateData.SequenceIndex < SequenceItems.Count)
            {
                current = SequenceItems[stateData.SequenceIndex];
                current.Start(stateData.AI);
            }
            else
            {
                stateData.SequenceIndex = 0;
                Start(stateData);
            }
        }

        public void Update(StateData stateData, float dt)
        {
            NPCSequenceItem current = SequenceItems[stateData.SequenceIndex];
            if (current != null)
            {
                // An item that is already complete is not updated. Instant items such as
                // DeactivateInteraction are passed on the frame after they start.
                if (!current.IsComplete(stateData.AI))
                {
                    current.Update(stateData.AI, dt);

                    // Completion is checked again right after Update, so a finished item hands
                    // over within the same frame.
                    if (current.IsComplete(stateData.AI))
                    {
                        Next(stateData);
                    }
                }
                else
                {
                    Next(stateData);
                }
            }
        }

        /// <summary>
        /// Empties the behaviour so the builder methods can describe a new one.
        /// </summary>
        public void Reset()
        {
            EnterSceneInstruction = null;
            SequenceItems.Clear();
            OnPlayerInteractedBehaviour = null;
        }

        /// <summary>
        /// Sets the entry instruction, which is not part of SequenceItems.
        /// </summary>
        public void EnterSceneAtRandomEntrance()
        {
            EnterSceneInstruction = new NPCSequenceItem_EnterScene();
            EnterSceneInstruction.EntryType = NPCSequenceItem_EnterScene.EEntryType.CHOOSE_RANDOM_ENTRANCE;
        }

        public void MoveToRandomWaypoint()
        {
            SequenceItems.Add(new MoveToRandomWaypoint());
        }

        /// <summary>
        /// Appends an item that turns on the AI's speech bubble with the given image when the
        /// sequence reaches it.
        /// </summary>
        public void ActivateSpeechBubble(string imageName, InteractiveNPC.EPlaySpeechBubbleSoundInstruction speechBubbleSoundInstruction)
        {
            SequenceItems.Add(new ActivateInteraction(imageName, speechBubbleSoundInstruction));
        }

        public void DeactivateSpeechBubble()
        {
            SequenceItems.Add(new DeactivateInteraction());
        }

        /// <summary>
        /// The wait is counted down by the dt passed to Update, which InteractiveNPCAI supplies as
        /// Time.deltaTime in seconds.
        /// </summary>
        public void Wait(float waitTime)
        {
            Wait waitItem = new Wait();
            waitItem.TimeToWait = waitTime;
            SequenceItems.Add(waitItem);
        }

        public void PlayAnimation(List<string> animations)
        {
            PlayAnimation playAnimation = new PlayAnimation();
            for(int i = 0; i < animations.Count; ++i)
            {
                playAnimation.Animations.Add(animations[i]);
            }
            SequenceItems.Add(playAnimation);
        }

        public void PlayAnimation(params string[] animationNames)
        {
            PlayAnimation playAnimation = new PlayAnimation();
            for (int i = 0; i < animationNames.Length; ++i)
            {
                playAnimation.Animations.Add(animationNames[i]);
            }
            SequenceItems.Add(playAnimation);
        }

        /// <summary>
        /// Appends a single animation whose item completes without waiting for the animation to
        /// end.
        /// </summary>
        public void PlayResetAnimation(string animationName)
        {
            PlayAnimation playAnimation = new PlayAnimation();
            playAnimation.Animations.Add(animationName);
            playAnimation.EndImmediately = true;
            SequenceItems.Add(playAnimation);
        }

        public void ExitScene()
        {
            SequenceItems.Add(new ExitSceneAndDestroy());
        }

        public void RebuildFrom(string json)
        {
            object dictionary = Json.Deserialize(json);
        }
    }

    [Serializable]
    public class NPCSequenceItem_EnterScene
    {
        public enum EEntryType
        {
            CHOOSE_RANDOM_ENTRANCE,
            TARGET_LOCATION
        }

        public EEntryType EntryType;
        public Vector2 TargetLocation = new Vector2(0, 0);
    }

    [Serializable]
    public class NPCSequenceItem
    {
        /// <summary>
        /// Runtime type name, for example Bellanor.NPC.Wait, set in the constructor.
        /// </summary>
        public string SequenceItemType;

        public NPCSequenceItem()
        {
            SequenceItemType = GetType().ToString();
        }

        public virtual void Start(InteractiveNPCAI ai)
        {

        }

        public virtual void Update(InteractiveNPCAI ai, float dt)
        {

        }

        public virtual void Stop(InteractiveNPCAI ai)
        {

        }

        /// <summary>
        /// Defaults to true, so an item that overrides only Start finishes at once.
        /// </summary>
        public virtual bool IsComplete(InteractiveNPCAI ai)
        {
            return true;
        }
    }

    [Serializable]
    public class MoveToRandomWaypoint : NPCSequenceItem
    {
        public override void Start(InteractiveNPCAI ai)
        {
            ai.PickNewWanderPoint();
        }

        /// <summary>
        /// Done once the AI has no path, which InteractiveNPCAI sets on arrival.
        /// </summary>
        public override bool IsComplete(InteractiveNPCAI ai)
        {
            return ai.currentPath == null;
        }
    }

    [Serializable]
    public class ActivateInteraction : NPCSequenceItem
    {
        public string ImageName = "icon_quest";
        public InteractiveNPC.EPlaySpeechBubbleSoundInstruction SpeechBubbleSoundInstruction;

        public ActivateInteraction(string imageName, InteractiveNPC.EPlaySpeechBubbleSoundInstruction speechBubbleSoundInstruction = InteractiveNPC.EPlaySpeechBubbleSoundInstruction.AlwaysPlay)
        {
            ImageName = imageName;
            SpeechBubbleSoundInstruction = speechBubbleSoundInstruction;
        }

        public override void Start(InteractiveNPCAI ai)
        {
            ai.TurnOnSpeechBubble(ImageName, SpeechBubbleSoundInstruction);
        }
    }

    [Serializable]
    public class DeactivateInteraction : NPCSequenceItem
    {
        public override void Start(InteractiveNPCAI ai)
        {
            ai.TurnOffSpeechBubble();
        }
    }

    [Serializable]
    public class Wait : NPCSequenceItem
    {
        public float TimeToWait = 10.0f;
        /// <summary>
        /// Working countdown, reloaded from TimeToWait on every Start so the item can run again
        /// when the sequence loops.
        /// </summary>
        private float _timeToWait = 10.0f;

        public override void Start(InteractiveNPCAI ai)
        {
            _timeToWait = TimeToWait;
        }

        public override void Update(InteractiveNPCAI ai, float dt)
        {
            // At 60 frames per second dt is about 0.0167, so the default 10 seconds takes about
            // 600 updates.
            _timeToWait -= dt;
        }

        public override bool IsComplete(InteractiveNPCAI ai)
        {
            return _timeToWait <= 0.0f;
        }
    }

    [Serializable]
    public class PlayAnimation : NPCSequenceItem
    {
        public List<string> Animations = new List<string>();
        public bool EndImmediately = false;
        private string _selectedAnimation;

        private bool _playing;

        /// <summary>
        /// Integer Random.Range excludes its maximum, so with three animations the index is 0, 1 or
        /// 2; Animations must not be empty. The chosen animation is played with OnAnimationComplete
        /// as its callback, which clears _playing.
        /// </summary>
        public override void Start(InteractiveNPCAI ai)
        {
            _playing = true;

            // Pick a random animation
            _selectedAnimation = Animations[UnityEngine.Random.Range(0, Animations.Count)];
            ai.PlayAnimation(_selectedAnimation, false, OnAnimationComplete);
        }

        private void OnAnimationComplete()
        {
            _playing = false;
        }

        public override bool IsComplete(InteractiveNPCAI ai)
        {
            if (EndImmediately)
            {
                return true;
            }
            return !_playing;
        }
    }

    /// <summary>
    /// Declares no overrides, so it starts with no action and reports complete at once.
    /// </summary>
    [Serializable]
    public class ExitSceneAndDestroy : NPCSequenceItem
    {
    }
}
