using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The chest model of the chest screen: its Animation plays idleAnim, then openAnim blended
	/// with itemPopupAnim while the itemPopup particles burst and the found item shows in
	/// itemContent.
	/// </summary>
	public class Chest : MonoBehaviour
	{
		public Animation anim;
		public AnimationClip idleAnim;
		public AnimationClip openAnim;
		public AnimationClip itemPopupAnim;
		public ParticleSystem itemPopup;
		public RectTransform itemContent;

		private void Awake()
		{
			if (anim == null)
			{
				anim = GetComponent<Animation>();
			}
			if (anim == null)
			{
				anim = gameObject.AddComponent<Animation>();
			}

			// The states play the clips by name, so each clip must be known to the Animation.
			AddClip(idleAnim);
			AddClip(openAnim);
			AddClip(itemPopupAnim);
		}

		private void AddClip(AnimationClip clip)
		{
			if (clip != null && anim.GetClip(clip.name) == null)
			{
				anim.AddClip(clip, clip.name);
			}
		}
	}
}
