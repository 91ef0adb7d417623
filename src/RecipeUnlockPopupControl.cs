/*
 * Shows a recipe-unlock popup. Start fills the title texts and plays the intro clip. Init adds a
 * recipe item control, plays a sound and stores a callback, which fires on exit or, failing that,
 * on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Bellanor
{
	public class RecipeUnlockPopupControl : Control
	{
		public RectTransform itemContent;
		public ItemControl itemPrefab;
		public TextMeshProUGUI title;
		public TextMeshPro topText;
		public TextMeshPro itemName;
		public Button exitPanel;
		public Animation anim;
		public AnimationClip clip;

		System.Action _callback;

		protected override void Start () 
		{
			base.Start ();

			title.text = Game.instance.text.GetText("item_level_up_reward_recipe_title");
			topText.text = Game.instance.text.GetText("item_level_up_reward_recipe_top_text");

			exitPanel.onClick.AddListener(OnExit);

			anim.Play(clip.name);
		}

		/// <summary>
		/// Each call clones a new item control into itemContent.
		/// </summary>
		public void Init(string iName, object data, System.Action callback = null)
		{
			itemName.text = iName.ToUpper();

			ItemControl itemControl = Clone<ItemControl>(itemPrefab, true);
			itemControl.SetParent(itemContent);
			itemControl.mode = ItemControl.Mode.Recipe;
			itemControl.data = data;

			Game.instance.soundManager.PlaySound(eSoundId.eSFX_TutorialComplete);

			_callback = callback;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			exitPanel.onClick.RemoveListener(OnExit);

			Utils.Fire(_callback);
		}

		void OnExit()
		{
			// Clicks are ignored while the animation plays; the callback is cleared after firing
			// so OnDestroy does not fire it a second time.
			if (!anim.isPlaying)
			{
				Utils.Fire(_callback);
				_callback = null;

				WindowManager.instance.RemoveCurrentFullScreenWindow();
			}
		}
	}
}
