/*
 * Decides when each tutorial step may start and when it is done, around a Tutorial prefab
 * instance. A caller polls StartTutorial until it returns true, then polls TutorialFinished.
 * TimeDelayTutorial clones a named prefab and finishes at once if the step is already complete.
 * Otherwise it starts only in the workshop layout, after the prefab's delay or on the session's
 * first tutorial, and subclasses adjust it through virtual hooks. sell_item waits for a
 * visitor-arrival event instead. Destroy removes the tutorial object, its UI children, the input
 * lock and the objectives panel text.
 */
using System.Linq;
using UnityEngine;

namespace Bellanor
{
	public abstract class TutorialChecker
	{
		public string name; // required for analytics

		/// <summary>
		/// index is passed to Tutorial.Play and SetFlag as the flag number, and hideObjectivesPanel
		/// is passed as ignoreObjective. It must be assigned before StartTutorial runs.
		/// </summary>
		public TutorialData data { get; set; }
		protected Tutorial _tutorial;

		protected TutorialChecker()
		{
		}

		public abstract bool StartTutorial(bool first);
		public abstract bool TutorialFinished();

		/// <summary>
		/// Does nothing when no tutorial exists. SetTutorial(null) makes the objectives panel run
		/// its own shutdown.
		/// </summary>
		public void Destroy()
		{
			if (_tutorial != null)
			{
				Game.instance.DestroyObject(_tutorial.gameObject);
				_tutorial = null;

				if (WindowManager.instance != null)
				{
					Utils.DestroyChildren(WindowManager.instance.tutorialObjectsRoot);
					WindowManager.instance.inputBlocker.UnLock();

					// need to remove text from the objective panel
					var nav = Game.instance.views.GetLayoutView<ViewNavigation>();
					if (nav != null)
					{
						nav.GetObjectivesPanel().SetTutorial(null);
					}
				}
			}
		}

		public void PlayHelp()
		{
			_tutorial.PlayHelpSequence();
		}

		/// <summary>
		/// Returns false when no tutorial instance exists.
		/// </summary>
		public bool SequencePlaying()
		{
			if (_tutorial != null)
			{
				return _tutorial.IsPlaying();
			}

			return false;
		}
	}

	public class TimeDelayTutorial : TutorialChecker
	{
		protected string _tutorialName;

		/// <summary>
		/// Seconds accumulated across StartTutorial calls. It grows only on frames where the layout
		/// and CanStartTutorial checks pass.
		/// </summary>
		float _timeToStart;
		protected bool _alreadyCompleted;

		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			// Unity's bool conversion also treats a destroyed instance as missing, so that case
			// gets a new clone too.
			if(!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>(_tutorialName);
				_tutorial.gameObject.name = _tutorialName;
			}

			// A completed step records its flag and finishes at once, which destroys the object.
			// _alreadyCompleted then lets TutorialFinished return true without touching the
			// destroyed tutorial.
			if (AlreadyCompleted())
			{
				_alreadyCompleted = true;

				_tutorial.SetFlag(data.index);
				_tutorial.Finish();
				return true;
			}

			ViewLayout lo = Game.instance.views.layout;
			if (!(lo is LayoutWorkshop))
			{
				return false;
			}

			if (!CanStartTutorial())
			{
				return false;
			}

			// With timeToStart 2.0 the tutorial plays on the first eligible frame after about two
			// seconds of accumulated time. The first tutorial of the session skips the wait.
			if (_timeToStart > _tutorial.timeToStart || firstTutorialOfSession)
			{
				_tutorial.Play(data.index, data.hideObjectivesPanel);

				OnStartTutorial ();

				return true;
			}
			else
			{
				_timeToStart += Time.deltaTime;
				return false;
			}
		}

		public override bool TutorialFinished()
		{
			if (_alreadyCompleted)
			{
				return true;
			}

			// The hook runs on every poll that sees the finished state, not only on the first one.
			if (_tutorial.IsFinished)
			{
				OnFinishTutorial();
			}
			return _tutorial.IsFinished;
		}

