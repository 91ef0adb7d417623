/*
 * Base for UI lists whose slots are children of content, with setup and teardown hooks through
 * InitSpecific and DestroySpecific. When content has a LayoutElement, a UI-priority scheduler
 * update sets its preferred width to content height times child count; for example, height 80 with
 * 5 slots gives 400.
 */
using Bellanor;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Bellanor
{
	public abstract class SlotsManager : MonoBehaviour
	{
		public RectTransform content;

		private LayoutElement _layout;
		
		protected virtual void InitSpecific() {}
		protected virtual void DestroySpecific() {}

		protected virtual void Start()
		{
			InitSpecific();

			// With no LayoutElement, no update is registered and the width is never adjusted.
			_layout = content.GetComponent<LayoutElement>();

			if (_layout != null) {
				Game.instance.gameScheduler.RegisterUpdate(UpdateUI, Scheduler.Priority.Ui);
			}
		}
		
		protected virtual void OnDestroy()
		{
			DestroySpecific();

			if (_layout != null) {
				Game.instance.gameScheduler.UnregisterUpdate(UpdateUI);
			}
		}

		private void UpdateUI()
		{			
			_layout.preferredWidth = (content.transform as RectTransform).rect.height * content.childCount;
		}

		protected void AddSlot(Transform slot)
		{
			slot.parent = content;
		}
		
		protected void RemoveSlot(Transform slot)
		{
			slot.parent = null;
		}
		
		protected void RemoveAllSlot()
		{
			List<Transform> children = new List<Transform>();
			// The children are copied first, because reparenting inside a loop over content would
			// shift childCount and indices.
			for (int i = 0; i < content.childCount; ++i) {
				children.Add(content.GetChild(i));
			}
			
			foreach (Transform child in children) {
				child.parent = null;
			}
		}

		protected void DestroySlot(Transform slot)
		{
			GameObject.Destroy(slot.gameObject);
		}
		
		protected void DestroyAllSlot()
		{
			List<Transform> children = new List<Transform>();
			for (int i = 0; i < content.childCount; ++i) {
				children.Add(content.GetChild(i));
			}
			
			foreach (Transform child in children) {
				GameObject.Destroy(child.gameObject);
			}
		}
	}
}
