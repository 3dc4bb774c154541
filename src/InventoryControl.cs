/*
 * Runs a horizontal, scrollable inventory bar whose items the player drags onto units. Awake
 * registers for RefreshGearConfigScreen and builds one hidden slot per unlocked item that has a
 * configured template. Refresh, called from Start, from that message and on every drag state
 * change, shows only slots with a remaining count and sizes the grid. Update steps a drag through
 * its states: a press over a slot starts it, the visual follows the mouse, and the release either
 * uses the item, ends a shelf drag over the inventory, or tweens the visual back until
 * OnItemHandbackDone. Tutorial callbacks can make any click advance the tutorial ahead of
 * dragging.
 */
using System;
using Pelvivio;
using Pelvivio.Environment;
using Pelvivio.Extensions;
using Pelvivio.MathInternal;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class InventoryControl : MonoBehaviour, ITutorialGameplayObject
{
    /// <summary>
    /// Parent whose children are the item slots; when null, Awake builds no slots and Refresh
    /// returns at once.
    /// </summary>
    public GameObject m_InventoryGrid;
    public GameObject m_ScrollView;

    /// <summary>
    /// Slot prefab, loaded in Awake unless already set; Refresh also uses its width to size the
    /// grid.
    /// </summary>
    GameObject m_InventoryItemPrefab;
    GameObject m_BlinkEffect;
    /// <summary>
    /// At most one blink effect exists at a time, because Refresh destroys the previous instance
    /// before making a new one.
    /// </summary>
    GameObject m_BlinkEffectInstance;

    GameObject m_DragItemVisual;
    /// <summary>
    /// Non-null for the whole drag, hand-back included; Update uses it to pick between starting and
    /// continuing a drag, and Refresh shows one less of this item.
    /// </summary>
    Item m_DragItemData;
    /// <summary>
    /// Screen position of the slot the drag began on; the hand-back tween returns the visual there.
    /// </summary>
    Vector3 m_InitialPosition;
    DragItemOrigin m_DragItemOrigin;
    /// <summary>
    /// True while the hand-back tween runs; Update ignores the mouse for the drag until
    /// OnItemHandbackDone clears it.
    /// </summary>
    bool m_HandingBack = false;

    /// <summary>
    /// When false, Update skips all drag handling and Refresh shows dotted slot outlines instead of
    /// full ones.
    /// </summary>
    private bool m_dragAllowed = true;

    /// <summary>
    /// Duration in seconds of both the hand-back move and scale tweens.
    /// </summary>
    private readonly float HandBackTime = 0.5f;

    /// <summary>
    /// Only in a brawl can an item that is neither gear nor a health potion be used by dropping it
    /// on a player unit.
    /// </summary>
    public bool InBrawl = false;

    TutorialStateMachine m_ActiveTutorial;
    bool m_tutorialActive = false;
    /// <summary>
    /// Set only for tutorial states whose condition is ConfigClickAnywhere, and cleared on each
    /// state change.
    /// </summary>
    bool m_tutorialCondClickAnywhere = false;

    /// <summary>
    /// Static, so it is shared by all instances; set when a drag starts and cleared when it ends by
    /// use, shelf drop or hand-back.
    /// </summary>
    private static bool m_DragActive = false;
    public static bool IsDragActive
    {
        get
        {
            return m_DragActive;
        }
    }

    /// <summary>
    /// Setting it refreshes the slots at once so the outlines match; Update reads the field each
    /// frame.
    /// </summary>
    public bool DragAllowed
    {
        set
        {
            m_dragAllowed = value;
            Refresh();
        }
        get
        {
            return m_dragAllowed;
        }
    }

    public void SetShopButtonEnabled(bool enabled)
    {
        // Nothing happens if the container/shop_button child is absent.
        Transform shopButtonTf = transform.FindChild("container/shop_button");
            
        if(shopButtonTf != null){
            shopButtonTf.gameObject.SetActive(enabled);
        }
    }
    
    void Update()
    {
        // A click that meets the tutorial's click-anywhere condition is used up here and cannot
        // also start a drag.
        if (m_tutorialActive && m_tutorialCondClickAnywhere && Input.GetMouseButtonDown(0))
        {
            m_ActiveTutorial.OnStateConditionMet();
            return;
        }

        if (!m_dragAllowed)
        {
            return;
        }

        // While a drag is active the scroll view is clamped so it does not stretch; otherwise it
        // is elastic.
        if (m_ScrollView != null)
        {
            UnityEngine.UI.ScrollRect scrollRect = m_ScrollView.GetComponent<UnityEngine.UI.ScrollRect>();
            if (IsDragActive)
            {
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
            }
            else
            {
                scrollRect.movementType = ScrollRect.MovementType.Elastic;
            }
        }

        if (m_DragItemData == null)
        {
            // No drag yet: a left press over an interactable slot holding an inventory item starts
            // one, but only if that item still has an available count.
            if (Input.GetMouseButtonDown(0) && Slot.CurrentlyOverSlot != null && Slot.CurrentlyOverSlot.interactable && Slot.CurrentlyOverSlot.Content is InventoryItemSlot)
            {
                InventoryItemSlot itemSlot = (InventoryItemSlot)Slot.CurrentlyOverSlot.Content;
                string itemId = itemSlot.ItemTemplate.Id;
                if (Player.InventoryAvailableItemCount(itemId) > 0)
                {
                    m_DragItemData = itemSlot.ItemTemplate;

                    // The drag visual is a new SpriteItem under this object, at 1.1 scale and the
                    // slot's position, showing the sprite loaded by the item id.
                    m_DragItemVisual = this.InstantiateObject(Resources.Load("SpriteItem") as GameObject);

                    Image dragItemVisualImage = m_DragItemVisual.GetComponent<Image>();
                    dragItemVisualImage.sprite = Resources.Load<Sprite>(m_DragItemData.Id);

                    m_DragItemVisual.transform.SetParent(gameObject.transform, false);
                    m_DragItemVisual.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                    m_DragItemVisual.transform.position = Slot.CurrentlyOverSlot.gameObject.transform.position;

                    m_InitialPosition = Slot.CurrentlyOverSlot.transform.position;
                    m_DragItemOrigin = DragItemOrigin.Inventory;

                    m_DragActive = true;
                    AudioController.PlaySound("1percent_inventory_select_hold", SoundLoopType.Once, 1.0f);
                    // Refresh now shows one less of the dragged item and hides its slot if that
                    // was the last one.
                    Refresh();
                }

                // A press over such a slot is used up even when the count is zero and no drag
                // starts.
                return;
            }
        }
        else if (!m_HandingBack)
        {
            // The drag visual follows the mouse in screen coordinates with z set to zero, until a
            // refused drop hands it back.
            Vector3 newPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f);
            m_DragItemVisual.transform.position = newPosition;

            // On release, the drop target is checked in order: inventory content of a slot under
            // the mouse, the scroll view area, a unit on a tile hit by a ray, and then a unit
            // collider on the character layer.
            if (Input.GetMouseButtonUp(0))
            {
                // The two layers become masks as 1 << layer, so each raycast below hits only one
                // of them.
                int characterLayer = 9;
                int tilesLayer = 0;

                bool isDropOnInventory = false;
                bool isDropOnCharacter = false;
                bool isDropOnPlayerCharacter = false;
                CrewMemberInstance crewMemberOnDrop = null;
                GameObject gameObjectOnDrop = null;

                Ray rayFromMouse = PelvivioCamera.ActiveCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hitInfo;
                // A slot under the mouse skips the tile raycast even when its content is not an
                // inventory item, but the character-layer check below still runs.
                if (Slot.CurrentlyOverSlot != null)
                {
                    if (Slot.CurrentlyOverSlot.Content is InventoryItemSlot)
                    {
                        isDropOnInventory = true;
                    }
                }
                else if (m_ScrollView != null && Slot.RectTransformContainsMouse(m_ScrollView.transform))
                {
                    isDropOnInventory = true;
                }
                else
                {
                    if (Physics.Raycast(rayFromMouse, out hitInfo, 500.0f, 1 << tilesLayer))
                    {
                        if (hitInfo.collider.gameObject.layer == tilesLayer)
                        {
                            TileNode tileNode = hitInfo.collider.gameObject.GetComponent<TileNode>();
                            if (tileNode != null)
                            {
                                if (tileNode.units.Count > 0)
                                {
                                    // Only the first unit on the tile is considered.
                                    Unit unit = tileNode.units[0] as Unit;
                                    if (unit != null)
                                    {
                                        CrewMemberInstance instance = unit._unitType;
                                        if (instance != null)
                                        {
                                            crewMemberOnDrop = instance;
                                            gameObjectOnDrop = unit.gameObject;
                                            isDropOnCharacter = true;
                                            // A unit counts as the player's when its playerSide is
                                            // 0.
                                            isDropOnPlayerCharacter = unit.playerSide == 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // This character-layer fallback runs when no unit and no inventory area was found
                // above.
                if (!isDropOnCharacter && !isDropOnInventory)
                {
                    if (Physics.Raycast(rayFromMouse, out hitInfo, 500.0f, 1 << characterLayer))
                    {
                        if (hitInfo.collider.gameObject.layer == characterLayer)
                        {
                            Unit unit = hitInfo.collider.gameObject.GetComponent<Unit>();
                            if (unit != null)
                            {
                                CrewMemberInstance instance = unit._unitType;
                                if (instance != null)
                                {
                                    crewMemberOnDrop = instance;
                                    gameObjectOnDrop = hitInfo.collider.gameObject;
                                    isDropOnCharacter = true;
                                    isDropOnPlayerCharacter = unit.playerSide == 0;
                                }
                            }
                        }
                    }
                }

                bool isDraggingGear = m_DragItemData.IsGear;
                bool isDraggingHealthPotion = m_DragItemData.Health > 0;

                // Gear goes on a unit of either side that lacks that item id; a potion needs a
                // player unit below full health, so a potion dropped on a unit with HealthRatio
                // 1.0 is refused and handed back.
                bool isGearPutOnCharacter = isDraggingGear && isDropOnCharacter && !(crewMemberOnDrop.HasGear(m_DragItemData.Id));
                bool isHealthPotionPutOnCharacter = isDraggingHealthPotion && isDropOnCharacter && isDropOnPlayerCharacter && (crewMemberOnDrop.Health.HealthRatio < 1.0f);

                // Any other item is used only in a brawl and only on a player unit.
                bool useItem =  InBrawl && isDropOnCharacter && isDropOnPlayerCharacter && !(isDraggingGear || isDraggingHealthPotion);
                // Accepted drop: the item's Defense, Attack and Health values are applied to the
                // unit, whatever its kind, and all drag state is cleared.
                if ( useItem || isGearPutOnCharacter || isHealthPotionPutOnCharacter )
                {
                    Destroy(m_DragItemVisual);
                    m_DragItemVisual = null;

                    if (isGearPutOnCharacter)
                    {
                        crewMemberOnDrop.ApplyGear(m_DragItemData.Id);
                    }

                    // The card prefab at brawl_prefabs/cards/<id> is passed to ShowAttachment with
                    // the target object, and the local instance is destroyed right after.
                    GameObject cardObject = this.InstantiateObject(Resources.Load("brawl_prefabs/cards/" + m_DragItemData.Id) as GameObject);
                    BoneAttachment.ShowAttachment(gameObjectOnDrop, cardObject);
                    UnityEngine.Object.Destroy(cardObject);

                    crewMemberOnDrop.ApplyPhysicalShieldBuff(m_DragItemData.Defense);
                    crewMemberOnDrop.ApplyAttackDamageBuff(m_DragItemData.Attack);
                    crewMemberOnDrop.Health.Heal(m_DragItemData.Health);

                    Player.UseItem(m_DragItemData.Id, crewMemberOnDrop.Id);

                    m_DragItemData = null;

                    m_DragActive = false;

                    Refresh();
                    Messaging.SendMessage("RefreshDeckSprites");

                    AudioController.PlaySound("1percent_shop_hold_drop", SoundLoopType.Once, 1.0f);

                    if (isHealthPotionPutOnCharacter)
                    {
                        Messaging.SendMessage("InventoryHealthDroppedOnCrew");
                        AudioController.PlaySound("1percenters_powerup_heal", SoundLoopType.Once, 1.0f);
                    }
                    else
                    {
                        AudioController.PlaySound("helmet", SoundLoopType.Once, 1.0f);
                    }
                }
                else if (isDropOnInventory && m_DragItemOrigin == DragItemOrigin.Shelf)
                {
                    Destroy(m_DragItemVisual);
                    m_DragItemVisual = null;

                    m_DragItemData = null;

                    m_DragActive = false;

                    Refresh();
                    AudioController.PlaySound("1percent_shop_hold_drop", SoundLoopType.Once, 1.0f);
                }
                else
                {
                    // Any other drop is refused: the visual moves back to the start slot while
                    // shrinking to the 0.7 resting scale, and the move's completion calls
                    // OnItemHandbackDone on this object.
                    float inventoryRestingScale = 0.7f;
                    Vector3 inventoryRestingScaleVec3 = new Vector3(inventoryRestingScale, inventoryRestingScale, inventoryRestingScale);

                    iTween.MoveTo(m_DragItemVisual, iTween.Hash("x", m_InitialPosition.x, "y", m_InitialPosition.y, "z", m_InitialPosition.z, "time", HandBackTime, "easetype", "easeoutquad", "oncomplete", "OnItemHandbackDone", "oncompletetarget", gameObject));
                    iTween.ScaleTo(m_DragItemVisual, iTween.Hash("scale", inventoryRestingScaleVec3, "time", HandBackTime, "easetype", "easeoutquad"));

                    AudioController.PlaySound("1percent_action_not_possible", SoundLoopType.Once, 1.0f);
                    m_HandingBack = true;
                }
            }
        }
    }

    /// <summary>
    /// Called when the hand-back move ends. It clears all drag state, including m_HandingBack so
    /// Update takes input again, then refreshes so the item's full count shows.
    /// </summary>
    void OnItemHandbackDone()
    {
		Debug.Log("OnItemHandbackDone");
        Destroy(m_DragItemVisual);
        m_DragItemVisual = null;

        m_DragItemData = null;

        m_DragActive = false;
        m_HandingBack = false;

        Refresh();
    }

    private void _RefreshInventoryItems(Dictionary<string, Messaging.MessageData> args)
    {
        Refresh();
    }

    void OnDestroy()
    {
        // Removes the handler that Awake registered.
        Messaging.DeRegisterMessage("RefreshGearConfigScreen", _RefreshInventoryItems);
    }
    
    void Refresh()
    {
        // Recomputes each slot's visibility and count label from the player's available count,
        // minus one for the item being dragged.
        if (m_InventoryGrid == null)
        {
            return;
        }

        foreach (Transform slotTransform in m_InventoryGrid.transform)
        {
            GameObject slotGameObject = slotTransform.gameObject;

            Slot slot = slotGameObject.GetComponent<Slot>();
            // Each grid child must carry a Slot whose Content is an InventoryItemSlot, as Awake
            // builds them.
            InventoryItemSlot inventoryItemSlot = (InventoryItemSlot)slot.Content;

            int currentItemCount = Player.InventoryAvailableItemCount(inventoryItemSlot.ItemTemplate.Id);
            // For example, with 3 potions available and one dragged the slot shows 2; with 1
            // available the slot hides during the drag.
            if (m_DragItemData != null && m_DragItemData.Id == inventoryItemSlot.ItemTemplate.Id)
            {
                currentItemCount--;
            }

            if (currentItemCount > 0)
            {
                slotGameObject.SetActive(true);
                // A dotted outline marks slots while dragging is not allowed; a full outline marks
                // them when it is.
                slotGameObject.transform.FindChild("plate_dotted_outline").gameObject.SetActive(!DragAllowed);
                slotGameObject.transform.FindChild("plate_full_outline").gameObject.SetActive(DragAllowed);

                GameObject labelObject = slotGameObject.transform.FindChild("sprite_amount_plate/label_amount").gameObject;
                Text labelText = labelObject.GetComponent<Text>();
                // The old label text is parsed as an integer; if it is lower than the new count,
                // items were gained, so a blink effect plays on that slot.
                if (Convert.ToInt32(labelText.text) < currentItemCount && m_BlinkEffect != null)
                {
                    if (null != m_BlinkEffectInstance)
                    {
                        Destroy(m_BlinkEffectInstance);
                        m_BlinkEffectInstance = null;
                    }
                    m_BlinkEffectInstance = this.InstantiateObject(m_BlinkEffect);
                    m_BlinkEffectInstance.GetComponent<Animator>().Play("blink_effect");
                    m_BlinkEffectInstance.transform.SetParent(slotTransform);
                    m_BlinkEffectInstance.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    m_BlinkEffectInstance.transform.position = slotTransform.position;
                }

                labelText.text = currentItemCount.ToString();

                if (currentItemCount > 0)
                {
                    Image imageComponent = slotGameObject.transform.FindChild("sprite_item").GetComponent<Image>();
                    imageComponent.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    slot.interactable = true;
                }
                else
                {
                    Image imageComponent = slotGameObject.transform.FindChild("sprite_item").GetComponent<Image>();
                    imageComponent.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
                    slot.interactable = false;
                }
            }
            else
            {
                slotGameObject.SetActive(false);
                slot.interactable = false;
            }
        }

        RectTransform slotRectTransform = m_InventoryItemPrefab.transform as RectTransform;

        HorizontalLayoutGroup layout = m_InventoryGrid.GetComponent<HorizontalLayoutGroup>();
        RectTransform rectTransform = m_InventoryGrid.transform as RectTransform;

        // The grid width fits Player.InventorySize slots plus the spacing between them; for
        // example, 5 slots 100 wide with spacing 10 give 40 + 500 = 540, and the height is kept.
        float totalSpacingWidth = layout.spacing * (Player.InventorySize - 1);
        rectTransform.sizeDelta = new Vector2(totalSpacingWidth + Player.InventorySize * slotRectTransform.sizeDelta.x, rectTransform.sizeDelta.y);

        UnityEngine.UI.ScrollRect scrollRect = m_ScrollView.GetComponent<UnityEngine.UI.ScrollRect>();
        // The scroll view is reset to its left edge on every refresh.
        scrollRect.horizontalNormalizedPosition = 0;
    }

    void Awake()
    {
        // Registration comes before the null-grid check, so OnDestroy's deregistration has a match
        // even without a grid.
        Messaging.RegisterMessage("RefreshGearConfigScreen", _RefreshInventoryItems);

        if (m_InventoryGrid == null)
        {
            return;
        }

        if (m_InventoryItemPrefab == null)
        {
            m_InventoryItemPrefab = Resources.Load<GameObject>("inventory_item");
        }
        m_BlinkEffect = Resources.Load("blink_ui_effect") as GameObject;

        // Unlocked ids with no entry in Configure.Items get no slot; new slots start hidden until
        // Refresh in Start shows those with a count.
        foreach (string itemId in Player.UnlockedItems)
        {
            Item item_template;
            if (Configure.Items.TryGetValue(itemId, out item_template))
            {
                // Each slot is created under the grid, in the order of Player.UnlockedItems.
                GameObject slotGameObject = this.InstantiateObject(m_InventoryItemPrefab, null, null, m_InventoryGrid, false);

                Image slotImage = slotGameObject.transform.FindChild("sprite_item").GetComponent<Image>();
                slotImage.sprite = Resources.Load<Sprite>(item_template.Id);

                Slot slot = slotGameObject.GetComponent<Slot>();
                slot.Content = new InventoryItemSlot(item_template);
                slotGameObject.SetActive(false);
            }
        }
    }

	void Start()
	{
        Refresh();
    }

    //ITutorialGameplayObject interface impl

    public void OnTutorialStart(TutorialStateMachine tut)
    {
        // While set, Update lets a click meet the tutorial's condition when the current state asks
        // for one.
        m_tutorialActive = true;
        m_ActiveTutorial = tut;
    }

    public void OnTutorialEnd()
    {
        m_tutorialActive = false;
        m_ActiveTutorial = null;
    }

    public void OnTutorialStateChange(TutorialState state)
    {
        // Each new state first clears the click-anywhere flag and then sets it only for
        // ConfigClickAnywhere.
        ResetTutorialParams();

        switch (state.ConditionToContinue)
        {
            case TutorialStateCondition.ConfigClickAnywhere:
                m_tutorialCondClickAnywhere = true;
                break;
        }
    }

    void ResetTutorialParams()
    {
        m_tutorialCondClickAnywhere = false;
    }

    /*Classes_________________________________________________*/

    public class InventoryItemSlot
    {
        /// <summary>
        /// Template of the item in a slot; Update and Refresh read the item id from it.
        /// </summary>
        public readonly Item ItemTemplate;

        public InventoryItemSlot(Item item_template)
        {
            ItemTemplate = item_template;
        }
    }

    /*Enums___________________________________________________*/
    public enum DragItemOrigin
    {
        /// <summary>
        /// Origin set by Update when a drag starts from an inventory slot.
        /// </summary>
        Inventory    = 0,
        Shelf        = 1,
        Character    = 2
    }
}
