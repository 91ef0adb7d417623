// Stand-in for Unity's UnityEngine.UI.Selectable: the base of the interactive widgets (Button, Slider, Toggle,
// InputField, Scrollbar). It keeps `interactable`, the transition kind and sprite state, the pointer and selection
// state, and applies the sprite-swap transition to its target Image. A non-interactable Selectable takes no
// clicks, drags or typing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent]
	[ExecuteInEditMode]
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		protected enum SelectionState
		{
			Normal,
			Highlighted,
			Pressed,
			Disabled
		}

		[SerializeField]
		private Transition m_Transition = Transition.ColorTint;
		[SerializeField]
		private SpriteState m_SpriteState;
		[SerializeField]
		private bool m_Interactable = true;
		[SerializeField]
		private Graphic m_TargetGraphic;

		[System.NonSerialized]
		private bool m_TargetGraphicSet;
		[System.NonSerialized]
		private SelectionState m_CurrentSelectionState;
		[System.NonSerialized]
		private bool m_IsPointerInside;
		[System.NonSerialized]
		private bool m_IsPointerDown;
		[System.NonSerialized]
		private bool m_HasSelection;

		public Transition transition
		{
			get { return m_Transition; }
			set
			{
				if (m_Transition == value)
				{
					return;
				}
				m_Transition = value;
				OnSetProperty();
			}
		}

		public SpriteState spriteState
		{
			get { return m_SpriteState; }
			set
			{
				if (m_SpriteState.Equals(value))
				{
					return;
				}
				m_SpriteState = value;
				OnSetProperty();
			}
		}

		/// <summary>
		/// The graphic the transitions act on. Left empty, it is the object's own Graphic (Unity's editor fills it
		/// so when the component is added; here the widgets are built at run time, so it is looked up on use).
		/// </summary>
		public Graphic targetGraphic
		{
			get
			{
				if (m_TargetGraphic == null && !m_TargetGraphicSet)
				{
					m_TargetGraphic = GetComponent<Graphic>();
				}
				return m_TargetGraphic;
			}
			set
			{
				m_TargetGraphicSet = true;
				if (m_TargetGraphic == value)
				{
					return;
				}
				m_TargetGraphic = value;
				OnSetProperty();
			}
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
				{
					return;
				}
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
				{
					EventSystem.current.SetSelectedGameObject(null);
				}
				OnSetProperty();
			}
		}

		/// <summary>The target graphic as an Image (null when it is another kind of graphic).</summary>
		public Image image
		{
			get { return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		private bool isPointerInside
		{
			get { return m_IsPointerInside; }
			set { m_IsPointerInside = value; }
		}

		private bool isPointerDown
		{
			get { return m_IsPointerDown; }
			set { m_IsPointerDown = value; }
		}

		private bool hasSelection
		{
			get { return m_HasSelection; }
			set { m_HasSelection = value; }
		}

		public virtual bool IsInteractable()
		{
			// Only the flag is read here; Unity also returns false when a parent CanvasGroup
			// disallows interaction.
			return m_Interactable;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SelectionState state = SelectionState.Normal;
			if (hasSelection)
			{
				state = SelectionState.Highlighted;
			}
			m_CurrentSelectionState = state;
			InternalEvaluateAndTransitionToSelectionState(true);
		}

		protected override void OnDisable()
		{
			InstantClearState();
			base.OnDisable();
		}

		protected override void OnDidApplyAnimationProperties()
		{
			OnSetProperty();
		}

		private void OnSetProperty()
		{
			InternalEvaluateAndTransitionToSelectionState(true);
		}

		protected virtual void InstantClearState()
		{
			isPointerInside = false;
			isPointerDown = false;
			hasSelection = false;
			if (m_Transition == Transition.SpriteSwap)
			{
				DoSpriteSwap(null);
			}
		}

		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			// Only sprite swap is carried out, so ColorTint (the default) and Animation change
			// nothing here; Unity tints the target graphic or sets Animator triggers for those.
			if (m_Transition != Transition.SpriteSwap)
			{
				return;
			}
			Sprite transitionSprite;
			switch (state)
			{
				case SelectionState.Highlighted:
					transitionSprite = m_SpriteState.highlightedSprite;
					break;
				case SelectionState.Pressed:
					transitionSprite = m_SpriteState.pressedSprite;
					break;
				case SelectionState.Disabled:
					transitionSprite = m_SpriteState.disabledSprite;
					break;
				default:
					transitionSprite = null;
					break;
			}
			DoSpriteSwap(transitionSprite);
		}

		private void DoSpriteSwap(Sprite newSprite)
		{
			if (image == null)
			{
				return;
			}
			image.overrideSprite = newSprite;
		}

		protected bool IsHighlighted(BaseEventData eventData)
		{
			if (!IsActive())
			{
				return false;
			}
			if (IsPressed())
			{
				return false;
			}
			bool selected = hasSelection;
			if (eventData is PointerEventData)
			{
				var pointerData = eventData as PointerEventData;
				selected |= (isPointerDown && !isPointerInside && pointerData.pointerPress == gameObject)
					|| (!isPointerDown && isPointerInside && pointerData.pointerPress == gameObject)
					|| (!isPointerDown && isPointerInside && pointerData.pointerPress == null);
			}
			else
			{
				selected |= isPointerInside;
			}
			return selected;
		}

		protected bool IsPressed()
		{
			if (!IsActive())
			{
				return false;
			}
			return isPointerInside && isPointerDown;
		}

		protected void UpdateSelectionState(BaseEventData eventData)
		{
			if (IsPressed())
			{
				m_CurrentSelectionState = SelectionState.Pressed;
				return;
			}
			if (IsHighlighted(eventData))
			{
				m_CurrentSelectionState = SelectionState.Highlighted;
				return;
			}
			m_CurrentSelectionState = SelectionState.Normal;
		}

		private void EvaluateAndTransitionToSelectionState(BaseEventData eventData)
		{
			if (!IsActive())
			{
				return;
			}
			UpdateSelectionState(eventData);
			InternalEvaluateAndTransitionToSelectionState(false);
		}

		private void InternalEvaluateAndTransitionToSelectionState(bool instant)
		{
			SelectionState transitionState = m_CurrentSelectionState;
			if (IsActive() && !IsInteractable())
			{
				transitionState = SelectionState.Disabled;
			}
			DoStateTransition(transitionState, instant);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			if (IsInteractable() && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
			isPointerDown = true;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			isPointerDown = false;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			isPointerInside = true;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			isPointerInside = false;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			hasSelection = true;
			EvaluateAndTransitionToSelectionState(eventData);
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			hasSelection = false;
			EvaluateAndTransitionToSelectionState(eventData);
		}
	}
}
