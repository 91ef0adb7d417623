using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Bellanor {
	/// <summary>
	/// Base of the world objects the player taps (AIs, modules, grass...). Pointer events on the
	/// object go to InputManager, which passes them back as OnInput* while the world has the input
	/// (no window open): down, tap (OnInputMouseUpAsButton, then OnMouseUp handlers), release after
	/// a drag or a long press, long press, exit.
	/// </summary>
	public class InputBehaviour : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerExitHandler, IDragHandler {
		/// <summary>
		/// Fired after a tap on this object.
		/// </summary>
		public event Action OnMouseUp;

		protected virtual void Start() {
		}

		protected virtual void OnInputMouseDown() {
		}

		protected virtual void OnInputMouseUpAsButton() {
		}

		protected virtual void OnInputMouseUpAfterDrag() {
		}

		protected virtual void OnInputMouseExit() {
		}

		protected virtual void OnInputLongPress() {
		}

		internal void InputMouseDown() {
			OnInputMouseDown();
		}

		internal void InputMouseUpAsButton() {
			OnInputMouseUpAsButton();

			if (OnMouseUp != null) {
				OnMouseUp();
			}
		}

		internal void InputMouseUpAfterDrag() {
			OnInputMouseUpAfterDrag();
		}

		internal void InputMouseExit() {
			OnInputMouseExit();
		}

		internal void InputLongPress() {
			OnInputLongPress();
		}

		static InputManager manager {
			get {
				if (Game.instance != null && Game.instance.inputManager != null) {
					return Game.instance.inputManager;
				}
				return InputManager.instance;
			}
		}

		void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
			if (manager != null) manager.PointerDown(this, eventData);
		}

		void IPointerUpHandler.OnPointerUp(PointerEventData eventData) {
			if (manager != null) manager.PointerUp(this, eventData);
		}

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
			if (manager != null) manager.PointerClick(this, eventData);
		}

		void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
			if (manager != null) manager.PointerExit(this, eventData);
		}

		void IDragHandler.OnDrag(PointerEventData eventData) {
			if (manager != null) manager.Drag(this, eventData);
		}
	}
}
