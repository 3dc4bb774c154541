// Stand-in for the Unibill in-app purchasing plug-in: Unibiller, billing that answers unpaid. Initialise reports ready
// with the products it was given; a purchase never completes on its own (it fails); only a test's own call,
// CompletePurchaseForTest, completes one.
using System;
using System.Collections.Generic;

public static class Unibiller
{
	static List<PurchasableItem> ms_Items = new List<PurchasableItem>();
	static bool ms_Initialised;

	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseFailed;

	public static bool Initialised
	{
		get { return ms_Initialised; }
	}

	public static PurchasableItem[] AllPurchasableItems
	{
		get { return ms_Items.ToArray(); }
	}

	public static void Initialise(List<Unibill.ProductDefinition> runtimeProducts = null)
	{
		ms_Items = new List<PurchasableItem>();
		if (runtimeProducts != null)
		{
			foreach (Unibill.ProductDefinition product in runtimeProducts)
			{
				if (GetPurchasableItemById(product.PlatformSpecificId) == null)
				{
					ms_Items.Add(new PurchasableItem(product.PlatformSpecificId, product.Type));
				}
			}
		}
		ms_Initialised = true;
		UnityEngine.Debug.Log("Unibill stand-in: ready with " + ms_Items.Count + " products");
		if (onBillerReady != null)
		{
			onBillerReady(UnibillState.SUCCESS);
		}
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		foreach (PurchasableItem item in ms_Items)
		{
			if (item.Id == id)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>There is no store to pay in: the purchase fails at once.</summary>
	public static void initiatePurchase(string purchasableId, string developerPayload = "")
	{
		PurchasableItem item = GetPurchasableItemById(purchasableId);
		if (!ms_Initialised || item == null)
		{
			UnityEngine.Debug.LogError("Unibill stand-in: cannot purchase unknown product " + purchasableId);
			return;
		}
		UnityEngine.Debug.Log("Unibill stand-in: purchase of " + purchasableId + " failed (no store)");
		if (onPurchaseFailed != null)
		{
			onPurchaseFailed(item);
		}
	}

	/// <summary>For tests: completes a purchase of the product with this receipt (raises onPurchaseCompleteEvent).</summary>
	public static void CompletePurchaseForTest(string id, string receipt)
	{
		PurchasableItem item = GetPurchasableItemById(id);
		if (item == null)
		{
			throw new ArgumentException("Unibill stand-in: unknown product " + id);
		}
		if (onPurchaseCompleteEvent != null)
		{
			onPurchaseCompleteEvent(new PurchaseEvent(item, receipt));
		}
	}

	/// <summary>For tests: back to the state before Initialise, with no listeners.</summary>
	public static void ResetForTest()
	{
		ms_Items = new List<PurchasableItem>();
		ms_Initialised = false;
		onBillerReady = null;
		onPurchaseCancelled = null;
		onPurchaseCompleteEvent = null;
		onPurchaseFailed = null;
	}
}
