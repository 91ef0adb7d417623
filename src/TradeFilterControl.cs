/*
 * Shows one trade filter as an item-type icon. The icon turns green when selected and is greyed
 * with a desaturating material when its filter is disabled. The Filter held in data supplies the
 * item type, used for the icon key and the object name, and an enabled flag that also decides
 * whether the button responds. A click only selects and never deselects.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Bellanor {
	public class TradeFilterControl : SelectableObjectControl {
		#region Types

		public enum Mode {
			Recent,
			Popular,
			Item,
		}

		/// <summary>
		/// Pairs a Mode with an item type key; filters start enabled.
		/// </summary>
		public class Filter {
			public Mode mode;
			public string type;
			public bool isEnabled = true;

			public Filter() {
			}

			public Filter(Mode mode, string type) {
				this.mode = mode;
				this.type = type;
			}
		}


		#endregion

		#region Public

		public Image filterImage;
		public ButtonController selectionButton;
		public Color transparent;
		public Material desaturate;

		#endregion

		#region Private

		/// <summary>
		/// Per-control copy of desaturate, tinted with transparent, so the tint never touches the
		/// shared material asset.
		/// </summary>
		private Material _desaturate;
		/// <summary>
		/// Set by the first OnUpdateUI; selection changes before that skip the redraw. Shutdown
		/// clears it.
		/// </summary>
		private bool _isStarted = false;

		#endregion

		#region Property

		public Filter filter {
			get { return (Filter)data; }
		}

		#endregion

		#region Lifecycle

		protected override void Initialize() {
			base.Initialize();
			selectionButton.onClick.AddListener(_OnClick);
			// Created once per control and kept across later Shutdown and Initialize cycles.
			if (_desaturate == null) {
				_desaturate = GameObject.Instantiate(desaturate) as Material;
				_desaturate.SetColor("_Color", transparent);
			}
		}

		protected override void Shutdown() {
			base.Shutdown();
			selectionButton.onClick.RemoveListener(_OnClick);
			_isStarted = false;
			filterImage.sprite = null;
		}

		#endregion

		#region UI

		protected override void OnUpdateUI() {
			_isStarted = true;
			filterImage.sprite = Game.instance.assets.GetTexture("itemtype_" + filter.type);
			filterImage.color = selected ? Color.green : Color.white;
			filterImage.material = filter.isEnabled ? null : _desaturate;
			selectionButton.interactable = filter.isEnabled;
			this.name = "filter_" + filter.type;
		}

		protected override void OnSelectedChange() {
			base.OnSelectedChange();
			if (!_isStarted) {
				return;
			}
			UpdateUI();
		}

		#endregion

		#region Callbacks
		
		/// <summary>
		/// A click on an already selected filter does nothing.
		/// </summary>
		private void _OnClick() {
			if (!selected) {
				this.selected = true;
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_GenericClick);
			}
		}

		#endregion
	}
}
