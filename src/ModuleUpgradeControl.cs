/*
 * Shows a countdown and progress bar over a module being upgraded or, with isFusion set, over a
 * fusion. The tracked slot is either the user's module-upgrade slot or a fusion slot picked from
 * the user's fusions and cached until any fusion changes. Change events recompute whether the
 * overlay is visible. Each frame, Update advances the bar and timer, or once the slot is done
 * shows a deploy or collect label and may open the completion popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace Bellanor
{
	public class ModuleUpgradeControl : Control
	{
		public TextMeshProUGUI timer;
		public Slider progressBar;

		public bool isFusion = false;

		public GameModule gameModule { get; set; }

		Slot slot => !isFusion ? Game.instance.user.ModuleUpgrade : fusionSlot;

		Slot _fusionSlot;

		private Slot fusionSlot
		{
			get
			{
				// Takes the first finished fusion if there is one. Otherwise it starts from the
				// first entry and moves to a started fusion with an earlier End, or to any later
				// entry while the current pick has Begin 0. For two started fusions with Ends 500
				// and 300, the one ending at 300 is picked.
				if (_fusionSlot == null)
				{
					_fusionSlot = Game.instance.user.Fusions[0];

					foreach (var fusion in Game.instance.user.Fusions)
					{
						if (fusion.Done)
						{
							_fusionSlot = fusion;
							break;
						}
						else
						{
							if (!_fusionSlot.Done)
							{
								if (_fusionSlot.Begin == 0 || (fusion.Begin != 0 && _fusionSlot.End > fusion.End))
									_fusionSlot = fusion;
							}
						}
					}
				}

				return _fusionSlot;
			}
		}

		bool _update;
		TimeSpan _timeToCraft;

		#region Unity
		protected override void Start()
		{
			base.Start();
			
			if (isFusion == false)
			{
				ModuleData data = Game.instance.data.FindModule(gameModule.module.Data.family, gameModule.module.Level + 1);
				// data.time is scaled to milliseconds, so 90 becomes 90,000 ms. The duration is
				// taken from the module's next level.
				long timeInMS = Convert.ToInt64(data.time * 1000);
				_timeToCraft = TimeSpan.FromMilliseconds(timeInMS);

				slot.callbackContext.onChanges += new EventHandler<CallbackArgs>(OnModuleUpgradeChange);
			}
			else
			{
				foreach (var fusion in Game.instance.user.Fusions)
				{
					fusion.callbackContext.onChanges += new EventHandler<CallbackArgs>(OnModuleUpgradeChange);
				}
			}

			UpdateSlot();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			slot.callbackContext.onChanges -= new EventHandler<CallbackArgs>(OnModuleUpgradeChange);

			if (isFusion == true)
			{
				foreach (var fusion in Game.instance.user.Fusions)
				{
					fusion.callbackContext.onChanges -= new EventHandler<CallbackArgs>(OnModuleUpgradeChange);
				}
			}
		}
		#endregion

		void OnModuleUpgradeChange(object sender, CallbackArgs e)
		{
			// Clearing the cache makes the next slot access pick the fusion slot again.
			_fusionSlot = null;
			UpdateSlot();
		}

		void UpdateSlot()
		{
			Slot moduleSlot = slot;
			
			if (moduleSlot != null)
			{
				// An upgrade is shown only when the slot's Uid equals this module's Id. A fusion
				// is shown when the picked slot's Type is fusion.
				_update = gameModule != null && (!isFusion ? (!string.IsNullOrEmpty(moduleSlot.Uid) && moduleSlot.Uid == gameModule.module.Id) : (string)moduleSlot.Type == "fusion");
				timer.gameObject.SetActive(_update);
				progressBar.gameObject.SetActive(_update);
			}
		}

		void Update()
		{
			if (_update)
			{
				Slot moduleSlot = slot;

				if (moduleSlot.Done)
				{
					timer.text = !isFusion ? Game.instance.text.GetText("call_to_action_deploy", true, true) : Game.instance.text.GetText("call_to_action_collect", true, true);
					progressBar.value = 1.0f;

					// The completion popup opens only while hasSeenContextPopup is false, in the
					// workshop layout, outside transitions, after startup, for a module not in
					// limbo and with no window layer open. The check repeats every frame until all
					// of these hold.
					if (!moduleSlot.hasSeenContextPopup && Game.instance.views.IsInLayout<LayoutWorkshop>() && !Game.instance.views.IsInTransition() && Game.instance.startUpManager.isFinished && !gameModule.module.inLimbo && WindowManager.instance.currentLayer == WindowStacksManager.UILayer.None)
					{
						if (isFusion == true)
						{
							PopupUtils.FusionCompletePopup(gameModule, moduleSlot);
						}
						else
						{
							PopupUtils.ModuleCompletePopup(gameModule);
						}
					}
				}
				else
				{
					TimeSpan diffTimeSpan = moduleSlot.LocalCompleteAt.Get() - DateTime.Now;
					double diff = diffTimeSpan.TotalMilliseconds;
					// Upgrades measure progress against the fixed craft time, and fusions against
					// the slot's End minus Begin. With 120,000 ms of craft time and 30,000 ms
					// left, progress is 0.75.
					double progress = !isFusion ? (_timeToCraft.TotalMilliseconds - diff) / _timeToCraft.TotalMilliseconds : 1 - (diff / (moduleSlot.End.value - moduleSlot.Begin.value));
					progressBar.value = (float)progress;
					timer.text = Utils.FormatTimeSpan(moduleSlot.LocalCompleteAt.Get() - DateTime.Now, true);
				}
			}
		}
	}
}
