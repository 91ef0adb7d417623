using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// The heroes list full screen. With an onHeroSelected listener it is a picker (Selector mode,
	/// the excluded heroes left out); without one it is the plain heroes screen (Inspector mode),
	/// where a picked hero's detail opens.
	/// The HeroControl closes the view when it is destroyed.
	/// </summary>
	public class ViewHeroes : View {
		public HeroControl heroPrefab;

		private HeroControl _heroControl;

		public Action<HeroCardControl.CardInfo> onHeroSelected;

		public List<string> excludedHeroes { get; set; }

		/// <summary>
		/// What the heroes are picked for: a QuestData restricts nothing but is shown on the
		/// cards; an AdventureData is kept for the caller.
		/// </summary>
		public object contextObject { get; set; }

		public HeroControl heroControl {
			get { return _heroControl; }
		}

		protected override void OnViewShow() {
			_heroControl = Control.Clone<HeroControl>(heroPrefab, false);
			_heroControl.mode = onHeroSelected != null ? HeroControl.Mode.Selector : HeroControl.Mode.Inspector;
			_heroControl.excludedHeroes = excludedHeroes;
			_heroControl.questData = contextObject as QuestData;
			_heroControl.onHeroSelected += OnHeroSelected;
			WindowManager.instance.SetFullScreenWindow(_heroControl);
		}

		protected override void OnViewShutdown() {
			if (_heroControl != null) {
				HeroControl control = _heroControl;
				_heroControl = null;
				control.onHeroSelected -= OnHeroSelected;
				if (WindowManager.instance.stacksManager.fullscreenStack.current == control) {
					WindowManager.instance.RemoveCurrentFullScreenWindow();
				}
			}
		}

		/// <summary>
		/// A picker hands the picked hero to its listener; the plain heroes screen opens the hero's
		/// detail, as the workers screen (ViewWorkers) does for a worker.
		/// </summary>
		private void OnHeroSelected(HeroCardControl.CardInfo cardInfo) {
			if (_heroControl.mode == HeroControl.Mode.Inspector) {
				if (cardInfo != null && cardInfo.data is Customer) {
					ViewDetail view = Game.instance.views.ViewCreate<ViewDetail>();
					view.hero = cardInfo.data as Customer;
					view.ViewShow();
				}
				return;
			}
			Utils.Fire<HeroCardControl.CardInfo>(onHeroSelected, cardInfo);
		}
	}
}
