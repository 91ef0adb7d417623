using System;
using TMPro;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The speech bubble over an AI: an icon (innerImage) in a bubble (bubbleImage), optionally
	/// a countdown. It follows its parent from outside the AI's hierarchy, so flipping the AI does
	/// not mirror it. PopIn shows it at once, ScaleIn grows it in, ScaleOut shrinks it away and
	/// hides it. A tap on a visible bubble (forwarded by a BubbleClicker) fires OnClick.
	/// </summary>
	public class AiBubble : MonoBehaviour
	{
		public const float SCALE_SPEED = 6f;
		public const float PRESSED_SCALE = 0.9f;

		public SpriteRenderer bubbleImage;
		public SpriteRenderer innerImage;
		public GameObject outline;
		public TextMeshPro timerText;
		public Vector3 offset = new Vector3(0f, 6f, 0f);

		public event Action OnClick;
		public event Action<bool> onVisibleChange;

		Transform _parent;
		bool _visible;
		float _scale;
		float _targetScale;
		bool _pressed;
		Vector3 _innerScale = Vector3.one;

		bool _timerMode;
		DateTime _timerEnd;
		string _timerExpiredText;

		public Transform parent
		{
			get { return _parent; }
			set
			{
				_parent = value;
				Follow();
			}
		}

		public bool isVisible
		{
			get { return _visible; }
		}

		private void Awake()
		{
			if (GetComponent<SpriteRenderer>() == null)
			{
				gameObject.AddComponent<SpriteRenderer>();
			}
			if (bubbleImage == null)
			{
				bubbleImage = GetComponent<SpriteRenderer>();
			}
			transform.localScale = Vector3.zero;
		}

		public void UpdateInnerImage(string imageName, bool showOutline)
		{
			if (innerImage != null && Game.instance != null && Game.instance.assets != null)
			{
				innerImage.sprite = Game.instance.assets.GetTexture(imageName);
			}
			if (outline != null)
			{
				outline.SetActive(showOutline);
			}
		}

		public void UpdateInnerImageScale(Vector3 scale)
		{
			_innerScale = scale;
			if (innerImage != null)
			{
				innerImage.transform.localScale = scale;
			}
		}

		/// <summary>
		/// Shows the bubble at full size at once.
		/// </summary>
		public void PopIn()
		{
			Show();
			_scale = 1f;
			_targetScale = 1f;
			ApplyScale();
		}

		/// <summary>
		/// Shows the bubble growing from nothing.
		/// </summary>
		public void ScaleIn(bool playSound = false)
		{
			bool wasVisible = _visible;
			Show();
			if (!wasVisible)
			{
				_scale = 0f;
			}
			_targetScale = 1f;
			ApplyScale();
			if (playSound && Game.instance != null && Game.instance.soundManager != null)
			{
				Game.instance.soundManager.PlaySound(eSoundId.eSFX_Bubble);
			}
		}

		/// <summary>
		/// Shrinks the bubble away; it is hidden once gone.
		/// </summary>
		public void ScaleOut()
		{
			if (!gameObject.activeSelf)
			{
				SetVisible(false);
				return;
			}
			_targetScale = 0f;
			SetVisible(false);
		}

		void Show()
		{
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}
			Follow();
			SetVisible(true);
		}

		void SetVisible(bool visible)
		{
			if (_visible == visible)
			{
				return;
			}
			_visible = visible;
			if (onVisibleChange != null)
			{
				onVisibleChange(visible);
			}
		}

		/// <summary>
		/// With timer mode on, the bubble counts down to end, then shows expiredText.
		/// </summary>
		public void SetTimerMode(bool on, DateTime end, string expiredText)
		{
			_timerMode = on;
			_timerEnd = end;
			_timerExpiredText = expiredText;
			if (timerText != null)
			{
				timerText.gameObject.SetActive(on);
			}
			if (innerImage != null)
			{
				innerImage.gameObject.SetActive(!on);
			}
			UpdateTimer();
		}

		void UpdateTimer()
		{
			if (!_timerMode || timerText == null)
			{
				return;
			}
			TimeSpan left = _timerEnd - DateTime.Now;
			timerText.text = left.TotalSeconds > 0 ? Utils.FormatTimeSpan(left, true) : _timerExpiredText;
		}

		public void SetColor(Color color)
		{
			foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>(true))
			{
				Color c = spriteRenderer.color;
				c.a = color.a;
				spriteRenderer.color = c;
			}
			if (timerText != null)
			{
				Color c = timerText.color;
				c.a = color.a;
				timerText.color = c;
			}
		}

		public void OnMouseDown()
		{
			if (_visible)
			{
				_pressed = true;
				ApplyScale();
			}
		}

		public void OnMouseExit()
		{
			if (_pressed)
			{
				_pressed = false;
				ApplyScale();
			}
		}

		public void OnMouseUp()
		{
			bool wasVisible = _visible;
			_pressed = false;
			ApplyScale();
			if (wasVisible && OnClick != null)
			{
				OnClick();
			}
		}

		void Follow()
		{
			if (_parent != null)
			{
				transform.position = _parent.position + offset;
			}
		}

		void ApplyScale()
		{
			float s = _scale * (_pressed ? PRESSED_SCALE : 1f);
			transform.localScale = new Vector3(s, s, 1f);
		}

		private void LateUpdate()
		{
			Follow();
			UpdateTimer();

			if (_scale != _targetScale)
			{
				_scale = Mathf.MoveTowards(_scale, _targetScale, SCALE_SPEED * Time.deltaTime);
				ApplyScale();
				if (_scale == 0f && !_visible)
				{
					gameObject.SetActive(false);
				}
			}
		}
	}
}
