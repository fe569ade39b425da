// Stand-in for Stan's Assets AndroidInAppPurchaseManager (Google Play billing): unpaid; the inventory owns no product.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidInventory
{
	private readonly List<string> purchases = new List<string>();

	public bool IsProductPurchased(string sku)
	{
		return purchases.Contains(sku);
	}

	internal void Clear()
	{
		purchases.Clear();
	}

	internal void Add(string sku)
	{
		if (!purchases.Contains(sku))
		{
			purchases.Add(sku);
		}
	}
}

public class AndroidInAppPurchaseManager
{
	public static event Action<BillingResult> ActionBillingSetupFinished;
	public static event Action<BillingResult> ActionRetrieveProducsFinished;
	public static event Action<BillingResult> ActionProductPurchased;

	private static AndroidInAppPurchaseManager client;

	private readonly AndroidInventory inventory = new AndroidInventory();
	private bool connected;

	public static AndroidInAppPurchaseManager Client
	{
		get
		{
			if (client == null)
			{
				client = new AndroidInAppPurchaseManager();
			}
			return client;
		}
	}

	public AndroidInventory Inventory
	{
		get { return inventory; }
	}

	public void Connect()
	{
		connected = true;
		Raise(ActionBillingSetupFinished, new BillingResult(string.Empty, true));
	}

	public void RetrieveProducDetails()
	{
		Raise(ActionRetrieveProducsFinished, new BillingResult(string.Empty, connected, connected ? string.Empty : "Billing not connected"));
	}

	// No payment can be made here: every purchase request ends as cancelled.
	public void Purchase(string sku)
	{
		Debug.Log("[Billing] Purchase of " + sku + " cancelled");
		Raise(ActionProductPurchased, new BillingResult(sku, false, "User cancelled"));
	}

	// For tests only: records an owned product and reports it as a finished purchase. Nothing in the game or the host calls this.
	public void TestRecordPurchase(string sku)
	{
		inventory.Add(sku);
		Raise(ActionProductPurchased, new BillingResult(sku, true));
	}

	// For tests only: the store is static, so a test that recorded a purchase forgets it here.
	public void TestForgetPurchases()
	{
		inventory.Clear();
	}

	private static void Raise(Action<BillingResult> action, BillingResult result)
	{
		if (action != null)
		{
			action(result);
		}
	}
}
