/*
 * Lists what the user's chosen transmuter exchange item can be traded for. GenerateList scans the
 * transmuter table for rows whose uid matches that item. It parses up to six exchange slots, each
 * a target uid and a count separated by a comma, into item targets and charm targets. Each target
 * is paired by index with a TransmuterCard carrying cost, image, slot number and count.
 * RefreshItems rebuilds the list view with item cards first and charm cards after them. Selecting
 * a card marks it as the transmuter selection and passes it to onCardSelected.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Bellanor
{
	public class TransmuterCardsControl : Control {

		public ListView listView;
		/// <summary>
		/// Parallel to tCard: entry i of one list describes entry i of the other.
		/// </summary>
		private List<ItemData> inventoryItemsList;
		/// <summary>
		/// Parallel to tCardforCharms in the same way.
		/// </summary>
		private List<Charm> charmItemsList;
		private List<TransmuterCard> tCard;
		private List<TransmuterCard> tCardforCharms;
		/// <summary>
		/// Receives the selected card after it has been flagged as the transmuter selection.
		/// </summary>
		public Action<InventoryItemCardControl.CardInfo> onCardSelected;

		/// <summary>
		/// cost comes from the row's quantity for the slot, and imageName is the source item's uid,
		/// or the bpf sprite for bpf item cards. quanityId is the slot number from 1 to 6, and
		/// noOfItems is the count after the comma.
		/// </summary>
		public class TransmuterCard{//This structure is used for cost, iconname. Images are loaded later.
			public long cost; public string imageName; public bool isTradePossible; public int quanityId; public int noOfItems;
			public TransmuterCard(long cost, string imageName, int quanityId, int noOfItems)
			{
				this.cost = cost;
				this.imageName = imageName;
				this.quanityId = quanityId;
				this.noOfItems = noOfItems;
				this.isTradePossible = true;
			}
		}

		protected override void Start() {
			base.Start();
			// The list is filled before the selection handler is attached.
			RefreshItems();
			listView.onObjectSelected += OnSelectedObjectChange;
		}

		protected override void OnDestroy() {
			base.OnDestroy ();
			listView.onObjectSelected -= OnSelectedObjectChange;
		}

		/// <summary>
		/// GenerateList builds its lists only once, so later calls redraw the same cards even if
		/// the exchange item has changed.
		/// </summary>
		public void RefreshItems(){

			GenerateList();
			listView.DeleteAll();

			if(CollectionUtils.NotEmpty(inventoryItemsList)){
				for(int i = 0; i < inventoryItemsList.Count; i++){
					// Each item card gets the TransmuterCard at the same index.
					listView.AddItem(new InventoryItemCardControl.CardInfo(InventoryControl.Mode.Transmuter, inventoryItemsList[i], null, null, null, false, tCard[i]));
				}
			}

			if (CollectionUtils.NotEmpty (charmItemsList)) {
				for (int j = 0; j < charmItemsList.Count; j++) {
					listView.AddItem (new InventoryItemCardControl.CardInfo (InventoryControl.Mode.Transmuter, charmItemsList [j], null, null, null, false, tCardforCharms [j]));
				}
			}
		}

		private void GenerateList(){
			bool isitemIsCharm = false;

			// The lists are built only when they do not exist yet, and all four are created
			// together.
			if (inventoryItemsList == null || charmItemsList == null) {
				inventoryItemsList = new List<ItemData> ();
				charmItemsList = new List<Charm> ();
				tCard = new List<TransmuterCard>();
				tCardforCharms = new List<TransmuterCard>();
				string selectedItemUid = (string)Game.instance.user.transmuterExchangeItem;
				// A uid starting with charm is treated as a charm.
				isitemIsCharm = selectedItemUid.StartsWith ("charm");

				Bpf bpfItem = new Bpf ();
				// The uid to match is normalised through the user's charm or through the item
				// table; the bpf uid is used as it stands.
				if (isitemIsCharm) {
					Charm cData = Game.instance.user.FindCharmByUid ((string)Game.instance.user.transmuterExchangeItem);
					selectedItemUid = cData.uid;
				} else if(selectedItemUid != bpfItem.uid) {
					ItemData data = Game.instance.data.FindItem ((string)Game.instance.user.transmuterExchangeItem);
					selectedItemUid = data.uid;
				}

				string[] splitBySeperator = null;
				int totalQuantityAvailableToTrade = 0;

				// Example: in a matching row, exchange1 charm_a,3 adds TransmuterCard(quantity1,
				// row uid, 1, 3) to the charm cards, plus the user's charm_a, or a new Charm when
				// the user has none. exchange1 sword,2 instead adds TransmuterCard(quantity1,
				// image, 1, 2) and the item data for sword.
				foreach (TransmuterData transData in Game.instance.data.transmuter.Values) {
					if (transData.uid == selectedItemUid) {

						if (!String.IsNullOrEmpty (transData.exchange1)) {
							splitBySeperator = transData.exchange1.Split (',');
							// A slot without a comma, or with a non-numeric count, throws here and
							// stops the whole list.
							totalQuantityAvailableToTrade = int.Parse (splitBySeperator [1]);
							if (splitBySeperator [0].StartsWith ("charm")) {//charm or anything else.
								tCardforCharms.Add (new TransmuterCard (transData.quantity1, transData.uid, 1, int.Parse (splitBySeperator [1])));
								Charm cData = Game.instance.user.FindCharmByUid (splitBySeperator [0]);
								if (cData == null) {
									// A charm the user does not own is still listed, through a new
									// Charm built from its uid.
									charmItemsList.Add (new Charm (splitBySeperator [0]));
								} else {
									charmItemsList.Add (Game.instance.user.FindCharmByUid (splitBySeperator [0]));
								}
							} else {
								string imageName = transData.uid;
								// The card image is the source item's image, so bpf swaps in its
								// sprite.
								if (transData.uid == bpfItem.uid) {
									imageName = bpfItem.sprite;
								}
								tCard.Add (new TransmuterCard (transData.quantity1, imageName, 1, int.Parse (splitBySeperator [1])));
								// Non-charm targets are looked up in the item table by the uid
								// before the comma.
								inventoryItemsList.Add (Game.instance.data.FindItem (splitBySeperator [0]));
							}
						}
						// Slots 2 to 6 repeat slot 1, each with its own exchange and quantity
						// fields and its own slot number.
						if (!String.IsNullOrEmpty (transData.exchange2)) {
							splitBySeperator = transData.exchange2.Split (',');
							totalQuantityAvailableToTrade = int.Parse (splitBySeperator [1]);
							if (splitBySeperator [0].StartsWith ("charm")) {
								tCardforCharms.Add (new TransmuterCard (transData.quantity2, transData.uid, 2, int.Parse (splitBySeperator [1])));
								Charm cData = Game.instance.user.FindCharmByUid (splitBySeperator [0]);
								if (cData == null) {
									charmItemsList.Add (new Charm (splitBySeperator [0]));
								} else {
									charmItemsList.Add (Game.instance.user.FindCharmByUid (splitBySeperator [0]));
								}
							} else {
								string imageName = transData.uid;
								if (transData.uid == bpfItem.uid) {
									imageName = bpfItem.sprite;
								}
								tCard.Add (new TransmuterCard (transData.quantity2, imageName, 2, int.Parse (splitBySeperator [1])));
								inventoryItemsList.Add (Game.instance.data.FindItem (splitBySeperator [0]));
							}
						}
						if (!String.IsNullOrEmpty (transData.exchange3)) {
							splitBySeperator = transData.exchange3.Split (',');
							totalQuantityAvailableToTrade = int.Parse (splitBySeperator [1]);
							if (splitBySeperator [0].StartsWith ("charm")) {
								tCardforCharms.Add (new TransmuterCard (transData.quantity3, transData.uid, 3, int.Parse (splitBySeperator [1])));
								Charm cData = Game.instance.user.FindCharmByUid (splitBySeperator [0]);
								if (cData == null) {
									charmItemsList.Add (new Charm (splitBySeperator [0]));
								} else {
									charmItemsList.Add (Game.instance.user.FindCharmByUid (splitBySeperator [0]));
								}
							} else {
								string imageName = transData.uid;
								if (transData.uid == bpfItem.uid) {
									imageName = bpfItem.sprite;
								}
								tCard.Add (new TransmuterCard (transData.quantity3, imageName, 3, int.Parse (splitBySeperator [1])));
								inventoryItemsList.Add (Game.instance.data.FindItem (splitBySeperator [0]));
							}
						}
						if (!String.IsNullOrEmpty (transData.exchange4)) {
							splitBySeperator = transData.exchange4.Split (',');
							totalQuantityAvailableToTrade = int.Parse (splitBySeperator [1]);
							if (splitBySeperator [0].StartsWith ("charm")) {
								tCardforCharms.Add (new TransmuterCard (transData.quantity4, transData.uid, 4, int.Parse (splitBySeperator [1])));
								Charm cData = Game.instance.user.FindCharmByUid (splitBySeperator [0]);
								if (cData == null) {
									charmItemsList.Add (new Charm (splitBySeperator [0]));
								} else {
									charmItemsList.Add (Game.instance.user.FindCharmByUid (splitBySeperator [0]));
								}
							} else {
								string imageName = transData.uid;
								if (transData.uid == bpfItem.uid) {
									imageName = bpfItem.sprite;
								}
								tCard.Add (new TransmuterCard (transData.quantity4, imageName, 4, int.Parse (splitBySeperator [1])));
								inventoryItemsList.Add (Game.instance.data.FindItem (splitBySeperator [0]));
							}
						}
						if (!String.IsNullOrEmpty (transData.exchange5)) {
							splitBySeperator = transData.exchange5.Split (',');
							totalQuantityAvailableToTrade = int.Parse (splitBySeperator [1]);
							if (splitBySeperator [0].StartsWith ("charm")) {
								tCardforCharms.Add (new TransmuterCard (transData.quantity5, transData.uid, 5, int.Parse (splitBySeperator [1])));
								Charm cData = Game.instance.user.FindCharmByUid (splitBySeperator [0]);
								if (cData == null) {
									charmItemsList.Add (new Charm (splitBySeperator [0]));
								} else {
									charmItemsList.Add (Game.instance.user.FindCharmByUid (splitBySeperator [0]));
								}
							} else {
								string imageName = transData.uid;
								if (transData.uid == bpfItem.uid) {
									imageName = bpfItem.sprite;
								}
								tCard.Add (new TransmuterCard (transData.quantity5, imageName, 5, int.Parse (splitBySeperator [1])));
								inventoryItemsList.Add (Game.instance.data.FindItem (splitBySeperator [0]));
							}
						}
						if (!String.IsNullOrEmpty (transData.exchange6)) {
							splitBySeperator = transData.exchange6.Split (',');
							totalQuantityAvailableToTrade = int.Parse (splitBySeperator [1]);
							if (splitBySeperator [0].StartsWith ("charm")) {
								tCardforCharms.Add (new TransmuterCard (transData.quantity6, transData.uid, 6, int.Parse (splitBySeperator [1])));
								Charm cData = Game.instance.user.FindCharmByUid (splitBySeperator [0]);
								if (cData == null) {
									charmItemsList.Add (new Charm (splitBySeperator [0]));
								} else {
									charmItemsList.Add (Game.instance.user.FindCharmByUid (splitBySeperator [0]));
								}
							} else {
								string imageName = transData.uid;
								if (transData.uid == bpfItem.uid) {
									imageName = bpfItem.sprite;
								}
								tCard.Add (new TransmuterCard (transData.quantity6, imageName, 6, int.Parse (splitBySeperator [1])));
								inventoryItemsList.Add (Game.instance.data.FindItem (splitBySeperator [0]));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Orders by ascending level and breaks ties by comparing uids.
		/// </summary>
		private int SortByLevel(ItemData x, ItemData y)
		{
			if (x.level == y.level) {
				return x.uid.CompareTo(y.uid);
			}

			return x.level.CompareTo(y.level);
		}

		/// <summary>
		/// The selected card is flagged before it is passed on, so the listener sees
		/// isTransmuterSelected already set.
		/// </summary>
		private void OnSelectedObjectChange() {
			(listView.SelectedObject as InventoryItemCardControl.CardInfo).isTransmuterSelected = true;
			Utils.Fire(onCardSelected, (listView.SelectedObject as InventoryItemCardControl.CardInfo));
		}

		/// <summary>
		/// True once RefreshItems has added at least one card.
		/// </summary>
		public bool HasItemsToTranmute() {
			return listView.ItemCount > 0;
		}

	}
}
