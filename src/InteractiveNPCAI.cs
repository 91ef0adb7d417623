/*
 * Body of a scripted NPC in the shop, driven each frame by the NPC's default behaviour through
 * DefaultBehaviourStateData. Sequence items call back into it to wander between waypoints and to
 * show or hide a clickable speech bubble. A click opens the NPC's view and counts an interaction,
 * and when the view closes the NPC may leave the scene. On destruction the NPC is marked out of
 * the scene and its spawn time is recorded.
 */
using Bellanor.NPC;
using UnityEngine;

namespace Bellanor
{
	public class InteractiveNPCAI : BaseAI
	{
		public InteractiveNPC NPC;
		public NPCBehaviour.StateData DefaultBehaviourStateData;
		public bool CanClick { get; set; }
		public WaypointGroup WanderingWaypointGroup;

		protected override void OnStart()
		{
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			NPC.InScene = false;
			NPC.LastSpawnTime = Time.time;
		}

		protected override eFloorId GetDefaultFloor()
		{
			return eFloorId.eShop;
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			// Setting Active to false, as LeaveScene does, stops the sequence from advancing.
			if (NPC != null && DefaultBehaviourStateData.Active)
			{
				NPC.DefaultBehaviour.Update(DefaultBehaviourStateData, Time.deltaTime);
			}
		}

		/// <summary>
		/// Clearing the path on arrival is what lets MoveToRandomWaypoint report completion.
		/// </summary>
		protected override void OnArrivedAtTarget()
		{
			base.OnArrivedAtTarget();

			// Clear the path
			currentPath = null;
		}

		public void PickNewWanderPoint()
		{
			Vector2i start = new Vector2i(_isoX, _isoY);
			// The NPC's own tile is passed as banned, so it prefers a waypoint it is not already
			// standing on.
			Waypoint wp = WanderingWaypointGroup.SelectRandomWaypoint(start);
			Vector2i goal = new Vector2i(wp.IsoPlacement.isoPos.x, wp.IsoPlacement.isoPos.y);

			currentPath = floor.FindPath(start, goal, this);
		}

        public void TurnOnSpeechBubble(string image, InteractiveNPC.EPlaySpeechBubbleSoundInstruction soundInstruction)
        {
            CanClick = true;

            bool playSound = false;
            switch (soundInstruction)
            {
                case InteractiveNPC.EPlaySpeechBubbleSoundInstruction.AlwaysPlay:
                    playSound = true;
                    break;
                case InteractiveNPC.EPlaySpeechBubbleSoundInstruction.DontPlay:
                    playSound = false;
                    break;
                case InteractiveNPC.EPlaySpeechBubbleSoundInstruction.PlayUntilFirstInteraction:
                    // Sound plays only until the player has clicked the NPC once, since each click
                    // increments InteractionCount.
                    playSound = NPC.InteractionCount == 0;
                    break;
            }

            _bubble.ScaleIn(playSound);
			_bubble.OnClick += OnInputMouseUpAsButton;

			SetSpeechBubbleData(image);
		}

		public void SetSpeechBubbleData(string image, bool useOutline = true, float size = 2.0f)
		{
			_bubble.UpdateInnerImage(image, useOutline);
			_bubble.UpdateInnerImageScale(Vector3.one * size);
			_bubble.bubbleImage.color = Color.white;
		}

		public void TurnOffSpeechBubble()
		{
			CanClick = false;

			_bubble.ScaleOut();
			_bubble.OnClick -= OnInputMouseUpAsButton;
		}

		protected override void OnInputMouseUpAsButton()
		{
			// Clicks are ignored while the bubble is off or while any UI layer is open.
			if (!CanClick || WindowManager.instance.currentLayer != WindowStacksManager.UILayer.None)
			{
				return;
			}

			NPC.IncrementInteractionCount();

			ViewInteractiveNPC viewNPC = Game.instance.views.ViewCreate<ViewInteractiveNPC>();
			viewNPC.NPC = NPC;
			viewNPC.OnClose = OnViewClosed;
			viewNPC.ViewShow();
		}

		private void OnViewClosed()
		{
			switch (NPC.OnTalkedToAction)
			{
				case InteractiveNPC.EOnTalkedToAction.LeaveScene:
					{
						LeaveScene();
					}
					break;
				default:
					break;
			}
		}

		private void LeaveScene()
        {
			DefaultBehaviourStateData.Active = false;
			GoOutAndDestroy();
		}
	}

}
