using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor {
	/// <summary>
	/// The roulette wheel in the roulette world: one slot per roulette item around the wheel, each
	/// showing its reward. Spin turns the wheel some full turns and stops with the given slot under
	/// the pointer, slowing down at the end, ticking at every slot passed.
	/// </summary>
	public class RouletteObjControl : MonoBehaviour {
		public Transform wheel;
		public SpriteRenderer[] slotImages;
		public Transform[] slotAnchors;
		public float spinDuration = 4f;
		public int fullTurns = 3;

		private int _slotCount;
		private bool _spinning;
		private float _elapsed;
		private float _startAngle;
		private float _endAngle;
		private int _lastTickSlot;
		private int _resultIndex = -1;
		private Action<int> _onStopped;

		private float slotAngle {
			get { return _slotCount > 0 ? 360f / _slotCount : 0f; }
		}

		/// <summary>
		/// Shows the items on the slots (item icon, gem, gold, key or spin icon).
		/// </summary>
		public void SetItems(List<RouletteItemData> items) {
			_slotCount = items.Count;
			for (int i = 0; i < slotImages.Length; i++) {
				SpriteRenderer slot = slotImages[i];
				if (slot == null) {
					continue;
				}
				slot.gameObject.SetActive(i < items.Count);
				if (i < items.Count) {
					slot.sprite = Game.instance.assets.GetTexture(GetIconName(items[i]));
				}
			}
		}

		public static string GetIconName(RouletteItemData item) {
			switch (item.type) {
				case RouletteLevelData.Item.Type.Gems:
					return "icon_gem";
				case RouletteLevelData.Item.Type.Gold:
					return "icon_coin";
				case RouletteLevelData.Item.Type.Spin:
					return "icon_spin";
				default:
					return item.uid + "_icon";
			}
		}

		/// <summary>
		/// World position of a slot (the start of the reward effect).
		/// </summary>
		public Vector3 GetSlotPosition(int index) {
			if (index >= 0 && index < slotAnchors.Length && slotAnchors[index] != null) {
				return slotAnchors[index].position;
			}
			if (index >= 0 && index < slotImages.Length && slotImages[index] != null) {
				return slotImages[index].transform.position;
			}
			return transform.position;
		}

		public Sprite GetSlotSprite(int index) {
			if (index >= 0 && index < slotImages.Length && slotImages[index] != null) {
				return slotImages[index].sprite;
			}
			return null;
		}

		/// <summary>
		/// Spins to slot index; onStopped gets the index when the wheel has stopped. Ignored while
		/// spinning.
		/// </summary>
		public bool Spin(int index, Action<int> onStopped) {
			if (_spinning || _slotCount == 0 || index < 0 || index >= _slotCount) {
				return false;
			}

			_spinning = true;
			_elapsed = 0f;
			_onStopped = onStopped;
			_startAngle = Mathf.Repeat(wheel.localEulerAngles.z, 360f);
			// Slot i sits at angle -i * slotAngle; the wheel turns forward to bring it on top.
			float target = Mathf.Repeat(index * slotAngle, 360f);
			float delta = Mathf.Repeat(target - _startAngle, 360f);
			_endAngle = _startAngle + delta + 360f * fullTurns;
			_lastTickSlot = SlotAt(_startAngle);
			_resultIndex = index;
			return true;
		}

		private int SlotAt(float angle) {
			return slotAngle > 0f ? Mathf.FloorToInt(angle / slotAngle + 0.5f) : 0;
		}

		private void Update() {
			if (!_spinning) {
				return;
			}

			_elapsed += Time.deltaTime;
			float t = spinDuration > 0f ? Mathf.Clamp01(_elapsed / spinDuration) : 1f;
			// Cubic ease out: fast start, slow stop.
			float eased = 1f - (1f - t) * (1f - t) * (1f - t);
			float angle = Mathf.Lerp(_startAngle, _endAngle, eased);
			wheel.localEulerAngles = new Vector3(0f, 0f, angle);

			int slot = SlotAt(angle);
			bool tick = slot != _lastTickSlot;
			_lastTickSlot = slot;

			if (t >= 1f) {
				_spinning = false;
				wheel.localEulerAngles = new Vector3(0f, 0f, Mathf.Repeat(_endAngle, 360f));
				Action<int> onStopped = _onStopped;
				_onStopped = null;
				if (onStopped != null) {
					onStopped(_resultIndex);
				}
			}

			if (tick) {
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_RouletteTick);
			}
		}
	}
}
