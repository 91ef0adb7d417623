/*
 * A sequential event that runs only after start-up has finished. Check waits until no UI layer is
 * open, Reward then shows the exclusive-reward popup for this event and waits for it to close
 * before stopping. Both states keep the event so the popup can read its giver and reward fields.
 */
namespace Bellanor
{
	[NetworkEventMetaData]
	public class ExclusiveRewardEvent : SequentialNetworkEvent
	{
		/// <summary>
		/// A possible value of giver; nothing in this file compares against it.
		/// </summary>
		public const string GIVER_CLEARED_ADVENTURE = "cleared_adventure";
		

		#region Network
		[NetworkEventAttributeAlias("giver")]
		public string giver;

		[NetworkEventAttributeAlias("rewardType")]
		public string rewardType;

		[NetworkEventAttributeAlias("rewardId")]
		public string rewardId;

		[NetworkEventAttributeAlias("rewardData")]
		public string rewardData;
		#endregion

		#region Behaviour
		protected override void Init()
		{
			base.Init();

			// If start-up has not finished, no state is entered and this event shows no popup.
			if (Game.instance.startUpManager.isFinished)
			{
				gameMachine.TransitionTo(new Check(this));
			}
		}

		public class Check : State
		{
			ExclusiveRewardEvent _event;

			public Check(ExclusiveRewardEvent e)
			{
				_event = e;
			}

			protected override Result Update()
			{
				// We want to wait for the popups to finish before displaying this one
				if (WindowManager.instance.currentLayer != WindowStacksManager.UILayer.None)
					return Result.Continue;
				return Result.TransitionTo(new Reward(_event));
			}
		}

		public class Reward : State
		{
			ExclusiveRewardEvent _event;

			public Reward(ExclusiveRewardEvent e)
			{
				_event = e;
			}

			protected override void TransitionIn(State previous)
			{
				base.TransitionIn(previous);

				// The popup gets the whole event, so rewardType, rewardId and rewardData must
				// already be set from the payload.
				PopupUtils.ExclusiveRewardPopup(_event);
			}

			protected override Result Update ()
			{
				// We want to wait for the popups to finish before exiting this state
				if (WindowManager.instance.currentLayer != WindowStacksManager.UILayer.None)
					return Result.Continue;
				return Result.Stop;
			}

			protected override void TransitionOut(State next)
			{
				base.TransitionOut(next);
			}
		}
		#endregion
	}
}
