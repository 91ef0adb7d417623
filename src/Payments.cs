/*
 * Handles in-app payments through Google Play billing and the Facebook Canvas pay dialog.
 * Initialize subscribes to the billing events and starts billing. When billing is reported as
 * supported, the gem and starter package ids are queried: store prices and currency symbols are
 * cached, and purchases the store still lists are sent to the server for receipt verification. A
 * Google Play purchase started by Purchase ends in onPurchaseCompleted, which sends the receipt
 * through the shared ServerCommand. FacebookPurchase runs the whole flow in the pay dialog's
 * callback and rewards the user locally. isEnabled is set only by the billing callbacks, so
 * Purchase and Consume do nothing until Initialize has run and billing is supported.
 */
using System;
using MiniJSON;
using System.Collections.Generic;
using System.Linq;

namespace Bellanor
{
	public class Payments
	{
		/// <summary>
		/// Fired by Consume with the product id right after the consume request is issued, not when
		/// the store confirms the consumption.
		/// </summary>
		public Action<string> onConsume;

		/// <summary>
		/// A purchase failed: (int)PaymentsManager.PurchaseResult, message.
		/// </summary>
		public Action<int, string> onError;

		/// <summary>
		/// Created in Initialize. The query and purchase handlers that use it are subscribed in the
		/// same call, so it exists before they run.
		/// </summary>
		private ServerCommand _cmd;

		public Payments ()
		{
			this.isInitializing = false;
			this.isEnabled = false;
		}

		public bool isInitializing { get; set; }

		public bool isEnabled { get; set; }

		/// <summary>
		/// A purchase was started and has not completed or failed yet.
		/// </summary>
		public bool isInTransaction { get; private set; }

