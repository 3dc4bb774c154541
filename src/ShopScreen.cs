/*
 * Runs one shop screen in one of two modes. In Awake it builds per-tab product lists: paired
 * grind/premium items from Configure.Products, or cash consumables and entitlements from
 * Configure.CashPurchaseProducts. A tab click destroys the grid's cells, spawns a ShopItem per
 * product (unlocked first, each group by grind price) and resizes the scroll area. Cells call back
 * into the click handlers, which show popups and keep m_SelectedProduct for the confirm-panel buy
 * buttons. Currency changes, buys and successful store purchases all end in Refresh, which reruns
 * UpdateStatus on every cell and drops a selection that is no longer available.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ShopScreen : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector; it decides the product source, the prefab, the starting tab and
    /// whether tab markers are touched.
    /// </summary>
    public bool      m_InGoldShop;
    
    // The panel we go back to when pressing close.
    public GameObject PanelToOpenOnExit{ get; set; } // needs to be accessible from godstation
    
    public GameObject   m_ScrollPanel;
    public GameObject   m_ItemGrid;

    /// <summary>
    /// Grind and gold shops use different cell prefabs, and ResetScroll takes the item width from
    /// whichever one is active.
    /// </summary>
    public GameObject   m_ShopItemPrefab;
    public GameObject   m_ShopGoldItemPrefab;
    public GameObject   m_ConfirmPanel;
    public GameObject   m_InventoryBrawl;
    public GameObject   m_InventoryMap;
    public GameObject   m_OutOfMoneyPanel;
    public GameObject   m_OutOfGoldPanel;
    public GameObject   m_ItemLockedPanel;

    public GameObject   m_GoldShopPanel;

    public GameObject   m_TabHealth;
    public GameObject   m_TabGear;
    public GameObject   m_TabPowerup;
    
    /// <summary>
    /// This selection is shared between OnShopItemClicked and the confirm-panel buy buttons, and
    /// Refresh clears it when its cell becomes unavailable.
    /// </summary>
    private VisualProduct          m_SelectedProduct;
    private string                 m_SelectedId;
    /// <summary>
    /// Counts the products in the spawned tab for ResetScroll, because destroyed cells stay in the
    /// grid until the frame ends.
    /// </summary>
    private int                    m_ShopItemCount;
    /// <summary>
    /// Built once in Awake; tab switches only rebuild cells from these same VisualProduct
    /// instances.
    /// </summary>
    private Dictionary<ShopTab, List<VisualProduct>>  m_visual_products;
    
    void Awake()
    {
        // The observer is added here and removed in OnDestroy; every currency change triggers
        // Refresh.
        Player.AddCurrencyModifiedObserver(_OnCurrencyModified);
        PopulateVisualProducts();
    }
    
    void OnDestroy()
    {
        DestroyShopItems();
        Player.RemoveCurrencyModifiedObserver(_OnCurrencyModified);
        Player.UpdateHealth();        
    }

    void Start()
    {
        // Start runs after the first OnEnable, so the grind shop spawns its health tab twice on
        // first activation; the gold shop spawns its cells only here.
        if (m_InGoldShop)
        { 
            ClickTabGold();
        }
        else
        {
            ClickTabHealth();
        }
    }

    /// <summary>
    /// Scans the keys of Configure.Products in order and returns true on the first exact match.
    /// </summary>
    private bool ProductExist(string name)
    {
        foreach( KeyValuePair<string, ProductSpecification> entry in Configure.Products )
        {
            if ( entry.Key == name )
            {
                return true;
            }
        }
        return false;
    }

    private void PopulateVisualProducts()
    {
        //
        // Configure shop.
        // 
        Dictionary<ShopTab, List<VisualProduct>> visual_products = new Dictionary<ShopTab, List<VisualProduct>>();
        
        // Add products to shopping
        if(m_InGoldShop == false)
        {
            //
            // Add all configured items to the dictionary
            // (Set up production formation)
            //
            foreach( KeyValuePair<string, ProductSpecification> entry in Configure.Products )
            {
                ProductSpecification prod = entry.Value;
                
                // Keeps products whose Category contains "shop" and whose Id contains neither
                // "pack" nor "premium_alt"; premium variants are reached only through the pairing
                // below.
                if(prod.Category.Contains("shop") && !prod.Id.Contains("pack") && !prod.Id.Contains("premium_alt"))
                {
					// Production items
					string premium_alt_id = (prod.Id + "_premium_alt");
					// Example: an item "x" is shown only if "x_premium_alt" also exists, and then
					// becomes one VisualProduct carrying both prices. Without the counterpart, the
					// item is skipped.
					if (ProductExist(premium_alt_id))
					{
						ProductSpecification prodPremium = Configure.Products[premium_alt_id];
						VisualProduct vis_product = new VisualProduct(prod, prodPremium);
						
						List<ShopTab> filed_in = new List<ShopTab>();
						
						// Every pair is filed under HEALTH alone, so GEAR and POWERUP have no
						// list; their tabs log a warning and show an empty grid.
						filed_in.Add(ShopTab.HEALTH);
						
						foreach(ShopTab tab in filed_in)
						{
							if (!visual_products.ContainsKey(tab))
							{ visual_products.Add( tab, new List<VisualProduct>() ); }
							visual_products[tab].Add( vis_product );
						}
					}
                }
            }
        }
        else
        {
            //
            // Grab all inapp purchase items and sort them by cost
            // (Pickup from unibill production)
            //
            foreach( KeyValuePair<string, CashProductSpecification> entry in Configure.CashPurchaseProducts )
            {
                CashProductSpecification prod = entry.Value;
                
                // The gold shop takes only consumables and entitlements from the cash products,
                // all filed under GOLD.
                if (prod.Category == CashProductSpecification.CategoryType.ConsumableItem || prod.Category == CashProductSpecification.CategoryType.Entitlement)
                {
                    VisualProduct vis_product = new VisualProduct(prod);   

					ShopTab tab = ShopTab.GOLD; 
					if (!visual_products.ContainsKey(tab))
					{ visual_products.Add( tab, new List<VisualProduct>() ); }
					visual_products[tab].Add( vis_product );
                }
            }
        }
        m_visual_products = visual_products;
    }
    
    void SpawnShopItems(ShopTab tab)
    {
        // Clear shop
        DestroyShopItems();
        // The count is reset before the key check, so a missing tab leaves it at 0 and ResetScroll
        // shrinks the grid to width 0.
        m_ShopItemCount = 0;
        
        if(m_visual_products.ContainsKey(tab))
        {
            List<VisualProduct>        items = m_visual_products[tab];
            
            SetActive(m_ConfirmPanel, false);
           
            List<VisualProduct> unlocked_items = new List<VisualProduct>();
            List<VisualProduct> locked_items = new List<VisualProduct>();
            
            // Locked comes from the VisualProduct and is fixed when it was built in Awake; it is
            // not taken from the latest UpdateStatus.
            foreach( VisualProduct prod in items )
            {
                if(prod.Locked)
                {
                    locked_items.Add(prod);
                }
                else
                {  
                    unlocked_items.Add(prod);
                }
                ++m_ShopItemCount;
            }

            // OrderBy is stable, so products with equal prices keep their source order; all
            // unlocked cells are placed before any locked one, each group ascending by
            // PriceGrindValue.
            IEnumerable<VisualProduct> sortedUnlocked = unlocked_items.OrderBy((item)=>item.PriceGrindValue);
            IEnumerable<VisualProduct> sortedLock = locked_items.OrderBy((item)=>item.PriceGrindValue);
          
            //  Create Item Gui
            foreach( VisualProduct prod in sortedUnlocked )  
            {
                GameObject itemGo = SetupShopItemInstance(prod);
                // Passing false for worldPositionStays keeps the prefab's local layout values, so
                // the grid's layout group places the cell.
                itemGo.transform.SetParent(m_ItemGrid.transform, false);
            }
                    
            foreach( VisualProduct prod in sortedLock )  
            {
                GameObject itemGo = SetupShopItemInstance(prod);
                itemGo.transform.SetParent(m_ItemGrid.transform, false);
            }
        }
        else
       {
            Debug.LogWarning("No items in tab: " + tab);
        }
    }
    
    void DestroyShopItems()
    {
        // Destroy takes effect only after the current update, so these children still exist when
        // new cells are added in the same frame.
        foreach (Transform child in m_ItemGrid.transform)
        {
			Destroy(child.gameObject);
        }
    }
    
    void OnEnable()
    {
        // Every opening hides all four popups so none carries over from the last visit; the grind
        // shop also respawns its health tab.
        Pelvivio.Messaging.SendMessage("ShopGuiEnabled", null);
        SetActive(m_OutOfMoneyPanel, false);
        SetActive(m_OutOfGoldPanel, false);
        SetActive(m_ItemLockedPanel, false);
        SetActive(m_ConfirmPanel, false);

        if (m_InventoryMap != null)
        {
            m_InventoryMap.gameObject.SetActive(true); // Currently "always show" in UIHideable crushes when invoked elsewhere
        }

        if (m_InventoryBrawl != null)
        {
            // This flag on the brawl inventory's container is set while the shop is open and
            // cleared again in OnDisable.
            m_InventoryBrawl.transform.FindChild("container").GetComponent<UIHideable>().IgnoreModalAlwaysShow = true;
        }
        
        if (!m_InGoldShop)
        {
            ClickTabHealth();
        }

        AudioController.PlaySound("1percent_map_menu_select", SoundLoopType.Once, 1.0f);
    }

    void OnDisable()
    {
        Pelvivio.Messaging.SendMessage("ShopGuiDisabled", null);

        if (m_InventoryMap != null)
        {
            m_InventoryMap.gameObject.SetActive(false); // Currently "always show" in UIHideable crushes when invoked elsewhere
        }

        if (m_InventoryBrawl != null)
        {
            m_InventoryBrawl.transform.FindChild("container").GetComponent<UIHideable>().IgnoreModalAlwaysShow = false;
        }
    }
    
    public void OnButtonClose()
    {
        AudioController.PlaySound("1percent_brawl_menu_reject", SoundLoopType.Once, 0.75f);
        // Deactivating runs OnDisable; PanelToOpenOnExit is opened afterwards only if one was
        // assigned.
        gameObject.SetActive(false);

        if (PanelToOpenOnExit != null)
        {
            PanelToOpenOnExit.SetActive(true);
        }
    }
    
    #region Events ==========================================
    void _OnCurrencyModified(IObservedValue value, object context, object previous_value, object new_value)
    {
        // All four arguments are ignored; any currency change simply re-evaluates every cell.
        Refresh();
    }
    #endregion================================================
    
    #region Shop Item ========================================
    /// <summary>
    /// The cell is instantiated unparented and Setup runs before the caller moves it into the grid.
    /// </summary>
    public GameObject SetupShopItemInstance(VisualProduct prod)
    {
        GameObject itemGo;
        
        if (m_InGoldShop)
        {
            itemGo = Instantiate(m_ShopGoldItemPrefab);
            itemGo.GetComponent<ShopItem>().Setup(prod, this, m_InGoldShop);
        }
        else
        {
            itemGo = Instantiate(m_ShopItemPrefab);
            itemGo.GetComponent<ShopItem>().Setup(prod, this, m_InGoldShop);
        }
        
        return itemGo; // Return instance
    }
    
    public void OnShopItemClicked(VisualProduct prod)
    {
        SetProductSelection(prod);
        SetActive(m_OutOfMoneyPanel, false);
        SetActive(m_OutOfGoldPanel, false); 
        SetActive(m_ItemLockedPanel, false); 
        
        // Cash and entitlement products skip the grind/premium choice and go straight to the store
        // request.
        if ( prod.Type == VisualProductType.CASH || prod.Type == VisualProductType.ENTITLEMENT) // We're using the gold_store as "choose IAP" screen.
        {
            // Bypass confirm screen.
            OnBuyClicked(false);
        }
        else
        {
            Sprite sprite = Resources.Load<Sprite>(prod.Id);
            if (null != sprite)
            {
                Image img = m_ConfirmPanel.transform.FindChild("sprite_item").GetComponent<Image>();
                img.sprite = sprite;
            }
    
            // Button colors use the affordability flags cached by ShopItem.UpdateStatus at the
            // last refresh.
            SetButtonState(m_ConfirmPanel.transform.FindChild("button_confirm_grind").gameObject, prod.PriceGrindString, prod.CanAffordGrind);
            SetButtonState(m_ConfirmPanel.transform.FindChild("button_confirm_premium").gameObject, prod.PricePremiumString, prod.CanAffordPremium);
        }
        AudioController.PlaySound("1percent_map_menu_select", SoundLoopType.Once, 1.0f);
    }

    void SetButtonState(GameObject buttonGo, string price, bool canAfford)
    {
        GameObject priceLabel = buttonGo.transform.FindChild("amount_text").gameObject;
        priceLabel.GetComponent<PelvivioGUIText>().text = price;
            
        if(canAfford)
        {
            priceLabel.GetComponent<PelvivioGUIText>().color = Color.white;
        } 
        else
        {                
            priceLabel.GetComponent<PelvivioGUIText>().color = Color.red;
        }            
    }

    public void OnShopItemNoMoneyClicked(VisualProduct prod, bool isPremium)
    {
        SetActive(m_OutOfMoneyPanel, false);
        SetActive(m_OutOfGoldPanel, false);
        SetActive(m_ConfirmPanel, false);
        SetActive(m_ItemLockedPanel, false);

        // With isPremium true the gold shop panel is opened and this screen closed; with false the
        // out-of-money panel is shown instead.
        if(isPremium) // Magick currency
        {
            SetActive(m_GoldShopPanel, true);
            OnButtonClose();
        }
        else // Grind currency
        {
            SetActive(m_OutOfMoneyPanel, true);
        }
        AudioController.PlaySound("1percent_action_not_possible", SoundLoopType.Once, 1.0f);
    }

    public void OnShopItemLockedClicked(VisualProduct prod)
    {
        SetActive(m_OutOfMoneyPanel, false);
        SetActive(m_OutOfGoldPanel, false);
        SetActive(m_ConfirmPanel, false);
        SetActive(m_ItemLockedPanel, false);
        
        // All popups are hidden first so that the locked panel is the only one showing.
        SetActive(m_ItemLockedPanel, true);
        AudioController.PlaySound("1percent_action_not_possible", SoundLoopType.Once, 1.0f);
    }
    #endregion

    /// <summary>
    /// Skips null references, so popups and tabs left unassigned in the inspector are simply
    /// ignored.
    /// </summary>
    void SetActive(GameObject go, bool active)
    {
        if(go != null)
        {
            go.SetActive(active);
        }
    }

    #region receipt callbacks
    public void OnCashPurchaseSucceeded( string product_id )
    {
        // Entitlements skip the blink; other cash products play it only when both the blink child
        // and its Animator exist.
        CashProductSpecification prod = Configure.CashPurchaseProducts[product_id];

        if ( prod.Category != CashProductSpecification.CategoryType.Entitlement )
        {
            // Play the blink effect.
            Transform blink = gameObject.transform.FindChild( "panel/premium_currency/blink_ui_effect" );
            if ( blink != null )
            {                        
                Animator animator = blink.gameObject.GetComponent<Animator>();
                if ( animator != null )
                {
                    animator.Play( "blink_effect" );
                }
            }
        }
        
        // Refresh lets a just-bought entitlement lock its cell, since UpdateStatus now finds it in
        // the inventory.
        Refresh();
    }

    public void OnCashPurchaseCancelled( string product_id )
    {
    }

    public void OnCashPurchaseFailed( string product_id )
    {
    }
    #endregion
    
    #region Buy
    public void OnBuyGrindClicked()
    {
        // Nothing is checked here; OnBuyClicked checks affordability before buying.
        OnBuyClicked(false);
    }
    
    public void OnBuyPremiumClicked()
    {
        if(m_SelectedProduct != null)
        {
            // Uses the flag cached at the last refresh; if it is false, the player is sent to the
            // gold shop instead of buying.
            if(m_SelectedProduct.CanAffordPremium)
            {
                OnBuyClicked(true);
            }
            else
            {
                SetActive(m_GoldShopPanel, true);
                OnButtonClose();
            }
        }
    }
    
    void OnBuyClicked(bool clickedPremium)
    {
        if( m_SelectedProduct != null )
        {
            //
            // Buy a cash purchase. (premium currency or entitlements)
            if ( m_SelectedProduct.Type == VisualProductType.CASH || m_SelectedProduct.Type == VisualProductType.ENTITLEMENT )
            {
                // The outcome arrives later through the three callbacks, and only success leads to
                // a refresh.
                PelvivioUnibill.RequestPurchase(Configure.CashPurchaseProducts[m_SelectedProduct.Id], OnCashPurchaseSucceeded, OnCashPurchaseFailed, OnCashPurchaseCancelled);
            }
            //
            // Buy item.
            //
            else
            {
                // Pick wether or not we click on the item labled premium, or the item labled grind.
                ProductSpecification prod;
                if (clickedPremium)
                {
                    prod = Configure.Products[m_SelectedProduct.IdPremium];
                }
                else
                {
                    // The premium button buys the _premium_alt product and the grind button buys
                    // the base product; affordability is then checked again, since the cached
                    // flags can lag behind the currency.
                    prod = Configure.Products[m_SelectedProduct.Id];
                }
                
                // Make sure we can afford production.
                if(Player.CanAfford(prod))
                {
                    // Complete the purchase
                    Player.BuyProduct(prod);
                    Refresh();
                    Pelvivio.Messaging.SendMessage("RefreshGearConfigScreen", null);
                    AudioController.PlaySound("1percent_menu_continue", SoundLoopType.Once, 1.0f);
                }
                else
                {
                    Debug.Log("Player don't have enough grind currency for buying this.");
                }
            }
        }
    }
    #endregion
    
    #region Product Management
    void SetProductSelection(VisualProduct prod)
    {
        m_SelectedProduct = prod;
        // Selecting always shows the confirm panel, and clearing always hides it.
        SetActive(m_ConfirmPanel, true);
    }
    
    void ClearProductSelection()
    {
        m_SelectedProduct = null;
        SetActive(m_ConfirmPanel, false);
    }
    
    void Refresh()
    {
        if ( m_ItemGrid == null )
        {
            // Without a grid there are no cells to update, so the refresh does nothing.
            return;
        }

        foreach(Transform itemTransform in m_ItemGrid.transform)
        {
            ShopItem shopItem = itemTransform.gameObject.GetComponent<ShopItem>();
            if(shopItem != null)
            {
                // The selection check compares references; cells share their VisualProduct
                // instances with m_visual_products, so the selected product still matches its cell
                // after a respawn.
                shopItem.UpdateStatus();
                
                // Clear current selection if item is no longer available.
                if(shopItem.GetVisualProduct() == m_SelectedProduct
                && shopItem.Available == false)
                {
                    ClearProductSelection();
                }
            }
        }
    }
    #endregion
    
    /// <summary>
    /// The grid's x size is set to count*itemWidth + (count-1)*spacing. For example, 4 items of
    /// 200 with 10 spacing gives 830; with a count of 0 it is 0.
    /// </summary>
    void ResetScroll()
    {
        // Item width comes from the active prefab's sizeDelta.x, not from the spawned cells.
        RectTransform rectPrefabItem = (m_InGoldShop ? m_ShopGoldItemPrefab : m_ShopItemPrefab).transform as RectTransform;
        HorizontalLayoutGroup grid = m_ItemGrid.GetComponent<HorizontalLayoutGroup>();
        
        RectTransform rectTransform = m_ItemGrid.transform as RectTransform;
        float totalSpacingWidth = grid.spacing * Mathf.Max(m_ShopItemCount-1, 0);
        
        rectTransform.sizeDelta = new Vector2((totalSpacingWidth + (m_ShopItemCount * rectPrefabItem.sizeDelta.x)), rectTransform.sizeDelta.y);
                
        ScrollRect rect = m_ScrollPanel.GetComponent<ScrollRect>();
        // Setting 0 scrolls back to the left edge after each tab change.
        rect.horizontalNormalizedPosition = 0;
    }
    
    // Tabs ---------------------------------------------------------
    void UnSelectAllTabs()
    {
        // The gold shop has no tab markers, so nothing is reset there.
        if(m_InGoldShop == false)
        {
            SetActive(m_TabHealth.transform.FindChild("selected").gameObject, false);
            SetActive(m_TabGear.transform.FindChild("selected").gameObject, false);
            SetActive(m_TabPowerup.transform.FindChild("selected").gameObject, false);
        }
    }
    
    /// <summary>
    /// Each tab click follows the same order: clear the markers, mark its own tab, play the touch
    /// sound, respawn the cells, then resize and rewind the scroll.
    /// </summary>
    public void ClickTabHealth()
    {
        UnSelectAllTabs();
        SetActive(m_TabHealth.transform.FindChild("selected").gameObject, true);

        AudioController.PlaySound("1percent_gui_bar_general_touch", SoundLoopType.Once, 1.0f);

        SpawnShopItems(ShopTab.HEALTH);
        ResetScroll();
    }
    
    public void ClickTabGear()
    {
        UnSelectAllTabs();
        SetActive(m_TabGear.transform.FindChild("selected").gameObject, true);

        AudioController.PlaySound("1percent_gui_bar_general_touch", SoundLoopType.Once, 1.0f);

        SpawnShopItems(ShopTab.GEAR);
        ResetScroll();
    }
    
    public void ClickTabPowerup()
    {
        UnSelectAllTabs();
        SetActive(m_TabPowerup.transform.FindChild("selected").gameObject, true);

        AudioController.PlaySound("1percent_gui_bar_general_touch", SoundLoopType.Once, 1.0f);

        SpawnShopItems(ShopTab.POWERUP);
        ResetScroll();
    }
    
    /// <summary>
    /// No marker is set for the gold tab; only GOLD cells are spawned.
    /// </summary>
    public void ClickTabGold()
    {
        UnSelectAllTabs();
        
        AudioController.PlaySound("1percent_gui_bar_general_touch", SoundLoopType.Once, 1.0f);

        SpawnShopItems(ShopTab.GOLD);
        ResetScroll();
    }
}
