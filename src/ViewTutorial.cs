/*
 * Drives the tutorial flow. At init it builds checker objects for pending tutorials and splits
 * them into an ordered sequence list and a trigger list. Each frame, Update starts, monitors and
 * retires a single current tutorial. It also fires events that scale the bubble out, pop it, or
 * report that no tutorial is active. Trigger tutorials can take over when nothing runs or when a
 * sequence tutorial is between sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bellanor
{
	public class ViewTutorial : View
	{
		private List<TutorialChecker> _todoSequenceTutorials = new List<TutorialChecker>();
		private List<TutorialChecker> _todoTriggerTutorials = new List<TutorialChecker>();
		private bool _firstTutorial = true;

		public event EventHandler noTutorialEvent;
		public event EventHandler ScaleOutTutorialBubbleEvent;
		public event EventHandler PopTutorialBubbleEvent;

		public TutorialChecker currentTutorial { get; set; }

		protected override void OnViewInit()
		{
			base.OnViewInit();
			TutorialData[] tutorials = new TutorialData[Game.instance.data.tutorials.Count];
			Game.instance.data.tutorials.Values.CopyTo(tutorials, 0);
			// Sorting by order fills the sequence list in ascending order, so index 0 is the next
			// one to start.
			Array.Sort(tutorials, (a, b) => a.order.CompareTo(b.order));
			foreach (TutorialData tutorialData in tutorials)
			{
				// Kept only if the user's level does not exceed the tutorial's level and its
				// completion flag is unset.
				if (Game.instance.user.Level <= tutorialData.level && !Game.instance.user.Tutorials.HasFlag(tutorialData.index))
				{
					// The checker class is looked up by uid in the Bellanor namespace; uids with
					// no matching type are skipped.
					Type checkerType = Type.GetType("Bellanor." + tutorialData.uid);
					if (checkerType == null)
					{
						continue;
					}
					TutorialChecker checker = Activator.CreateInstance(checkerType) as TutorialChecker;
					checker.name = tutorialData.uid;
					checker.data = tutorialData;
					// Positive order marks a sequence tutorial; zero or negative marks a trigger.
					if (tutorialData.order > 0)
					{
						_todoSequenceTutorials.Add(checker);
					}
					else
					{
						_todoTriggerTutorials.Add(checker);
					}
				}
			}
		}

		private void Update()
		{
			// && binds tighter than ||, so triggers are polled when nothing runs or when a
			// sequence tutorial is not playing its sequence. A started trigger replaces the
			// current tutorial without removing the old one from its list.
			if (currentTutorial == null || currentTutorial.data.order > 0 && !currentTutorial.SequencePlaying())
			{
				foreach (TutorialChecker trigger in _todoTriggerTutorials)
				{
					if (currentTutorial != trigger && trigger.StartTutorial(_firstTutorial))
					{
						currentTutorial = trigger;
						_firstTutorial = false;
						break;
					}
				}
			}

			if (_todoSequenceTutorials.Count == 0 && currentTutorial == null || currentTutorial != null && currentTutorial.data.hideObjectivesPanel)
			{
				Utils.Fire(noTutorialEvent, this);
			}
			else
			{
				ViewShop shop = Game.instance.views.GetLayoutView<ViewShop>();
				if (shop != null)
				{
					shop.SpawnTutorialGirl(false, default(Vector2i));
				}
			}

			if (currentTutorial == null && _todoSequenceTutorials.Count == 0)
			{
				Utils.Fire(ScaleOutTutorialBubbleEvent, this);
				return;
			}

			if (currentTutorial == null)
			{
				TutorialChecker next = _todoSequenceTutorials[0];
				if (next != null && next.StartTutorial(_firstTutorial))
				{
					currentTutorial = next;
					_firstTutorial = false;
				}
			}
			else
			{
				Utils.Fire(PopTutorialBubbleEvent, this);
				bool finished = currentTutorial.TutorialFinished();
				if (finished)
				{
					if (currentTutorial.data.order > 0)
					{
						// Removal follows the tutorial's kind, so a finished tutorial is not
						// offered again until the next init.
						_todoSequenceTutorials.Remove(currentTutorial);
					}
					else
					{
						_todoTriggerTutorials.Remove(currentTutorial);
					}
					currentTutorial = null;
				}
			}
		}

		protected override void OnViewShutdown()
		{
			if (currentTutorial != null)
			{
				currentTutorial.Destroy();
				currentTutorial = null;
			}
			_todoSequenceTutorials.Clear();
			_todoTriggerTutorials.Clear();
		}

		public void SkipAllTutorials()
		{
			Game.instance.user.Tutorials.SetAllFlags();
			// Flags are set before the lists are cleared, so a later init finds every tutorial
			// done.
			OnViewShutdown();
		}

		public void AddTutorialTrigger(TutorialChecker tutorial)
		{
			// Duplicates are detected by data index, not by reference.
			if (_todoTriggerTutorials.Count(x => x.data.index == tutorial.data.index) == 0)
			{
				_todoTriggerTutorials.Add(tutorial);
			}
		}
	}
}
