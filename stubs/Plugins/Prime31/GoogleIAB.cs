// Stands in for Prime31's Google Play in-app billing plug-in (GoogleIAB, GoogleIABManager,
// GooglePurchase, GoogleSkuInfo): billing is never supported here, so every request answers with its
// failure event and nothing is ever bought.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class GoogleIAB
	{
		/// <summary>Google Play's BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE.</summary>
		const int BillingUnavailable = 3;
		const string NotAvailable = "Billing service unavailable on device";

		static bool _logging;

		public static void enableLogging(bool shouldEnable)
		{
			_logging = shouldEnable;
		}

		/// <summary>Answers at once with billingNotSupportedEvent.</summary>
		public static void init(string publicKey)
		{
			Log("init");
			GoogleIABManager.FireBillingNotSupported(NotAvailable);
		}

		public static void queryInventory(string[] skus)
		{
			Log("queryInventory " + (skus == null ? 0 : skus.Length) + " skus");
			GoogleIABManager.FireQueryInventoryFailed(NotAvailable);
		}

		public static void purchaseProduct(string sku)
		{
			Log("purchaseProduct " + sku);
			GoogleIABManager.FirePurchaseFailed(NotAvailable, BillingUnavailable);
		}

		public static void consumeProduct(string sku)
		{
			Log("consumeProduct " + sku);
			GoogleIABManager.FireConsumePurchaseFailed(NotAvailable);
		}

		static void Log(string message)
		{
			if (_logging)
			{
				Debug.Log("GoogleIAB: " + message + " (billing not available)");
			}
		}
	}

	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void FireBillingNotSupported(string error)
		{
			if (billingNotSupportedEvent != null)
			{
				billingNotSupportedEvent(error);
			}
		}

		internal static void FireQueryInventoryFailed(string error)
		{
			if (queryInventoryFailedEvent != null)
			{
				queryInventoryFailedEvent(error);
			}
		}

		internal static void FirePurchaseFailed(string error, int response)
		{
			if (purchaseFailedEvent != null)
			{
				purchaseFailedEvent(error, response);
			}
		}

		internal static void FireConsumePurchaseFailed(string error)
		{
			if (consumePurchaseFailedEvent != null)
			{
				consumePurchaseFailedEvent(error);
			}
		}
	}

	/// <summary>A purchase as Google Play reports it (never made here).</summary>
	public class GooglePurchase
	{
		public string originalJson { get; private set; }
		public string signature { get; private set; }
		public string developerPayload { get; private set; }
	}

	/// <summary>A product's store listing (never listed here).</summary>
	public class GoogleSkuInfo
	{
		public string productId { get; private set; }
		/// <summary>The formatted price, with its currency symbol.</summary>
		public string price { get; private set; }
		public long priceAmountMicros { get; private set; }
	}
}
