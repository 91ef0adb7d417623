using System.Linq;
using TMPro;
using UnityEngine;

namespace Bellanor
{
	public class PromotionsControl : Control
	{
		public ButtonController exitButton;
		public TextMeshProUGUI topText;
		public ListView listView;
		public ListViewScroller listViewScroller;
		public LoginNotificationControl loginNotificationControl;

		protected override void Start()
		{
			base.Start();

			topText.text = Game.instance.text.GetText("login_notification_title");

			exitButton.onClick.AddListener(OnExit);

			InitPromotions();

			Game.instance.playerHud.shortMenu++;
			Game.instance.playerHud.showGemsMode++;
			Game.instance.playerHud.showGoldMode++;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			exitButton.onClick.RemoveListener(OnExit);

			Game.instance.playerHud.shortMenu--;
			Game.instance.playerHud.showGemsMode--;
			Game.instance.playerHud.showGoldMode--;
		}

		private void InitPromotions()
		{
			var promotions = Game.instance.user.WhatsNew.OrderBy(x => x.order);

			foreach (var curPromotion in promotions)
			{
				GameObject newPromotionPrefab = Game.instance.assets.LoadGameObject("PromotionTemplate" + curPromotion.name);
				if (curPromotion.isValid && newPromotionPrefab != null)
				{
					var isPromotionValid = false;

					switch (curPromotion.platform.ToLower())
					{
						case "android":
							isPromotionValid = true;
							break;

						case "web":
#if UNITY_WEBGL
							isPromotionValid = true;
#endif
							break;

						case "facebook":
							if (Bootstrap.insideFacebookCanvas)
							{
								isPromotionValid = true;
							}
							break;

						case "kongregate":
							if (Bootstrap.insideKongregate)
							{
								isPromotionValid = true;
							}
							break;

						case "miniclip":
							if (Bootstrap.insideMiniclip)
							{
								isPromotionValid = true;
							}
							break;

						case "u77":
                            if (Bootstrap.insideU77)
							{
								isPromotionValid = true;
							}
							break;

						case "armorgames":
							if (Bootstrap.insideArmorGames)
							{
								isPromotionValid = true;
							}
							break;

						case "steam":
                            if (BellanorNative.isSteam)
							{
								isPromotionValid = true;
							}
							break;

						case "all":
							isPromotionValid = true;
							break;

						default:
							isPromotionValid = false;
							break;
					}

					if (isPromotionValid)
					{
						listView.AddItem(curPromotion);
					}
				}
			}

			listView.UpdateList();
			listViewScroller.OnEndDrag(null);
		}

		private void OnExit()
		{
            WindowManager.instance.RemoveCurrentFullScreenWindow();
            AppsFlyerWrapper.TrackNewsClosed();
		}
	}
}
