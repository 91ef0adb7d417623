using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// Runs the tweeners' updates every frame when there is no game scheduler to do it.
	/// </summary>
	public class TweenerUpdater : MonoBehaviour {
		static TweenerUpdater _instance;

		List<Action> _updates = new List<Action>();

		public static void Add(Action update) {
			if (_instance == null) {
				GameObject go = new GameObject("TweenerUpdater");
				_instance = go.AddComponent<TweenerUpdater>();
			}

			if (!_instance._updates.Contains(update)) {
				_instance._updates.Add(update);
			}
		}

		public static void Remove(Action update) {
			if (_instance != null) {
				_instance._updates.Remove(update);
			}
		}

		void Update() {
			// A copy: an update may add or remove tweeners.
			foreach (Action update in _updates.ToArray()) {
				update();
			}
		}

		void OnDestroy() {
			if (_instance == this) {
				_instance = null;
			}
		}
	}
}
