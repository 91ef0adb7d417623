/*
 * Builds the transmuter screen: Start clones a short card list, places the transmuter cards inside
 * it and a banner inside the cards, starts loading a decorative asset, and hooks the close buttons
 * and two user counters. OnDestroy removes those hooks and closes the transmuter view. The speech
 * bubble shows how many daily transmutations remain, and picking a card either shows an error or
 * asks for confirmation before sending a transmute command. The HUD's shortMenu counter is raised
 * in Start and lowered in OnDestroy, so the two must stay paired.
 */
using UnityEngine;
using Bellanor;

namespace Bellanor
{
	public class TransmuterControl : Control
	{
		public CardsListShortControl cardsListPrefab;
		CardsListShortControl cardsList;
		public TransmuterCardsControl transmuterCardsPrefab;
		TransmuterCardsControl transmuterCards;
		public TransmuterBannerControl transmuterBannerPrefab;
		TransmuterBannerControl transmuterBannerControl;
		public TMPro.TextMeshProUGUI topText;
		/// <summary>
		/// Hash of the animator state in which Update hides the context bubble.
		/// </summary>
		private int _noneStateId = Animator.StringToHash("Base Layer.None");

		private LoadingReference _hdReference;
		private long _currentDialog;

		/// <summary>
		/// Attaches the loaded asset only while hdRoot is empty, so a second result adds no
		/// duplicate. Sorting order 100 is forced on the first IsoSorting found in it.
		/// </summary>
		private void OnHdLoad(LoadResult result)
		{
			if (result == LoadResult.Success)
			{
				var hdResult = _hdReference.Instanciate<GameObject>();
				if(hdResult != null && cardsList.hdRoot.childCount == 0)
				{
					hdResult.transform.SetParent(cardsList.hdRoot, false);
					IsoSorting isoSorting = hdResult.GetComponentInChildren<IsoSorting>();
					if(isoSorting != null)
						isoSorting.ForceSortingOrder = 100;
				}
			}
		}

		protected override void Start()
		{
			base.Start();
			this.topText.text = Utils.FormatTitle(Game.instance.text.GetText("int_transmuter2019_transmuter01"), false);
			_hdReference = new LoadingReference();
			// Subscribed before LoadAsync is called below, so the result cannot be missed.
			_hdReference.OnAsyncResult += OnHdLoad;

			cardsList = Clone<CardsListShortControl>(cardsListPrefab);
			cardsList.SetParent(this);
			cardsList.backgroundExitButton.onClick.AddListener(OnCloseClick);
			cardsList.exitButton.onClick.AddListener(OnCloseClick);

			transmuterCards = Control.Clone<TransmuterCardsControl>(transmuterCardsPrefab);
			transmuterCards.SetParent(cardsList.cardsPanel);
			transmuterCards.onCardSelected += OnCardSelected;

			transmuterBannerControl = Control.Clone<TransmuterBannerControl>(transmuterBannerPrefab);
			transmuterBannerControl.SetParent(transmuterCards);

			// The banner is first filled 0.25 s after Start; later refreshes come from the two
			// counter change events.
			StartCoroutine(TimerUtils.CallbackIn(0.25f, () => { OnUpdateDialog(null, null); }));

			Game.instance.user.transmuterDailyTransCount.onChange += OnUpdateDialog;
			Game.instance.user.transmuterSubscriptionFreeExchangeCount.onChange += OnUpdateDialog;

			string hdContent = "transmuter_hd";
			_hdReference.LoadAsync(hdContent, typeof(GameObject));

			++Game.instance.playerHud.shortMenu;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_hdReference != null)
			{
				_hdReference.OnAsyncResult -= OnHdLoad;
			}

			View viewTransmuter = Game.instance.views.GetView<ViewTransmuter>();
			if(viewTransmuter != null)
				viewTransmuter.ViewClose();

			cardsList.backgroundExitButton.onClick.RemoveListener(OnCloseClick);
			cardsList.exitButton.onClick.RemoveListener(OnCloseClick);