		/// <summary>
		/// The price to show for a package: the package's dollar price put in format
		/// ("${0:0.00}"), or its kreds on Kongregate.
		/// </summary>
		public string GetPrice(string id, string usd, long kreds, string format)
		{
			// On Kongregate, only the kreds amount is shown; usd and format are ignored.
			if (Bootstrap.insideKongregate)
			{
				return Utils.FormatNumber(kreds);
			}

			double value;
			// Parsing uses the invariant culture, so "4.99" with format "${0:0.00}" gives "$4.99"
			// on any device locale. A value that does not parse, such as "free", is returned
			// unchanged.
			if (TryParseUsd(usd, out value))
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, value);
			}
			return usd;
		}

		/// <summary>
		/// The store's price of a product as a plain number, or null when the store has not given
		/// one (callers then use GetFormattedPrice).
		/// </summary>
		public string GetProductPrice(string id, string usd)
		{
			string price;
			// Only id is used. An entry exists only after a successful inventory query that listed
			// that product.
			return _storePrices.TryGetValue(id, out price) ? price : null;
		}

		public string GetProductCurrencySymbol(string id, string defaultSymbol)
		{
			string symbol;
			return _storeCurrencySymbols.TryGetValue(id, out symbol) ? symbol : defaultSymbol;
		}

		public string GetFormattedPrice(string id, string usd)
		{
			double value;
			if (TryParseUsd(usd, out value))
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture, "${0:0.00}", value);
			}
			return usd;
		}

		static bool TryParseUsd(string usd, out double value)
		{
			// NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
			// spaces, but no thousands separators, so "1,000.00" fails and the raw string is
			// shown.
			return double.TryParse(usd, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
		}

		/// <summary>
		/// Prices the store reported (its inventory query), by product id.
		/// </summary>
		Dictionary<string, string> _storePrices = new Dictionary<string, string>();
		Dictionary<string, string> _storeCurrencySymbols = new Dictionary<string, string>();

		public void Initialize()
		{
			// Handlers are subscribed only on the first call. isInitializing is never cleared
			// here, so later calls do nothing.
			if (!isInitializing)
			{
				Logger.Log(LogCategory.Payment, "Initialize");
				this.isInitializing = true;
				_cmd = new ServerCommand ();

				// Subscribe to billing events:
				GoogleIABManager.billingSupportedEvent += onBillingEnabled;
				GoogleIABManager.billingNotSupportedEvent += onBillingDisabled;

				GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += onPurchaseVerify;
				GoogleIABManager.purchaseSucceededEvent += onPurchaseCompleted;
				GoogleIABManager.purchaseFailedEvent += onPurchaseFailed;

				GoogleIABManager.consumePurchaseSucceededEvent += onConsumptionCompleted;
				GoogleIABManager.consumePurchaseFailedEvent += onConsumptionFailed;

				GoogleIABManager.queryInventorySucceededEvent += onQuerySucceeded;
				GoogleIABManager.queryInventoryFailedEvent += onQueryFailed;

				GoogleIAB.enableLogging(true);
				GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
			}
		}

		public void Purchase(string id)
		{
			// When billing is not enabled, the call is ignored and isInTransaction stays false.
			if( isEnabled )
			{
				Logger.Log(LogCategory.Payment, "Purchase: id = {0}", new object[] {id});
				isInTransaction = true;
				GoogleIAB.purchaseProduct(id);
			}
		}

		public void FacebookPurchase(string id) 
		{
			Logger.Log(LogCategory.Payment, "FacebookPurchase: id = {0}", new object[] {id});
			isInTransaction = true;
			string address = Game.instance.serverAddress.Replace("wss://", "https://");
			FB.Canvas.Pay (
				string.Format(address + "/facebook/products/{0}", id), 
				"purchaseItem", 
				1, 
				1,
				1, 
				null, null, null, 
				(FBResult result) => 
			{
				string errorMessage = string.Empty;
				// The transaction ends on every result, including errors.
				isInTransaction = false;
				
				if (result.Error != null)
				{
					errorMessage = Game.instance.text.GetText("purchase_error" + result.Error);    
				}
				else if (result.Text != null)
				{
					Dictionary<string, object> dict = MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
					// A reply with error_code is a failure. The listed code keeps the plain
					// message; any other code is appended, e.g. 1234 gives the message followed by
					// ": 1234". A reply with neither Error nor Text neither rewards the user nor
					// shows a dialog.
					if (dict != null && dict.ContainsKey("error_code"))
					{
						errorMessage = Game.instance.text.GetText("purchase_error");
						long errorCode = (long)dict["error_code"];
						switch (errorCode)
						{
						case 1383010: // A prompt was already shown to the user
							break;
						default:
							errorMessage = Game.instance.text.GetText("purchase_error") + ": " + errorCode;
							break;
						}
					}
					else 
					{
						// reward user
						Game.instance.user.HasBoughtGems.Set(true);
						// Reached only when the reply text has no error_code. The purchase is
						// marked and the package is granted at once.
						Game.instance.user.OnConsumePackage(id);
					}
				}
				
				if (!string.IsNullOrEmpty(errorMessage))
				{
					OKPopupControl.ShowDialog(errorMessage, null, false);
				}
				
			});
		}

		public void Consume(string id, string transaction_id = "")
		{
			if ( isEnabled )
			{
				// The consume request and the onConsume notification both depend on billing being
				// enabled.
				Logger.Log(LogCategory.Profiler, "Consume id = {0} transaction_id = {1}", id, transaction_id);
				GoogleIAB.consumeProduct(id);
				Utils.Fire(onConsume, id);
			}
		}


		#region Triggers

		// Billing Callbacks
		private void onBillingEnabled() 
		{
			isEnabled = true;
			List<string> productIdsList = new List<string>();
			// Both package tables' keys are queried, so store product ids must match these keys to
			// receive prices.
			productIdsList.AddRange (Game.instance.data.gemPackages.Keys);
			productIdsList.AddRange (Game.instance.data.starterPackages.Keys);
			GoogleIAB.queryInventory (productIdsList.ToArray());
		}

		private void onBillingDisabled(string message) 
		{
			isEnabled = false;

		}

		private void onQuerySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			// The store's price of each product: the number, and the symbol of its formatted
			// price ("4,99 €" gives "€").
			foreach (GoogleSkuInfo sku in skus)
			{
				// Micros are divided by a million: 4990000 gives 4.99. ToString uses the current
				// culture, so the separator may be a comma.
				_storePrices[sku.productId] = (sku.priceAmountMicros / 1000000.0).ToString();
				// Digits, dots, commas and whitespace are removed, e.g. "US$1.99" gives "US$".
				_storeCurrencySymbols[sku.productId] = new string(sku.price.Where(c => !char.IsDigit(c) && c != '.' && c != ',' && !char.IsWhiteSpace(c)).ToArray());
			}

			// Purchases the store still reports are verified again, so one left unconsumed is
			// retried on the next query.
			foreach( GooglePurchase p in purchases )
			{
				// Send returns -1 without sending while an earlier send awaits its ack, because
				// ignorePrevCall is not set here. Only one of several purchases goes out at a
				// time.
				_cmd.Send(
					"command", "VerifyGooglePlayReceipt", 
					"json", p.originalJson, 
					"signature", p.signature, 
					"payload", p.developerPayload);
			}
		}
		
		private void onQueryFailed(string message)
		{

		}

		private void onPurchaseVerify(string data, string signature) 
		{

		}


		// Purchase Callbacks
		private void onPurchaseCompleted( GooglePurchase p ) 
		{
			isInTransaction = false;
			_cmd.Send(
				"command", "VerifyGooglePlayReceipt", 
				"json", p.originalJson, 
				"signature", p.signature, 
				"payload", p.developerPayload);

		}

		private void onPurchaseFailed( string message, int code ) 
		{
			isInTransaction = false;
			Logger.Log(LogCategory.Payment, "Purchase failed: {0} ({1})", message, code);
			// Listeners get the Error result code and the store's message. The numeric store code
			// is only logged.
			Utils.Fire(onError, (int)PaymentsManager.PurchaseResult.Error, message);

		}


		// Consumption Callbacks
		private void onConsumptionCompleted( GooglePurchase p ) 
		{

		}

		private void onConsumptionFailed( string message ) 
		{

		}
		#endregion
	}
}
