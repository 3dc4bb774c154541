/*
 * A radial spawn menu tied to one board tile. Each frame it pins its holder to the tile's screen
 * position and runs at most one of three timed animations: open, close or main-button fade. They
 * are checked in that order and share one timer. Populate builds one item per crew name on an arc
 * above the tile, and OnInit must run before Update does anything, because it sets the tile and
 * the holder. Open and Close only start animations, while SetOpenState and SetClosedState settle
 * the final state. Item clicks come back through OnSpawnButtonClick, which removes and spawns
 * units in the scene and then closes the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
using System.Collections.Generic;
using Pelvivio.Extensions;

public class BrawlDeployMenu : MonoBehaviour
{
    /// <summary>
    /// Duration in seconds of every open, close and button-fade animation; all three count against
    /// the shared m_animTimeCurrent.
    /// </summary>
    private float              m_animTimeMax    = 0.25f;
    /// <summary>
    /// Distance in the holder's local units from its centre to each item's open position.
    /// </summary>
    private float              m_menuRadius     = 90.0f;
    private float              m_itemScale      = 1.3f;
    /// <summary>
    /// Total angular spread in degrees of the item arc, used only when there are two or more items.
    /// </summary>
    private float              m_coneSize       = 160.0f;

    private List<GameObject>      m_deploymentItems;
    private BrawlContext          m_context;
    private TileNode              m_tile;

    private GameObject          m_menuHolder;
    private GameObject          m_buttonOpen;
    private GameObject          m_buttonClose;

    /// <summary>
    /// These flags aren't exclusive, but Update checks open first, then close, then the button
    /// fade, so a pending fade waits until an open or close finishes.
    /// </summary>
    private bool                m_animateOpen;
    private bool                m_animateClose;
    private bool                m_animateHideButton;
    private bool                m_animateShowButton;
    /// <summary>
    /// Elapsed seconds of whichever animation is running; set to 0 when an animation starts or
    /// ends.
    /// </summary>
    private float               m_animTimeCurrent;
    private bool                m_isOpen;
    private bool                m_buttonVisible;
    private BrawlGameplayStatePreview   m_previewState;

    // Place the menu holder over the tile it is "owned" by
    // Convert this World position into Screen
    void Update()
    {
        // Does nothing until OnInit has assigned a tile.
        if( m_tile != null )
        {
            // The 0.8 world-unit upward offset centres the menu slightly above the tile's own
            // position before it is projected to screen space.
            Vector3 screenPos = PelvivioCamera.ActiveCamera.WorldToScreenPoint( m_tile.transform.position + new Vector3(0f,0.8f,0f) );
            
            m_menuHolder.transform.position = screenPos;


            if( m_animateOpen )
            {
                // Called with start 0, change 1 and duration m_animTimeMax, so curValue is eased
                // progress from 0 to 1.
                float curValue = PelvivioUtils.EaseInOutQuad( m_animTimeCurrent, 0, 1f, m_animTimeMax);

                // The frame that reaches the duration draws no partial step; the else branch snaps
                // to the end state instead, so progress never goes past 1.
                if( m_animTimeCurrent < m_animTimeMax)
                {
                    UpdateAnimStep( curValue, true );
                    m_animTimeCurrent += Time.deltaTime;
                }
                else
                {
                    SetOpenState();
                    m_animateOpen = false;
                    m_animTimeCurrent = 0;
                }
            }
            else if( m_animateClose )
            {
                float curValue = PelvivioUtils.EaseInOutQuad( m_animTimeCurrent, 0, 1f, m_animTimeMax);

                if( m_animTimeCurrent < m_animTimeMax)
                {
                    UpdateAnimStep(curValue, false );
                    m_animTimeCurrent += Time.deltaTime;
                }
                else
                {
                    m_animateClose = false;
                    m_animTimeCurrent = 0;

                    SetClosedState();
                }
            }
            else if( m_animateHideButton || m_animateShowButton )
            {
                float curValue = PelvivioUtils.EaseInOutQuad( m_animTimeCurrent, 0, 1f, m_animTimeMax);
                // Hiding runs alpha from 1 down to 0, showing from 0 up to 1.
                float alpha = m_animateHideButton? 1f-curValue : curValue;

                if( m_animTimeCurrent < m_animTimeMax)
                {
                    SetMainButtonAlpha( alpha );
                    m_animTimeCurrent += Time.deltaTime;
                }
                else
                {
                    // Visibility is only recorded once the fade completes, which lets
                    // ShowMainButton and HideMainButton reverse a fade midway.
                    m_buttonVisible = m_animateShowButton;
                    m_animateHideButton = false;
                    m_animateShowButton = false;
                    m_animTimeCurrent = 0;
                }
            }
        }
    }

    void SetMainButtonAlpha( float alpha )
    {
        // The button is kept fully transparent while the tile holds no units, whatever alpha is
        // requested.
        float button_alpha = m_tile.units.Count > 0? alpha : 0f;
        m_buttonOpen.GetComponent<Image>().color = new Color(1f,1f,1f, button_alpha);

        // Below 0.1 alpha the button is deactivated, so a nearly invisible button can't take
        // clicks.
        if( button_alpha <= 0.1f )
            m_buttonOpen.SetActive( false );
        else
            m_buttonOpen.SetActive( true );        
    }

    void UpdateAnimStep( float t, bool opening )
    {
        // p is how far open the menu is: t while opening and 1-t while closing. It sets item alpha
        // directly and main-button alpha inversely.
        float p = opening? t : 1f-t;

        foreach( GameObject deployItem in m_deploymentItems )
        {
            // Items are deactivated while closed, so each step reactivates them before moving
            // them.
            if( !deployItem.activeInHierarchy )
                deployItem.SetActive(true);

            BrawlDeployMenuItem item = deployItem.GetComponent<BrawlDeployMenuItem>();

            Vector3 localPos;
            if( opening )
            {
                // Items slide linearly in the already eased t between the holder centre and their
                // stored arc position.
                localPos = Vector3.Lerp( Vector3.zero, item.LocalPosActive, t );
            }
            else
            {
                localPos = Vector3.Lerp( item.LocalPosActive, Vector3.zero, t );
            }

            deployItem.transform.localPosition = localPos;
            item.SetRelAlpha( p );
        }

        // Example: halfway, p=0.5 gives items and button both alpha 0.5; fully open, p=1 gives the
        // button 0 and deactivates it.
        SetMainButtonAlpha( 1f-p );
    }
    
    public void Open()
    {
        // Ignored once open; a press during an open animation restarts it from time 0.
        if( !m_isOpen )
        {
            // Refreshes the spawned and inactive markings first, since units may have been spawned
            // from other tiles' menus.
            UpdateMenuItemStatus();

            m_animateOpen = true;
            m_animateClose = false;
            m_animTimeCurrent = 0;

            m_previewState.CloseAndHideDeployMenues( gameObject, false );

            // The matching DeployMenuClosed message is sent only from SetClosedState, when closing
            // finishes.
            Pelvivio.Messaging.SendMessage("DeployMenuOpen", null);

            AudioController.PlaySound("poof_character_menu", SoundLoopType.Once, 1.0f );
        }
    }

    public void Close()
    {
        // Also cancels an open animation in progress; the close curve always starts from the fully
        // open item positions.
        if( m_isOpen || m_animateOpen )
        {
            m_animateOpen = false;
            m_animateClose = true;
            m_animTimeCurrent = 0;
            // The main button is reactivated at once so it can fade in while the items fade out.
            m_buttonOpen.SetActive(true);

            m_previewState.ShowDeployMenues( gameObject );
        }
    }

    void SetOpenState()
    {
        m_buttonOpen.SetActive(false);
        // Places items exactly at their arc positions with full alpha, covering the final step the
        // timer branch skips.
        UpdateAnimStep( 1.0f, true );
        m_isOpen = true;
    }

    void SetClosedState()
    {
        // UpdateAnimStep(1, false) gives p=0: items at the centre and transparent, and the main
        // button at alpha 1, or 0 if the tile is empty.
        UpdateAnimStep( 1f, false );
        m_buttonVisible = true;

        // Reactivated even if SetMainButtonAlpha just turned it off for an empty tile; it then
        // stays transparent.
        m_buttonOpen.SetActive(true);

        foreach( GameObject deployItem in m_deploymentItems )
            deployItem.SetActive(false);

        m_isOpen = false;

        Pelvivio.Messaging.SendMessage("DeployMenuClosed", null);
    }

    public void OnMainButtonPress()
    {
        // Presses during either animation are ignored, so the menu only toggles from a settled
        // state.
        if( !m_animateOpen && !m_animateClose )
        {
            if( !m_isOpen )
                Open();
            else
                Close();
        }
    }


    public void HideMainButton( bool immediate )
    {
        // An immediate hide skips the fade; with m_buttonVisible now false, the fade below isn't
        // started.
        if( immediate )
        {
            SetMainButtonAlpha(0f);
            m_animateShowButton = false;
            m_animateHideButton = false;
            m_buttonVisible = false;
        }
        else if( m_animateShowButton )
        {
            // A running show fade becomes a hide without resetting the timer, so it continues from
            // the current time.
            m_animateShowButton = false;
            m_animateHideButton = true;
        }

        // A visible button starts a fresh hide fade from time 0.
        if( m_buttonVisible )
        {
            m_animateHideButton = true;
            m_animTimeCurrent = 0;
        }
    }

    public void ShowMainButton()
    {
        // Mirrors HideMainButton: a running hide is reversed keeping the timer, otherwise a hidden
        // button starts a fresh show fade.
        if( m_animateHideButton )
        {
            m_animateHideButton = false;
            m_animateShowButton = true;
        }
        else if( !m_buttonVisible )
        {
            m_animateShowButton = true;
            m_animTimeCurrent = 0;
        }
    }

    public void CloseAndHide( bool immediate = false )
    {
        // An immediate close cancels any open animation and applies the closed state within this
        // call.
        if( immediate )
        {
            m_animateOpen = false;
            SetClosedState();
        }
        else
        {
            Close();
        }

        // Hiding comes after the close in both paths, because SetClosedState reactivates the main
        // button.
        HideMainButton( immediate );
    }

    

    /// <summary>
    /// Call once after instantiation. Children are found by name, so the prefab needs menu_holder
    /// with button_open and button_close under it.
    /// </summary>
    public void OnInit(BrawlContext c, BrawlGameplayStatePreview preview, TileNode t)
    {
        m_context = c;
        m_tile = t;

        m_menuHolder = transform.FindChild("menu_holder").gameObject;

        m_buttonOpen = m_menuHolder.transform.FindChild("button_open").gameObject;
        m_buttonClose = m_menuHolder.transform.FindChild("button_close").gameObject;

        m_previewState = preview;

        m_deploymentItems = new List<GameObject>();
        // Items are built before the closed state is applied, so SetClosedState can position and
        // deactivate them.
        Populate(m_tile);

        // The lines after this override the visible button that SetClosedState leaves, so a new
        // menu starts with its main button hidden until ShowMainButton.
        SetClosedState();
        m_buttonOpen.SetActive(false);
        m_buttonClose.SetActive(false);
        SetMainButtonAlpha(0f);
        m_buttonVisible = false;

        this.gameObject.SetActive(true);
    }

    public TileNode Tile()
    {
        return m_tile;
    }

    /// <summary>
    /// Only empties the list; the item objects themselves are children of the holder.
    /// </summary>
    public void OnDestroy()
    {
        m_deploymentItems.Clear();
    }

    void Populate(TileNode tile )
    {
        Level level = Player.CurrentLevel;
        // Uses the level's required crew when it lists any, otherwise the player's whole roster;
        // either way, one item is made per name.
        string[] supports = level.RequiredPlayerCrewMembers.Count > 0? level.RequiredPlayerCrewMembers.ToArray() : Player.CrewRoster;
        int supportCount = supports.Length;


        int index = 0;
        float supportConeSize = supportCount > 1? m_coneSize : 0;
        // The step splits the cone into count-1 gaps, capped at a third of the cone so few items
        // sit closer together. Example: 160° with 2 items gives min(160, 53.3)=53.3°, and with 5
        // items min(40, 53.3)=40°.
        float supportConeStepDegree = supportCount> 1? Mathf.Min( supportConeSize / (supportCount-1), supportConeSize/3f) : 0;

        // loop trough the players support cast. Create a menu item for each \o/
        foreach (string supportName in supports)
        {
            GameObject newItem = Instantiate(m_context.brawlGameplay.DeployMenuItemPrefab);

            // Compute position, do it on a cone
            float deg = 90f - (supportConeStepDegree  * (supportCount-1) / 2f) + (index*supportConeStepDegree);
            // The angle centres the arc on 90°, straight up. With 2 items and a 53.3° step they
            // sit at 63.3° and 116.7°, which at radius 90 is about (40.4, 80.4) and (-40.4, 80.4).
            float rad = deg * Mathf.Deg2Rad; 
            Vector3 pos = new Vector3( m_menuRadius*Mathf.Cos(rad), m_menuRadius*Mathf.Sin(rad), 0f);

            // Passing false keeps the computed position and scale relative to the holder, not the
            // world.
            newItem.transform.SetParent(m_menuHolder.transform, false);
            newItem.transform.localPosition = pos;
            newItem.transform.localScale = new Vector3(m_itemScale, m_itemScale, m_itemScale);

            // Both backgrounds are rotated about Z by deg-135, e.g. 0 for an item at 135° and -45
            // for one at 90°.
            newItem.transform.FindChild("background").Rotate( new Vector3(0f,0f,1f), deg-135 );
            newItem.transform.FindChild("background_spawned").Rotate( new Vector3(0f,0f,1f), deg-135 );


            BrawlDeployMenuItem menuItem = newItem.GetComponent<BrawlDeployMenuItem>();
            menuItem.OnInit(supportName, tile, this );
            // The arc position is stored as the open target that UpdateAnimStep lerps to and from.
            menuItem.LocalPosActive = pos;

            m_deploymentItems.Add(newItem);

            // Items start hidden; UpdateAnimStep reactivates them when the menu opens.
            newItem.SetActive(false);

            ++index;
        }

        UpdateMenuItemStatus();
    }

    /// <summary>
    /// Two separate markings per item. Spawned anywhere selects the spawned background; spawned on
    /// this very tile also disables its button and halves its alpha cap.
    /// </summary>
    void UpdateMenuItemStatus()
    {
        foreach (GameObject deploymentItem in m_deploymentItems)
        {
            BrawlDeployMenuItem item = deploymentItem.GetComponent<BrawlDeployMenuItem>();

            if (m_context.brawlScene.TileBySpawnedCrewName.ContainsKey(item.CrewName))
            {
                item.SetSpawnedState(true);
            }
            else
            {
                item.SetSpawnedState(false);
            }

            if (m_context.brawlScene.TileBySpawnedCrewName.ContainsKey(item.CrewName) &&
                m_context.brawlScene.TileBySpawnedCrewName[item.CrewName] == m_tile)
            {
                item.SetInactive(true);
            }
            else
            {
                item.SetInactive(false);
            }
        }
    }

    /// <summary>
    /// Spawns crewName on tile. An occupant already on the tile is removed, and the crew member's
    /// existing unit is removed too. If both exist and differ, the occupant is spawned on the tile
    /// the crew member left. If every spawn point is filled and nothing else was removed, one
    /// spawned unit is freed first.
    /// </summary>
    public void OnSpawnButtonClick(string crewName, TileNode tile)
    {
        List<Unit> unitsToRemove = new List<Unit>();
        Dictionary<string,TileNode> tilesToSpawn = new Dictionary<string, TileNode>(); 
        tilesToSpawn.Add( crewName, tile );

        string swapTarget = string.Empty;
        if (tile.units.Count > 0)
        {
            // Only the tile's Normal-level unit counts as the occupant, and its name is then used
            // as a crew name for the swap.
            Unit tileUnit = (Unit)tile.GetUnitInLevel(TileNode.TileType.Normal);
            unitsToRemove.Add(tileUnit);
            swapTarget = tileUnit.name;
        }

        if (m_context.brawlScene.TileBySpawnedCrewName.ContainsKey(crewName))
        {
            Unit crewUnit = (Unit)m_context.brawlScene.TileBySpawnedCrewName[crewName].GetUnitInLevel( TileNode.TileType.Normal );
            // Covers the crew member already standing on this tile, so the same unit isn't queued
            // twice.
            if (!unitsToRemove.Contains(crewUnit))
            {
                unitsToRemove.Add(crewUnit);
            }

            // Example: A on tile 1, B on tile 2, choosing A for tile 2 removes both, then spawns A
            // on tile 2 and B on tile 1.
            if (swapTarget != string.Empty && swapTarget != crewName)
            {
                tilesToSpawn.Add(swapTarget, m_context.brawlScene.TileBySpawnedCrewName[crewName]);
            }
        }

        // Only apply this if we have all player crew available in this level !!!
        Level level = Player.CurrentLevel;
        // Runs only when the spawned-crew count equals the level's spawn point count and no
        // removal is queued yet; it frees the tile of the first entry enumerated.
        if (m_context.brawlScene.TileBySpawnedCrewName.Count == level.PlayerSpawnPointCount && unitsToRemove.Count == 0)
        {
            TileNode TileToUse = m_context.brawlScene.TileBySpawnedCrewName.First().Value;
            unitsToRemove.Add((Unit)TileToUse.GetUnitInLevel( TileNode.TileType.Normal ));
        }

        foreach (Unit unit in unitsToRemove)
        {
            m_context.brawlScene.RemoveUnit(unit);
            // Spawned-crew entries are keyed by unit name, so removing a unit also frees its crew
            // name.
            m_context.brawlScene.TileBySpawnedCrewName.Remove(unit.name);
        }

        // Names without a crew member instance are skipped without spawning or effects.
        foreach( KeyValuePair<string,TileNode> entry in tilesToSpawn )
        {
            CrewMemberInstance instance = Player.GetCrewMember(entry.Key);
            if (instance != null)
            {
                TileNode TileToUse = entry.Value;
                m_context.brawlScene.SpawnCrewMember(instance, TileToUse);
                m_context.brawl.ShowSelectionEffect(TileToUse);

                if( m_context.brawl.m_DeployEffect != null )
                    this.InstantiateObject( m_context.brawl.m_DeployEffect, TileToUse.transform.position, TileToUse.transform.rotation, TileToUse.gameObject, true);
            }
        }

        if( tilesToSpawn.Count > 0 )
            AudioController.PlaySound("poof_character_spawn", SoundLoopType.Once, 1.0f );

        // Closing animates the menu shut; the item markings are refreshed on the next Open.
        Close();
    }
}