		// override hooks
		protected virtual void OnStartTutorial() 
		{ 
		}

		protected virtual void OnFinishTutorial()
		{
		}

		protected virtual bool AlreadyCompleted()
		{
			return false;
		}

		protected virtual bool CanStartTutorial()
		{
			return true;
		}
	}

	//////////////////////////////
	public class crafting_knife : TimeDelayTutorial
	{
		public crafting_knife()
		{
			_tutorialName = "TutorialCraftFirstItem";
		}

		protected override void OnStartTutorial()
		{
			// force for craft to activate
			Game.instance.user.ForceCanCraft = true;
		}
	}

	public class collect_knife : TimeDelayTutorial
	{
		public collect_knife()
		{
			_tutorialName = "TutorialCollectKnife";
		}
	}

	public class unlock_craftingSlot : TimeDelayTutorial
	{
		public unlock_craftingSlot()
		{
			_tutorialName = "TutorialUnlockCraftSlot";
		}

		protected override void OnStartTutorial()
		{
			// we can force it because the server will say we can have one. Don't need to separate it here
			Game.instance.user.ForceCanUnlockCraftingSlot  = true;
		}

		protected override void OnFinishTutorial()
		{
			Game.instance.user.ForceCanUnlockCraftingSlot  = false;
			// Takes back the FakeGemAmount that TutorialInfo granted for a giveGems event, and
			// lifts the ForceCannotPayWithGems it set.
			Game.instance.user.Gems.value -= Game.instance.user.FakeGemAmount;
			Game.instance.user.ForceCannotPayWithGems = false;
		}
	}

	public class unlock_shortsword : TimeDelayTutorial
	{
		public unlock_shortsword()
		{
			_tutorialName = "TutorialUnlockShortSword";
		}

		protected override bool AlreadyCompleted()
		{
			return Game.instance.user.FindInventoryItemByUid("shortsword") != null;
		}
	}

	public class crafting_shortsword : TimeDelayTutorial
	{
		public crafting_shortsword()
		{
			_tutorialName = "TutorialCraftShortSword";
		}

		protected override void OnStartTutorial()
		{
			Game.instance.user.ForceSelectItem = "shortsword";
		}

		protected override void OnFinishTutorial()
		{
			Game.instance.user.ForceSelectItem = null;
		}

		protected override bool CanStartTutorial()
		{
			// Starts only while crafting slot 0 is empty.
			return Game.instance.user.Slots[0].Uid.value == null;
		}
	}

	public class collect_shortsword : TimeDelayTutorial
	{
		public collect_shortsword()
		{
			_tutorialName = "TutorialCollectShortSword";
		}

		protected override bool CanStartTutorial()
		{
			var slot = Game.instance.user.FindSlotByIndex(0);
			// Starts only once slot 0 holds a finished shortsword.
			if (slot != null && (string)slot.Uid == "shortsword" && slot.Done)
			{
				return true;
			}
			return false;
		}
	}

	public class sell_item : TutorialChecker
	{
		public sell_item()
		{
			// The handler removes itself on the first arrival, so only the first arrival after
			// construction counts.
			VisitorAI.onAiArrivedInShop += OnAiInShop;
		}

		private bool _garrethInShop;

		public override bool StartTutorial(bool firstTutorialOfSession)
		{
			if(!_tutorial)
			{
				_tutorial = Game.instance.assets.CloneGameObject<Tutorial>("TutorialSellItem");
				_tutorial.gameObject.name = "TutorialSellItem";
			}

			if (_garrethInShop)
			{
				_tutorial.Play(data.index, data.hideObjectivesPanel);

				Game.instance.user.ForceCanClickOnVisitor = true;
			}
			// Keeps returning false until that arrival has been seen.
			return _garrethInShop;
		}

		// called when the visitor arrives in the shop
		void OnAiInShop()
		{
			VisitorAI.onAiArrivedInShop -= OnAiInShop;

			_garrethInShop = true;
		}

		public override bool TutorialFinished()
		{
			return _tutorial.IsFinished;
		}
	}
}