			Game.instance.user.transmuterDailyTransCount.onChange -= OnUpdateDialog;
			Game.instance.user.transmuterSubscriptionFreeExchangeCount.onChange -= OnUpdateDialog;

			transmuterCards.onCardSelected -= OnCardSelected;

			--Game.instance.playerHud.shortMenu;
		}

		void OnUpdateDialog(object sender, CallbackArg e)
		{
			// The remaining count is the daily limit minus today's uses: with a limit of 5 and 2
			// used, the text gets 3 and 5. The unlimited text replaces this for an active
			// subscription whose exchange item is the Bpf uid, and the no-item text overrides
			// both.
			var transmuterBannerText = string.Format(Game.instance.text.GetText("transmuter_banner"), Game.instance.data.constants.transmuterDailyTransactions - Game.instance.user.transmuterDailyTransCount, Game.instance.data.constants.transmuterDailyTransactions);
			if (Game.instance.user.subscription.isActive() && (string)Game.instance.user.transmuterExchangeItem == new Bpf().uid)
				transmuterBannerText = Game.instance.text.GetText("transmuter_banner_unlimited");
			if (!transmuterCards.HasItemsToTranmute())
				transmuterBannerText = Game.instance.text.GetText("transmuter_banner_no_item");

			if (!string.IsNullOrEmpty(transmuterBannerText))
			{
				cardsList.nextBubbleArrow.gameObject.SetActive(false);
				cardsList.contextContainer.gameObject.SetActive(true);
				cardsList.contextText.text = transmuterBannerText;
				// The bubble sound plays only when the views report idle.
				if(Game.instance.views.IsIdle())
					Game.instance.soundManager.PlaySound(eSoundId.eSFX_Bubble);
			}
		}

		void OnCardSelected(InventoryItemCardControl.CardInfo data)
		{
			// Read when the card is picked and captured by the confirm callback below.
			string itemId = Game.instance.user.transmuterExchangeItem;
			string name = string.Empty;
			if (data.data is Charm)
			{
				Charm charm = data.data as Charm;
				name = Game.instance.text.GetCharmText(charm);
			}
			else
			{
				ItemData item = data.data as ItemData;
				name = item.name;
			}

			// Cards that cannot be traded stop here, before the daily limit is checked.
			if (!data.transmuterCard.isTradePossible)
			{
                Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("transmuter_item_error")), InfoPanel.MessageType.Error);
				return;
			}

			// Allowed under the daily limit, or without limit for an active subscription
			// exchanging the Bpf item. Example: limit 5, count 5, no subscription goes to the
			// limit message.
			if (Game.instance.user.transmuterDailyTransCount < Game.instance.data.constants.transmuterDailyTransactions || (Game.instance.user.subscription.isActive() && (string)Game.instance.user.transmuterExchangeItem == new Bpf().uid))
			{
				PopupUtils.ConfirmPopupShow("Confirm", string.Format(Game.instance.text.GetText("transmuter_item_confirm"), Utils.FormatTitle(name, false)), Game.instance.text.GetText("yes"), Game.instance.text.GetText("no"), () =>
				{
                    // Sends the exchange item and the card's quantity id. The counters are not
                    // changed here, so the banner refreshes only when the user's counter values
                    // change.
                    Game.instance.ServerSend("command", "transmute", "itemId", itemId, "quantityId", data.transmuterCard.quanityId);
                },
				null);
			}
			else
			{
                Game.instance.infoPanel.PushMessage(string.Format(Game.instance.text.GetText("tranmueter_limit_reached")), InfoPanel.MessageType.Error);
			}
		}

		void Update()
		{
			// Checked every frame on layer 0, so the bubble closes whenever the card list animator
			// is in the state hashed above.
			if (cardsList.animator.GetCurrentAnimatorStateInfo(0).fullPathHash == _noneStateId)
			{
				cardsList.contextContainer.gameObject.SetActive(false);
			}
		}

		void OnCloseClick()
		{
			View viewTransmuter = Game.instance.views.GetView<ViewTransmuter>();
			if(viewTransmuter != null)
				viewTransmuter.ViewClose();
		}
	}
}
