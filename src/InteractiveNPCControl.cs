/*
 * Full-screen dialog for an interactive NPC visitor. Start fills in level, name, class, a random
 * dialog line and background text, begins an async load of the NPC's HD Spine prefab, and plays
 * the bubble-open animation. Exit, OK or the click catcher closes the window, plays the bubble
 * animation backwards and invokes OnClose. NPC must be set before Start, which logs NPC.Uid.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0162
#pragma warning disable 0219
#pragma warning disable 0414

namespace Bellanor
{
	public class InteractiveNPCControl : Control
	{
		public InteractiveNPC NPC { get; set; }

		public System.Action OnClose { get; set; }

		public GameObject hdSpineRoot;

		public TextMeshProUGUI visitorLevel;
		public TextMeshProUGUI visitorName;
		public TextMeshProUGUI visitorClass;
		public TextMeshProUGUI visitorDialog;
		public TextMeshProUGUI visitorDialogExtended;
		public TextMeshProUGUI okButtonText;

		public Button exitButton;
		public Button okButton;
		public ButtonController clickCatcher;

		public Animation dialogAnimation;
		public AnimationClip dialogIn;

		/// <summary>
		/// Holds the async load of the NPC's HD asset. OnDestroy unloads it.
		/// </summary>
		LoadingReference _hd;
		#region Unity
		protected override void Start()
		{
			base.Start();
			Debug.Log("InteractiveNPCControl " + NPC.Uid);
			UpdateUI();
			exitButton.onClick.AddListener(OnExit);
			okButton.onClick.AddListener(OnExit);
			clickCatcher.onClick.AddListener(OnExit);

			Game.instance.soundManager.PlaySound(eSoundId.eSFX_CardListOpen);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_hd != null)
			{
				// The handler is detached before unloading, so a load still in flight does not
				// call back into a destroyed control.
				_hd.OnAsyncResult -= OnSpineLoadingResult;
				_hd.Unload();
			}

			exitButton.onClick.RemoveListener(OnExit);
			okButton.onClick.RemoveListener(OnExit);
			clickCatcher.onClick.RemoveListener(OnExit);
		}
		#endregion

		void OnExit()
		{
			WindowManager.instance.RemoveCurrentFullScreenWindow();
			CloseDialogBubble();

			if (OnClose != null)
				OnClose();
		}

		void OnSpineLoadingResult(LoadResult result)
		{
			// The handler removes itself, so it handles exactly one result.
			_hd.OnAsyncResult -= OnSpineLoadingResult;
			if (result == LoadResult.Success)
			{
				GameObject prefab = GameObject.Instantiate(_hd.GetAsset<GameObject>());
				if (prefab != null)
				{
					// After parenting to hdSpineRoot, position is zeroed and scale reset, so the
					// instance sits at the root's origin at unit scale.
					prefab.transform.parent = hdSpineRoot.transform;
					prefab.transform.localPosition = Vector3.zero;
					prefab.transform.localScale = Vector3.one;
				}
			}
		}
		void UpdateUI()
		{
			if (NPC != null)
			{
				// This check keeps a repeated UpdateUI from starting a second load.
				if (_hd == null)
				{
					_hd = new LoadingReference();
					_hd.OnAsyncResult += OnSpineLoadingResult;
					_hd.LoadAsync(NPC.HdAsset, typeof(GameObject));
				}

				visitorLevel.text = NPC.Level;
				visitorName.text = Game.instance.text.GetDialogsText(NPC.Name, true);
				visitorClass.text = Game.instance.text.GetText(NPC.Class, true, true);
				// The dialog line is chosen at random each time UpdateUI runs.
				visitorDialog.text = Game.instance.text.GetDialogsText(NPC.GetRandomDialogKey(), true);
				visitorDialogExtended.text = Game.instance.text.GetDialogsText(NPC.Background, true);
				okButtonText.text = Game.instance.text.GetText("ok", true, true);
				OpenDialogBubble();
			}
		}

		void OpenDialogBubble()
		{
			// Speed 1 from time 0 plays the open clip forwards from its start.
			dialogAnimation[dialogIn.name].speed = 1;
			dialogAnimation[dialogIn.name].time = 0;
			dialogAnimation.Play(dialogIn.name);
		}

		void CloseDialogBubble()
		{
			// Reuses the open clip with speed -1, starting from its full length, so it plays
			// backwards from the end.
			dialogAnimation[dialogIn.name].speed = -1;
			dialogAnimation[dialogIn.name].time = dialogAnimation[dialogIn.name].length;
			dialogAnimation.Play(dialogIn.name);
		}
	}
}
