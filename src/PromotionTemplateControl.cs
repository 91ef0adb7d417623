/*
 * Fills a promotion template's images, texts and buttons from the Promotion held by
 * PromotionTemplateData on the same object, and runs the buttons' actions. Awake subscribes to
 * that component's onChange, so assigning a different promotion triggers UpdateUI. Images come
 * from the promotion's texture cache or are downloaded into it, and actions open a URL or a named
 * menu.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0618

namespace Bellanor
{
	public class PromotionTemplateControl : Control
	{
		public RawImage[] images;
		public TMPro.TextMeshProUGUI[] texts;
		public Button[] actions;

		private PromotionTemplateData _pTemplateData;

		protected Promotion promotion
		{
			get { return _pTemplateData != null ? _pTemplateData.promotion : null; }
		}

		protected override void Awake()
		{
			base.Awake();

			// A PromotionTemplateData must sit on the same GameObject; it is used without a null
			// check.
			_pTemplateData = GetComponent<PromotionTemplateData>();
			_pTemplateData.onChange += OnPromotionChange;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			_pTemplateData.onChange -= OnPromotionChange;
		}

		private void OnPromotionChange()
		{
			UpdateUI();
		}

		protected virtual void UpdateUI()
		{
			if (promotion != null)
			{
				for (int i = 0; i < images.Length; ++i)
				{
					RawImage curImage = images[i];
					// Image slot i takes the texture named by the promotion's i-th image entry.
					var textureName = promotion.images[i] as string;

					if(promotion.textures.ContainsKey(textureName))
					{
						curImage.texture = promotion.textures[textureName] as Texture;
					}
					else
					{
						curImage.texture = null;
						var webLoader = new WebAssetLoader();
						// On a successful download, the texture is shown and also cached in
						// promotion.textures, so later updates skip the download.
						webLoader.Load(textureName, (www) =>
						{
							try
							{
								if (string.IsNullOrEmpty(www.error))
								{
									curImage.texture = www.texture;
									promotion.textures[textureName] = www.texture;
								}
							}
							catch { }
						});
					}
				}

				for (int i = 0; i < texts.Length; ++i)
				{
					texts[i].text = promotion.getText(i);
				}

				for (int i = 0; i < actions.Length; ++i)
				{
					var curAction = promotion.actions[i];
					// curAction is copied on each pass, so each button's closure keeps its own
					// action.
					actions[i].onClick.AddListener(() => { ExecuteAction(curAction); });
				}
			}
		}

		protected void ExecuteAction(PromotionAction action)
		{
			switch ((PromotionAction.Action)action.id)
			{
				case PromotionAction.Action.OpenWebpage:
					OpenUrl(action.data);
					break;

				case PromotionAction.Action.OpenMenu:
					OpenMenu(action.data);
					break;
			}
		}

		protected void OpenUrl(string url)
		{
			Application.OpenURL(url);
		}

		private void OpenMenu(string data)
		{
			// data must name a type in the Bellanor namespace. Otherwise nothing happens, and only
			// the names listed below act.
			System.Type menuType = System.Type.GetType("Bellanor." + data);
			if (menuType != null)
			{
				switch (data)
				{
					case "ViewCity":
						Game.instance.gameMachine.TransitionTo<StateCity>();
						break;

					case "ViewRoulette":
                        Game.instance.gameMachine.TransitionTo<StateRoulette>();
						break;

					case "ViewTavern":
						Game.instance.gameMachine.TransitionTo<StateTavern>();
						break;

					case "ViewChest":
						Game.instance.gameMachine.TransitionTo<StateChest>();
						break;

					case "ViewBulk":
						{
							// ViewBulk opens only if some quest is done, or if a bulk run is in
							// progress and not yet complete.
							var doneQuestsCount = Game.instance.user.Quests.Where(x => x.State == "done").Count();
							if (doneQuestsCount > 0 ||
								(Game.instance.user.Bulk != null && Game.instance.user.Bulk.localCompleteAt > System.DateTime.Now && Game.instance.user.Bulk.currentState != Bulk.State.None))
							{
								var blankView = Game.instance.views.ViewCreate(menuType);
								blankView.ViewShow();
							}
						}
						break;

					case "ViewAchievements":
					case "ViewAvatar":
					case "ViewBlueprints":
					case "ViewChat":
					case "ViewGemPackages":
					case "ViewHeroes":
					case "ViewInventory":
					case "ViewTrade":
					case "ViewWorkers":
						{
							var blankView = Game.instance.views.ViewCreate(menuType);
							blankView.ViewShow();
						}
						break;

					default:
						break;
				}
			}
		}
	}
}
