/*
 * Relays pointer input from this object to an AiBubble, and keeps its child box colliders enabled
 * only while that bubble is visible. Start gathers the colliders once, subscribes to the bubble's
 * visibility event and applies the current visibility. OnDestroy removes the subscription.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bellanor
{
	public class BubbleClicker : InputBehaviour
	{
		public AiBubble aiBubble;
		List<BoxCollider2D> _buubleColliders = new List<BoxCollider2D>();

		protected override void Start()
		{
			base.Start();

			// Collected once here, so colliders added to children later are never toggled.
			_buubleColliders.AddRange(GetComponentsInChildren<BoxCollider2D>());

			aiBubble.onVisibleChange += OnBubbleVisisbleChange;
			EnableColliders(aiBubble.isVisible);
		}

		void EnableColliders(bool enable)
		{
			foreach(var collider in _buubleColliders)
			{
				collider.enabled = enable;
			}
		}

		void OnDestroy()
		{
			aiBubble.onVisibleChange -= OnBubbleVisisbleChange;
		}

		protected override void OnInputMouseUpAsButton()
		{
			if(aiBubble != null)
			{
				aiBubble.OnMouseUp();
			}
		}

		protected override void OnInputMouseDown()
		{
			if(aiBubble != null)
			{
				aiBubble.OnMouseDown();
			}
		}

		protected override void OnInputMouseExit()
		{
			if(aiBubble != null)
			{
				aiBubble.OnMouseExit();
			}
		}

		void OnBubbleVisisbleChange(bool visible)
		{
			EnableColliders(visible);
		}
	}

}
