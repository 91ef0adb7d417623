// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour: the base of every UI component. The engine's frame
// loop calls its messages by name (Awake, OnEnable, Start, OnDisable, OnDestroy, OnRectTransformDimensionsChange ...);
// here they are protected virtual so the game's own bases can override them and call base.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected UIBehaviour()
		{
		}

		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		/// <summary>True when the component is enabled and its GameObject is active in the hierarchy.</summary>
		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}

		/// <summary>True once the component has been destroyed (Unity's null test on a destroyed object).</summary>
		public bool IsDestroyed()
		{
			return this == null;
		}

		protected virtual void OnRectTransformDimensionsChange()
		{
		}

		protected virtual void OnBeforeTransformParentChanged()
		{
		}

		protected virtual void OnTransformParentChanged()
		{
		}

		protected virtual void OnDidApplyAnimationProperties()
		{
		}

		protected virtual void OnCanvasGroupChanged()
		{
		}

		protected virtual void OnCanvasHierarchyChanged()
		{
		}
	}
}
