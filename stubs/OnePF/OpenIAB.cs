// Stand-in for OpenIAB (OnePF in-app billing, 0.9.x): no store is here, so every purchase fails as unpaid unless a
// test itself turns on OpenIAB.TestPurchaseSucceeds. Succeeded purchases stay in the inventory until consumed.
// Billing never grants anything itself: crystals come only from the game server (ShopBuyAPI).
using System;
using System.Collections.Generic;
using OnePF;

namespace OnePF
{
	public class Purchase
	{
		public Purchase(string sku, string token) { Sku = sku; Token = token; }
		public string Sku { get; private set; }
		public string Token { get; private set; }
		public override string ToString() { return "Purchase(" + Sku + ", " + Token + ")"; }
	}

	public class Inventory
	{
		readonly List<Purchase> purchases;
		public Inventory(List<Purchase> purchases) { this.purchases = purchases; }
		public List<Purchase> GetAllPurchases() { return new List<Purchase>(purchases); }
	}

	public class OpenIAB_Android { public const string STORE_GOOGLE = "com.google.play"; }

	public static class OpenIAB
	{
		// TEST-ONLY switch (false by default): set only by a test's own code, never by the game, host or server.
		// While it is false every purchase fails with "unpaid".
		public static bool TestPurchaseSucceeds;
		// The purchases made and not yet consumed.
		public static readonly List<Purchase> Owned = new List<Purchase>();
		static int count;

		public static void mapSku(string sku, string storeName, string storeSku) { }

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			if (!TestPurchaseSucceeds) { OpenIABEventManager.PurchaseFailed("unpaid"); return; }
			var purchase = new Purchase(sku, "test-token-" + sku + "-" + (++count));
			Owned.Add(purchase);
			OpenIABEventManager.PurchaseSucceeded(purchase);
		}

		public static void queryInventory() { OpenIABEventManager.QueryInventorySucceeded(new Inventory(Owned)); }

		public static void consumeProduct(Purchase purchase)
		{
			int i = purchase == null ? -1 : Owned.FindIndex(p => p.Token == purchase.Token);
			if (i < 0) { OpenIABEventManager.ConsumePurchaseFailed("not owned"); return; }
			Owned.RemoveAt(i);
			OpenIABEventManager.ConsumePurchaseSucceeded(purchase);
		}
	}
}

public class OpenIABEventManager
{
	// The stand-in device has a store: a listener learns at once that billing is supported.
	public static event Action billingSupportedEvent { add { value(); } remove { } }
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<Inventory> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<Purchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<Purchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	// What the store's native side would report.
	internal static void PurchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
	internal static void PurchaseSucceeded(Purchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
	internal static void QueryInventorySucceeded(Inventory i) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(i); }
	internal static void ConsumePurchaseFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
	internal static void ConsumePurchaseSucceeded(Purchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
}
