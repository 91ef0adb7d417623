/*
 * Runs the iron-collecting tutorial step. On start it subscribes to changes in the stored iron
 * amount, finds the shop module of the first iron bin, allows resource collection and fades in
 * that bin's bubble. The first change that raises the stored amount unsubscribes the handler,
 * finishes the tutorial and sets the flag that TutorialFinished reports.
 */
using UnityEngine;

namespace Bellanor
{
	public class collect_resource : TimeDelayTutorial
	{
		private Resource _iron;
		private bool _collected;
		private GameModule _ironBin;

		public collect_resource()
		{
			_tutorialName = "TutorialCollectResource";
		}
		protected override void OnStartTutorial()
		{
			ViewShop view = Game.instance.views.GetLayout<LayoutWorkshop>().ViewShop;
			_iron = Game.instance.user.FindResourceByUid("iron");
			_iron.Stored.onChange += IronStoredOnChange;
			_ironBin = view.FindGameModule(_iron.Bins[0].Id);
			Game.instance.user.ForceCanCollectResource = true;
			_ironBin.ResourceBubble.FadeIn();
		}

		private void IronStoredOnChange(object sender, CallbackArg e)
		{
			FieldArg fa = e as FieldArg;
			// Only an increase counts. A drop, an equal value or an argument that is not a
			// FieldArg keeps the handler waiting.
			if (fa != null && (long)fa.valueNew > (long)fa.valueOld)
			{
				_iron.Stored.onChange -= IronStoredOnChange;
				_tutorial.Finish();
				_collected = true;
			}
		}

		public override bool TutorialFinished()
		{
			return _collected;
		}

		void OnStoreIron()
		{
			_tutorial.Finish();
			_ironBin.ResourceBubble.onStoreResource -= OnStoreIron;
			_collected = true;
		}
	}
}
