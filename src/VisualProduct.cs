/// <summary>
/// This is the display model for one shop tile. An ITEM pairs a grind-currency product with its
/// premium alternative. CASH and ENTITLEMENT products come from the in-app purchase catalogue.
/// </summary>
public class VisualProduct
{
    // Identifer for visuals and production
    public string Id;
	public string IdPremium;
	
	// Type of visual product
	public VisualProductType Type;
	
	// True if the product is not available for buying
	public bool Locked;
	
	// Localized title & description
	public string Title;
	public string Description;

	// Price as seen on panel
	public string PriceGrindString;
	public float PriceGrindValue;

	// Premium string
	public string PricePremiumString;
	public float PricePremiumValue;
	
	public bool CanAffordGrind;
	public bool CanAffordPremium;
	
	public Configure.CurrencyType Currency;
    public int PremiumAmount; // Premium amount that corresponds to this CashProduct

	// GRIND
	public VisualProduct(ProductSpecification prodGrind, ProductSpecification prodPremium)
	{
		Id = prodGrind.Id;
		IdPremium = prodPremium.Id;
		Type = VisualProductType.ITEM;
		// Locked is fixed at construction and only decides sort order in the grid. Live
		// availability is recomputed by ShopItem.UpdateStatus.
		Locked = ! Player.IsProductAvailable(prodGrind);
		
		// Title and Description hold key strings built from the id, not display text.
		Title = prodGrind.Id + "_title";
		Description = prodGrind.Id + "_description";
		PriceGrindString = prodGrind.Price.ToString();
		PriceGrindValue = prodGrind.Price;
		PricePremiumString = prodPremium.Price.ToString();
		PricePremiumValue = prodPremium.Price;
		CanAffordGrind = false;
		CanAffordPremium = false;
	}
	
	// CASH 
	public VisualProduct(CashProductSpecification prod)
	{
		// Grab unibill info.
		PelvivioUnibill.PurchasableInfo unibill_info = PelvivioUnibill.GetPurchasableInfo(prod);
		
		Id = prod.Id;
		Type = prod.Category == CashProductSpecification.CategoryType.Entitlement ? VisualProductType.ENTITLEMENT : VisualProductType.CASH;
		Title = prod.Id + "_title";
		Description = prod.Id + "_description";
		// Unlike ShopItem.UpdateStatus, this does not guard against a null unibill_info.
		Locked = ! unibill_info.IsPurchasable;
		// For cash products the grind fields hold the real-money price. It is used for the label
		// and for sorting, and PricePremium stays unset.
		PriceGrindString = unibill_info.LocalisedPrice != null ? unibill_info.LocalisedPrice : "unavailable";
		PriceGrindValue = unibill_info.Price;
		CanAffordGrind = false;
		CanAffordPremium = false;
	}
}
