// Stand-in for the Unibill in-app purchasing plug-in: the product and purchase types (PurchasableItem, PurchaseEvent,
// UnibillState, PurchaseType, Unibill.ProductDefinition). Unibiller itself is in Unibiller.cs.
namespace Unibill
{
	public class ProductDefinition
	{
		public ProductDefinition(string platformSpecificId, PurchaseType type)
		{
			PlatformSpecificId = platformSpecificId;
			Type = type;
		}

		public string PlatformSpecificId { get; private set; }
		public PurchaseType Type { get; private set; }
	}
}

public enum PurchaseType
{
	Consumable,
	NonConsumable
}

public enum UnibillState
{
	SUCCESS,
	SUCCESS_WITH_ERRORS
}

/// <summary>
/// A product as the store describes it. There is no store behind this stand-in, so the localized values are plain:
/// the id as title and description, price 0.
/// </summary>
public class PurchasableItem
{
	public PurchasableItem(string id, PurchaseType type)
	{
		Id = id;
		LocalId = id;
		PurchaseType = type;
		AvailableToPurchase = true;
		localizedTitle = id;
		localizedDescription = id;
		localizedPriceString = "$0.00";
		priceInLocalCurrency = 0m;
		isoCurrencySymbol = "USD";
	}

	public string Id { get; private set; }
	public string LocalId { get; private set; }
	public PurchaseType PurchaseType { get; private set; }
	public bool AvailableToPurchase { get; private set; }
	public string localizedTitle { get; private set; }
	public string localizedDescription { get; private set; }
	public string localizedPriceString { get; private set; }
	public decimal priceInLocalCurrency { get; private set; }
	public string isoCurrencySymbol { get; private set; }
}

public class PurchaseEvent
{
	public PurchaseEvent(PurchasableItem purchasedItem, string receipt)
	{
		PurchasedItem = purchasedItem;
		Receipt = receipt;
	}

	public PurchasableItem PurchasedItem { get; private set; }
	public string Receipt { get; private set; }
}
