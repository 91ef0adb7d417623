/*
 * Shows how many of the user's chosen transmuter exchange item they hold, together with its image.
 * The count comes from the inventory item with that uid if one exists, otherwise from the Bpf
 * helper when the uid is the bpf one, otherwise from the charm with that uid. The count is
 * recomputed whenever the daily transmute count or the subscription free exchange count changes,
 * but the image is loaded only in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace Bellanor
{
	public class TransmuterBannerControl : Control {

		public TextMeshProUGUI text;
		public ImageLoader image;
		private InventoryItem ii;
		private Charm charmData;
		private long count;

		protected override void Start() 
		{
			base.Start();
			Game.instance.user.transmuterDailyTransCount.onChange += OnTransmuteUpdated;
			Game.instance.user.transmuterSubscriptionFreeExchangeCount.onChange += OnTransmuteUpdated;

			ii = Game.instance.user.FindInventoryItemByUid((string)Game.instance.user.transmuterExchangeItem);
			// The image name is the uid itself, except for bpf, which uses the Bpf sprite.
			string imageName = (string)Game.instance.user.transmuterExchangeItem;

			if(ii != null)
			{
				count = ii.TotalQuantity();
			} else if((string)Game.instance.user.transmuterExchangeItem == "bpf") {
				Bpf bpfItem = new Bpf ();
				count = bpfItem.getBpfCount ();
				imageName = bpfItem.sprite;
			} else {
				charmData = Game.instance.user.FindCharmByUid((string)Game.instance.user.transmuterExchangeItem);
				count = charmData.Total;
			}
			text.text = count.FormatNumber();
			image.LoadAsync(imageName);

		}

		private void OnTransmuteUpdated(object sender, CallbackArg e) 
		{
			ii = Game.instance.user.FindInventoryItemByUid((string)Game.instance.user.transmuterExchangeItem);
			Bpf bpfItem = new Bpf ();
			if (ii != null)
			{
				count = ii.TotalQuantity();
			} else if((string)Game.instance.user.transmuterExchangeItem == bpfItem.uid) {
				count = bpfItem.getBpfCount();
			} else {
				charmData = Game.instance.user.FindCharmByUid((string)Game.instance.user.transmuterExchangeItem);
				count = charmData.Total;
			}
			text.text = count.FormatNumber();

		}

		protected override void OnDestroy()
		{	
			// Unsubscribes from the same two counters that Start subscribed to.
			Game.instance.user.transmuterDailyTransCount.onChange -= OnTransmuteUpdated;
			Game.instance.user.transmuterSubscriptionFreeExchangeCount.onChange -= OnTransmuteUpdated;
			base.OnDestroy();
		}

	}

}
