using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Bellanor {
	/// <summary>
	/// The shop HUD's resource counters: one entry per user resource, named after
	/// Resource.GetQuantityUiName() (tutorials and effects find it by that name), showing the
	/// stored amount against the capacity, counting up or down as it changes. Each entry is the
	/// effect target of its resource (FxTarget named after the resource uid), where collected
	/// resources fly to.
	/// </summary>
	public class ResourcesQuantityControl : Control {
		public RectTransform content;
		public TextMeshProUGUI quantityPrefab;
		public float tweenDuration = 0.5f;

		private readonly Dictionary<string, TextMeshProUGUI> _texts = new Dictionary<string, TextMeshProUGUI>();
		private readonly Dictionary<string, TextTweener> _tweeners = new Dictionary<string, TextTweener>();

		protected override void Start() {
			base.Start();
			Game.instance.user.Resources.onChange += OnResourcesChange;
			Game.instance.user.Resources.onChildChange += OnResourcesChange;
			Game.instance.user.Modifier.onChange += OnResourcesChange;
			Build();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			if (Game.instance != null && Game.instance.user != null) {
				Game.instance.user.Resources.onChange -= OnResourcesChange;
				Game.instance.user.Resources.onChildChange -= OnResourcesChange;
				Game.instance.user.Modifier.onChange -= OnResourcesChange;
			}
			foreach (TextTweener tweener in _tweeners.Values) {
				tweener.Stop();
			}
		}

		private void OnResourcesChange(object sender, CallbackArg e) {
			Build();
		}

		public static long GetCapacity(Resource resource) {
			object capacity;
			return Game.instance.user.Modifier.value.TryGetValue(resource.Uid + "_capacity", out capacity) ? System.Convert.ToInt64(capacity) : 0;
		}

		/// <summary>
		/// Adds the entries of new resources and moves every counter to its stored amount.
		/// </summary>
		public void Build() {
			foreach (Resource resource in Game.instance.user.Resources) {
				TextMeshProUGUI text;
				if (!_texts.TryGetValue(resource.Uid, out text)) {
					text = Instantiate(quantityPrefab) as TextMeshProUGUI;
					GameObject go = text.gameObject;
					go.name = resource.GetQuantityUiName();
					go.transform.SetParent(content, false);
					go.SetActive(true);
					FxTarget target = go.GetComponent<FxTarget>();
					if (target == null) {
						target = go.AddComponent<FxTarget>();
					}
					target.SetTargetName(resource.Uid);

					long capacity = GetCapacity(resource);
					_texts[resource.Uid] = text;
					_tweeners[resource.Uid] = new TextTweener(text, (long)resource.Stored, null, v => string.Format("{0}/{1}", Utils.FormatNumber((long)v, ','), Utils.FormatNumber(capacity, ',')));
				}

				TextTweener tweener = _tweeners[resource.Uid];
				long cap = GetCapacity(resource);
				tweener.formater = v => string.Format("{0}/{1}", Utils.FormatNumber((long)v, ','), Utils.FormatNumber(cap, ','));
				long stored = (long)resource.Stored;
				if (!tweener.IsTweening && tweener.Current == stored) {
					// Redrawn for a capacity change.
					tweener.Current = stored;
				} else if (!tweener.IsTweening || tweener.Target != stored) {
					tweener.TweenTo(stored, tweenDuration);
				}
			}
		}
	}
}
