using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor {
	/// <summary>
	/// The second-tap confirmation over a paying button: Activate shows the cost with the
	/// currency's icon; tapping confirmButton hides it and runs the action. It hides by itself
	/// after timeout seconds.
	/// </summary>
	public class ButtonControllerCurrencyConfirm : MonoBehaviour {
		public enum Type {
			Gems,
			MayorCoin
		}

		public Button confirmButton;
		public TextMeshProUGUI costText;
		public GameObject gemsIcon;
		public GameObject mayorCoinIcon;
		public float timeout = 3f;

		Action _onConfirm;
		float _timeLeft;
		bool _listening;

		public bool isActive {
			get { return _onConfirm != null && gameObject.activeSelf; }
		}

		void Awake() {
			// Shown only by Activate.
			if (_onConfirm == null) {
				gameObject.SetActive(false);
			}
		}

		public void Activate(Type type, long cost, Action onConfirm) {
			if (!_listening && confirmButton != null) {
				confirmButton.onClick.AddListener(Confirm);
				_listening = true;
			}

			_onConfirm = onConfirm;
			_timeLeft = timeout;

			if (costText != null) {
				costText.text = Utils.FormatNumber(cost);
			}

			if (gemsIcon != null) {
				gemsIcon.SetActive(type == Type.Gems);
			}

			if (mayorCoinIcon != null) {
				mayorCoinIcon.SetActive(type == Type.MayorCoin);
			}

			gameObject.SetActive(true);
		}

		public void Confirm() {
			Action action = _onConfirm;
			Hide();

			if (action != null) {
				action();
			}
		}

		public void Hide() {
			_onConfirm = null;
			gameObject.SetActive(false);
		}

		void Update() {
			if (_onConfirm == null) {
				return;
			}

			_timeLeft -= Time.deltaTime;
			if (_timeLeft <= 0f) {
				Hide();
			}
		}

		void OnDestroy() {
			if (_listening && confirmButton != null) {
				confirmButton.onClick.RemoveListener(Confirm);
			}
		}
	}
}
