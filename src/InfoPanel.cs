using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// Short messages over the game (the scene object "InfoPanel"): each pushed message shows for
	/// displayDuration seconds, fading out at the end, then the next one in the queue shows. A
	/// message already waiting is not queued twice.
	/// </summary>
	public class InfoPanel : MonoBehaviour {
		public enum MessageType {
			Info,
			Error
		}

		struct Message {
			public string text;
			public MessageType type;
		}

		public TextMeshProUGUI messageText;
		public Color infoColor = Color.white;
		public Color errorColor = new Color(1f, 0.26f, 0.26f, 1f);
		public float displayDuration = 2.5f;
		public float fadeDuration = 0.3f;

		Queue<Message> _queue = new Queue<Message>();
		bool _showing;
		Message _current;
		float _time;

		void Awake() {
			Show(false);
		}

		public void PushMessage(string msg, MessageType type = MessageType.Info) {
			if (string.IsNullOrEmpty(msg)) {
				return;
			}

			if (_showing && _current.text == msg && _current.type == type) {
				// The same message again restarts the one showing.
				_time = 0f;
				return;
			}

			foreach (Message m in _queue) {
				if (m.text == msg && m.type == type) {
					return;
				}
			}

			_queue.Enqueue(new Message { text = msg, type = type });

			if (!_showing) {
				ShowNext();
			}
		}

		void ShowNext() {
			if (_queue.Count == 0) {
				_showing = false;
				Show(false);
				return;
			}

			_current = _queue.Dequeue();
			_showing = true;
			_time = 0f;

			if (messageText != null) {
				messageText.text = _current.text;
				messageText.color = _current.type == MessageType.Error ? errorColor : infoColor;
			}

			Show(true);
		}

		void Update() {
			if (!_showing) {
				return;
			}

			_time += Time.deltaTime;

			if (messageText != null) {
				Color c = messageText.color;
				float fadeStart = displayDuration - fadeDuration;
				c.a = _time <= fadeStart ? 1f : Mathf.Clamp01((displayDuration - _time) / Mathf.Max(fadeDuration, 0.0001f));
				messageText.color = c;
			}

			if (_time >= displayDuration) {
				ShowNext();
			}
		}

		void Show(bool show) {
			if (messageText != null && messageText.gameObject.activeSelf != show) {
				messageText.gameObject.SetActive(show);
			}
		}
	}
}
