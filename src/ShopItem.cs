/*
 * Fills one shop cell from a VisualProduct and keeps its button wired to the owning ShopScreen.
 * Setup stores the product, the screen and the shop mode, writes the sprite, texts and prices into
 * named child objects, and then calls UpdateStatus. UpdateStatus works out availability and
 * affordability from Player and Configure, and writes the affordability flags back into the shared
 * VisualProduct. It also sets the masks and price colors and attaches at most one click route back
 * to the screen. ShopScreen calls UpdateStatus again on each refresh and reads Available
 * afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShopItem : MonoBehaviour
{
	private VisualProduct    m_prod;
	private ShopScreen       m_shop_screen;
	/// <summary>
	/// Picks the child layout used everywhere below: gold-shop cells have plate_price, while
	/// grind-shop cells have plate_price_grind and plate_price_premium.
	/// </summary>
	private bool             m_in_gold_shop;
    
    /// <summary>
    /// Holds the outcome of the last UpdateStatus that had a product; ShopScreen.Refresh reads it
    /// to drop a selection that has become unavailable.
    /// </summary>
    public bool Available
    {
        get; set;
    }

    public void Setup(VisualProduct p, ShopScreen shopScreen, bool gold_shop)
    {
        m_prod = p;
        m_shop_screen = shopScreen;
        m_in_gold_shop = gold_shop;

        // The sprite is looked up in Resources by the product Id itself, so a missing asset only
        // logs a warning and leaves the prefab's image in place.
        Sprite sprite = Resources.Load<Sprite>(m_prod.Id);
        if (null != sprite)
        {
            Image img = transform.FindChild("button_item/sprite_item").GetComponent<Image>();
            img.sprite = sprite;
        }
        else
        {
            Debug.LogWarning("ShopItem: No sprite found with name : " + m_prod.Id);
        }

        //Label title
        transform.FindChild("button_item/text_item").GetComponent<PelvivioGUIText>().text = m_prod.Title;

        //Label info
        transform.FindChild("button_item/text_info").GetComponent<PelvivioGUIText>().text = m_prod.Description;

        // A gold-shop cell shows a single price; for cash products PriceGrindString holds the
        // store's localised price, or "unavailable" when there is none.
        if (m_in_gold_shop)
        {
            //Label price
            transform.FindChild("plate_price/text_price").GetComponent<PelvivioGUIText>().text = m_prod.PriceGrindString;
            
            // Star icons
            if (m_prod.Id == "premium_currency_pack_xl")
            {
                // source png/gui_store_rating_star
                transform.FindChild("star_most_popular").gameObject.SetActive(true);
            }
            else if (m_prod.Id == "premium_currency_pack_gigantic")
            {
                // source png/gui_store_rating_star
                transform.FindChild("star_best_value").gameObject.SetActive(true);
            }
        }
        else
        {
            //Label price
            transform.FindChild("plate_price_grind/text_price").GetComponent<PelvivioGUIText>().text = m_prod.PriceGrindString;

            //Label info
            transform.FindChild("plate_price_premium/text_price").GetComponent<PelvivioGUIText>().text = m_prod.PricePremiumString;
        }

        // Configure icon img.
        if ( m_prod.Currency == Configure.CurrencyType.PREMIUM )
        {
            // Only PREMIUM swaps the coin icon; any other currency keeps the icon the prefab
            // already has.
            transform.FindChild("plate_price/sprite_money").GetComponent<Image>().sprite = Resources.Load<Sprite>("currency/premium_currency_single");
        }

        // Update status
        gameObject.SetActive(true);
        // UpdateStatus runs last so that masks, colors and the click listener match the current
        // player state when the cell appears.
        UpdateStatus();
    }

    public VisualProduct GetVisualProduct()
    {
        return m_prod;
    }

    public void UpdateStatus()
    {
        // Listeners are removed first because ShopScreen.Refresh calls this repeatedly; without
        // this, each refresh would stack another handler on the same button.
        Button btn = transform.FindChild("button_item").GetComponent<Button>();
        
        // Clear old listeners
        btn.onClick.RemoveAllListeners();
        
        // With no product, the button is left with no listeners and Available keeps its previous
        // value.
        if (m_prod != null)
        {
            bool item_in_shop = true;
            bool can_afford_grind = true;
            bool can_afford_premium = true; // if it cant be bought with premium currency, the premium currency panel should not exist.
            // avail turns false when the item is out of the shop, or, in the grind shop, when
            // neither price is affordable.
            bool avail = true;
            
            // Determine if item is available in shop.
            if (m_prod.Type == VisualProductType.ITEM)
            {
                // An ITEM pairs a grind product with its premium counterpart; whether it is in the
                // shop is judged from the grind product only.
                ProductSpecification prodGrind   = Configure.Products[m_prod.Id];
                ProductSpecification prodPremium = Configure.Products[m_prod.IdPremium];
                item_in_shop = Player.IsProductAvailable(prodGrind);
                can_afford_grind = Player.CanAfford(prodGrind);
                can_afford_premium = Player.CanAfford(prodPremium); // if it cant be bought with premium currency, the premium currency panel should not exist.
                // These flags go into the VisualProduct shared with ShopScreen, which uses them to
                // color the confirm buttons and to decide whether a premium buy goes ahead.
                m_prod.CanAffordGrind = can_afford_grind;
                m_prod.CanAffordPremium = can_afford_premium;
            }
            else if (m_prod.Type == VisualProductType.CASH)
            {
                // A cash product is out of the shop when the store returns no info for it or
                // reports it as not purchasable.
                CashProductSpecification prod = Configure.CashPurchaseProducts[m_prod.Id];
                PelvivioUnibill.PurchasableInfo info = PelvivioUnibill.GetPurchasableInfo(prod); 

                // If the cash is production unavailable to the store, and we can't use this to buy it ingame,
                // we need to say something. (Because unibill could be successfully installed)
                if (info == null || (info != null && !info.IsPurchasable))
                {
                    item_in_shop = false;
                }
            }
            else if ( m_prod.Type == VisualProductType.ENTITLEMENT )
            {
                CashProductSpecification prod = Configure.CashPurchaseProducts[m_prod.Id];
                
                // An entitlement counts as out of the shop once the player holds one or more of
                // it.
                if ( Player.InventoryAvailableItemCount( prod.Id ) > 0 )
                {
                    item_in_shop = false;
                }
            }
            
            // Determine if production/inventory restrictions disables item.
            if(!item_in_shop)
            {
                avail = false;

                // Locked cells in the grind shop stay clickable and open the locked panel through
                // the screen.
                if ( !m_in_gold_shop )
                {
                    //
                    // Configure locked items in grind shop
                    //
                    btn.enabled = true;
                    btn.onClick.AddListener( () => { m_shop_screen.OnShopItemLockedClicked(m_prod); });
                
                    transform.FindChild("button_item/locked_mask").gameObject.SetActive(true);
                    transform.FindChild("plate_price_premium/locked_mask").gameObject.SetActive(true);
                    transform.FindChild("plate_price_grind/locked_mask").gameObject.SetActive(true);
                }
                else
                {
                    //
                    // Configure locked items in gold shop
                    //

                    if ( m_prod.Type == VisualProductType.ENTITLEMENT )
                    {
                        // In the gold shop no listener is added here, so the cleared button does
                        // nothing; the masks appear only for an entitlement the player already
                        // owns.
                        CashProductSpecification prod = Configure.CashPurchaseProducts[m_prod.Id];
                
                        if ( Player.InventoryAvailableItemCount( prod.Id ) > 0 )
                        {
                            transform.FindChild("button_item/locked_mask").gameObject.SetActive(true);
                            transform.FindChild("plate_price/locked_mask").gameObject.SetActive(true);
                        }
                    }
                }
            }
            else
            {
                //
                // Configure normal items.
                //
                
                btn.enabled = true;

                // Normal gold-shop cells get a white price and go straight to OnShopItemClicked,
                // which sends cash products to the store without a confirm step.
                if ( m_in_gold_shop )
                {
                    transform.FindChild("plate_price/text_price").GetComponent<PelvivioGUIText>().color = Color.white;
                    btn.onClick.AddListener( () => { m_shop_screen.OnShopItemClicked(m_prod); });
                }
                else
                {
                    // An item locked on an earlier pass may be available now.
                    transform.FindChild("button_item/locked_mask").gameObject.SetActive(false);
                    transform.FindChild("plate_price_premium/locked_mask").gameObject.SetActive(false);
                    transform.FindChild("plate_price_grind/locked_mask").gameObject.SetActive(false);
                    // Both prices are reset to white so that a red left by an earlier refresh
                    // clears once the player can afford the item.
                    transform.FindChild("plate_price_premium/text_price").GetComponent<PelvivioGUIText>().color = Color.white;
                    transform.FindChild("plate_price_grind/text_price").GetComponent<PelvivioGUIText>().color = Color.white;

                    if(!can_afford_premium)
                    {
                        transform.FindChild("plate_price_premium/text_price").GetComponent<PelvivioGUIText>().color = Color.red;
                    }
                    // Example: grind unaffordable but premium affordable colors only the grind
                    // price red, and a click still opens the confirm panel. With both
                    // unaffordable, the click goes to the out-of-money handler with isPremium
                    // true, which opens the gold shop.
                    if(!can_afford_grind)
                    {
                        transform.FindChild("plate_price_grind/text_price").GetComponent<PelvivioGUIText>().color = Color.red;
                        if(!can_afford_premium)
                        {
                            btn.onClick.AddListener( () => { m_shop_screen.OnShopItemNoMoneyClicked(m_prod, true); });
                            avail = false; // If not afford neither grind nor premium, the item is unavailable
                        }
                    }
                    if(avail)
                    {
                        // Item is available
                        btn.onClick.AddListener( () => { m_shop_screen.OnShopItemClicked(m_prod); });
                    }
                }
            }
            
            // The result is false for out-of-shop items and for grind-shop items with neither
            // price affordable, and true otherwise.
            Available = avail;
        }
    }
}
