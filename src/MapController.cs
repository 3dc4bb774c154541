/*
 * Loads one map prefab at a time and handles taps on its markers. The map is chosen from the
 * player's progress, or from an explicit id given by the load buttons. LoadMap instantiates that
 * prefab under this object, spawns markers for its slice of the global level range, fills in
 * friend panels, updates the load-button icons and rebuilds the level spline. Each frame,
 * HandleInput treats a mouse or touch release that came without a camera drag or zoom as a tap,
 * raycasting to select, click or deselect a marker. Tutorial hooks can take over input, and
 * messaging callbacks refresh friends or respawn a marker after a gate unlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvivio.Parsing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vectrosity;

// Controls user interaction with the map itself, including movement input.
public class MapController : MonoBehaviour, ITutorialGameplayObject
{
    public MapMarkerSpawner m_MarkerSpawner;
    public GameObject m_panel_map_load;
    public MapCamera m_Camera;

    // the number of levels in each map prefab
    public int m_LevelsInMap001;
    public int m_LevelsInMap002;

    /// <summary>
    /// Used for the level spline, which Awake creates with m_levelSplineSegments + 1 points,
    /// DrawLevelSpline rebuilds per map and OnDestroy destroys.
    /// </summary>
    public Material m_levelSplineMaterial;
    public Camera m_levelSplineFacingCamera;
    private VectorLine m_LevelSpline;
    private float m_levelSplineWidth = 15.0f; // width of the spline
    /// <summary>
    /// With 300 segments the spline's point array holds 301 entries.
    /// </summary>
    private int m_levelSplineSegments = 300; // segments the spline will be divided into.

    // array of all the number of levels in each map prefab.  The index is the map id minus one, so index of 0 represents the first prefab.
    private int[] m_LevelsPerMapPrefab;

    private GameObject m_LoadedMap;
    /// <summary>
    /// Starts at 0, which no map id uses because ids start at 1, so the first LoadMap always
    /// instantiates; later calls with the already loaded id do nothing.
    /// </summary>
    private int m_LoadedMapId;

    //temp map icons to show from map prefabs
    private int m_MapIconsVisible = 3;
    /// <summary>
    /// Only LoadMap's progress search (specificMapId 0) sets this; UpdateMapIcons swaps icons above
    /// it for their locked versions.
    /// </summary>
    private int m_MaxMapIconUnlocked = 1;

    /// <summary>
    /// Layer index resolved once in Awake; a raycast hit counts as a marker only on this layer.
    /// </summary>
    private int m_LayerMarker;

    // Tutorial Data
    private bool m_tut_cond_click_anywhere = false;
    private bool m_TutorialIsActive;
    private TutorialStateMachine m_ActiveTutorial;
    private TutorialStateCondition m_CurrentStateCondition;

    // Input info.
    private bool m_draggedDuringInput;

    /// <summary>
    /// Both lists are rebuilt by UpdateFriendsOnMap; providers get Destroy called before the list
    /// is cleared.
    /// </summary>
    private List<PelvivioFacebook.FBUserImageProvider> m_FBUserImageProviders;
    private List<FriendClickedHandler> m_FriendClickedHandlers;
    
    #region Unity GameObject & Lifecycle
    /// <summary>
    /// Syncs player state, unregisters both message handlers, then releases image providers, the
    /// spline and the loaded map.
    /// </summary>
    void OnDestroy()
    {
        Player.UpdateHealth();
        Player.SynchroniseWithServer();
        PelvivioAmazonGameCircle.SynchroniseAchievements();
        
        Pelvivio.Messaging.DeRegisterMessage("OnFriendDataRefreshed", this.OnFriendDataRefreshed);
        Pelvivio.Messaging.DeRegisterMessage("GateUnlocked", this.OnGateUnlocked);

        foreach (var provider in m_FBUserImageProviders)
        {
            provider.Destroy();
        }

        m_FBUserImageProviders.Clear();
        m_FriendClickedHandlers.Clear();

        VectorLine.Destroy(ref m_LevelSpline);
        GameObject.Destroy(m_LoadedMap);
    }

    /// <summary>
    /// The level-count array is built here from the inspector values, so it must exist before
    /// LoadMap runs at the end of this method.
    /// </summary>
    void Awake()
    {
        Pelvivio.Messaging.RegisterMessage("GateUnlocked", this.OnGateUnlocked);
        m_FBUserImageProviders = new List<PelvivioFacebook.FBUserImageProvider>();
        m_FriendClickedHandlers = new List<FriendClickedHandler>();

        m_LayerMarker = LayerMask.NameToLayer("MapMarker");

        //create array of the number of level in each map prefab index.
        m_LevelsPerMapPrefab = new int[] { m_LevelsInMap001, m_LevelsInMap002 };

        // Create spline for the map
        m_LevelSpline = new VectorLine("LevelSpline", new Vector3[m_levelSplineSegments + 1], m_levelSplineMaterial, m_levelSplineWidth, LineType.Continuous, Joins.Weld);
        // This camera stays disabled; it only serves as the 3D camera that Vectrosity draws the
        // spline for.
        m_levelSplineFacingCamera.enabled = false;
        m_LevelSpline.textureScale = 1.0f;
        m_LevelSpline.AddNormals();
        m_LevelSpline.AddTangents();
        VectorLine.SetCamera3D(m_levelSplineFacingCamera);

        LoadMap();
        Pelvivio.Messaging.RegisterMessage("OnFriendDataRefreshed", this.OnFriendDataRefreshed);
    }

    public void OnLoadMap001()
    {
        LoadMap(1);
    }

    public void OnLoadMap002()
    {
        LoadMap(2);
    }

    public void OnLoadMap003()
    {
        // For an id with no entry in m_LevelsPerMapPrefab, LoadMap's range loop finds no match and
        // spawns markers with start and end index 0.
        LoadMap(3);
    }

    public void OnLoadMap004()
    {
        LoadMap(4);
    }

    private string GetMapNameWithPrefix(int mapId)
    {
        // Pads to three digits: 7 gives "Map007", 42 gives "Map042", 123 gives "Map123".
        return "Map" + ((mapId > 99) ? String.Empty : (mapId > 9) ? "0" : "00") + mapId.ToString();// resulting format will be defined as MapXYZ, where X is 0 if the mapId is less than 100.  
    }

    /// <summary>
    /// A specificMapId of 0 means pick the map from progress; any other value is loaded as given.
    /// </summary>
    private void LoadMap(int specificMapId = 0)
    {
        int mapIdToLoad = 0;
        int maxLevelReached  = Player.MaxLevelReached.LevelNumber;
        int levelToUse = maxLevelReached;
        if(Player.CurrentLevel != null)
        {
            //player may current be playing a level they are replaying, this is where the map should focus
            levelToUse = Player.CurrentLevel.LevelNumber;
        }

        // Example with counts {10, 12} and maxLevelReached 15, no current level: pass one totals
        // 10, 15 < 10 fails; pass two totals 22, 15 < 22 holds, so map 2 is loaded and unlocked.
        // With current level 5, pass one picks map 1 but the loop goes on to find the unlocked
        // map.
        if(specificMapId == 0)
        {
            //determine which map we need to load, and if the user is playing an old level that means we may have to load a map that is
            //not the last / highest id'd map they have access to
            int iLevelsDone = 0;
            int iCurrentMapId = 1;
            bool bMapFound = false;

            foreach(int levelsInMap in m_LevelsPerMapPrefab)
            {
                iLevelsDone += levelsInMap;
                if(!bMapFound)
                {
                    // Strict comparison: a level number equal to the running total falls to the
                    // next map.
                    if (Player.CurrentLevel != null && Player.CurrentLevel.LevelNumber < iLevelsDone)
                    {
                        mapIdToLoad = iCurrentMapId;
                        bMapFound = true;
                    }
                }
                
                /*
		         * determine the last map the user should get to based on the current sequential maxlevel iLevelsDone adds up sequentially, each
		         * time we do this we get closer to the true map that should be loaded
		         * 
		         * if we make it to the max map id, we just use that and break out of the loop
		         */

                if (maxLevelReached < iLevelsDone ||
                    iCurrentMapId == m_LevelsPerMapPrefab.Count())
                {
                    // The last-map test caps this at the final prefab even when maxLevelReached
                    // exceeds the total of all counts.
                    m_MaxMapIconUnlocked = iCurrentMapId;
               
                    if (!bMapFound)
                    {
                        mapIdToLoad = iCurrentMapId;
                    }
               
                    break;
                }

                iCurrentMapId++;
            }
        }
        else
        {
            mapIdToLoad = specificMapId;
        }

        //convert that to the actual map string and prefab name
        if(mapIdToLoad != 0)
        {
            string mapPrefabName = GetMapNameWithPrefix(mapIdToLoad);
            Debug.Log("mapIdToLoad: " + mapIdToLoad + " MAP PREFAB NAME: " + mapPrefabName);
            if (mapPrefabName != String.Empty && m_LoadedMapId != mapIdToLoad)
            {
                // Selection is cleared before the old map and its markers are destroyed.
                m_MarkerSpawner.DeselectMarker();

                if (m_LoadedMap != null)
                {
                    GameObject.Destroy(m_LoadedMap);
                }

                // Loads the prefab from Resources by the padded name and parents it under this
                // controller.
                m_LoadedMap = (GameObject)Instantiate(Resources.Load(mapPrefabName));
                m_LoadedMap.transform.SetParent(this.transform);
                m_LoadedMapId = mapIdToLoad;

                //determine the starting index for the levels when spawning markers 
                int iLevelsDone = 0;
                int iCurrentMapId = 1;
                int iStartIndex = 0;
                int iEndIndex = 0;
                // Turns the map id into a half-open level range; with counts {10, 12}, map 2 gives
                // start 10 and end 22.
                foreach (int levelsInMap in m_LevelsPerMapPrefab)
                {
                    if (iCurrentMapId == mapIdToLoad)
                    {
                        iStartIndex = iLevelsDone;
                        iEndIndex = iLevelsDone + levelsInMap;
                        break;
                    }
                    iLevelsDone += levelsInMap;
                    iCurrentMapId++;
                }
                
                m_MarkerSpawner.SpawnMapMarkers(m_LoadedMap, iStartIndex, iEndIndex, maxLevelReached); 
                // Runs after markers are spawned because it looks up marker children under the
                // newly loaded map.
                UpdateFriendsOnMap();

                UpdateMapIcons(mapIdToLoad);

                DrawLevelSpline(m_LoadedMap);
            }
        }
    }

    /// <summary>
    /// Icons 1 to m_MapIconsVisible: the current unlocked map is shown at full scale, other
    /// unlocked ones at 0.8 with alpha left at 1, and locked ones have their normal button hidden
    /// in favour of a "_locked" twin.
    /// </summary>
    private void UpdateMapIcons(int currentId)
    {
        Transform buttonTransform = m_panel_map_load.transform.FindChild("buttons");

        for (int i = 1; i <= m_MapIconsVisible; i++)
        {
            float tmpScaleAmount = 0.8f;
            float tmpAlphaAmount = 1f;
            string mapName = GetMapNameWithPrefix(i);
            if(i <= m_MaxMapIconUnlocked)
            {
                Image buttonImage = buttonTransform.FindChild(mapName).GetComponent<Image>();
                if (i == currentId)
                {
                    buttonImage.transform.localScale = new Vector3(1, 1, 1);
                    buttonImage.color = new Color(1, 1, 1, 1);
                } else
                {
                    buttonImage.transform.localScale = new Vector3(tmpScaleAmount, tmpScaleAmount, 1);
                    buttonImage.color = new Color(1, 1, 1, tmpAlphaAmount);
                }
            }
            else
            {
                Debug.Log("locked icon: " + mapName);
                buttonTransform.FindChild(mapName).gameObject.SetActive(false);
                buttonTransform.FindChild(mapName + "_locked").gameObject.SetActive(true);

                Image buttonImage = buttonTransform.FindChild(mapName+"_locked").GetComponent<Image>();
                buttonImage.transform.localScale = new Vector3(tmpScaleAmount, tmpScaleAmount, 1);
            }
        }
    }

    private void DrawLevelSpline(GameObject map)
    {
        List<Vector3> positions = new List<Vector3>();
        // Points follow the child order under "Objectives", so that order decides the path of the
        // spline.
        foreach (Transform level in map.transform.FindChild("Objectives"))
        {
            positions.Add(level.position);
        }
        m_LevelSpline.MakeSpline(positions.ToArray(), m_levelSplineSegments, false);
        m_LevelSpline.Draw3D();
    }

    private void _OnCameraMoveComplete()
    {
    }

    /// <summary>
    /// Climbs from a hit collider to its highest ancestor on the marker layer, for at most five
    /// steps, so a hit on a nested child resolves to the marker root.
    /// </summary>
    private GameObject FindParentMarkerGO(GameObject markerGO)
    {
        int tempMaxLoops = 5;
        GameObject curGo = markerGO;
        while(tempMaxLoops-- > 0 && curGo.transform.parent && curGo.transform.parent.gameObject.layer == m_LayerMarker)
        {
            curGo = curGo.transform.parent.gameObject;
        }

        return curGo;
    }

    private void HandleInput()
    {
        /*
         * handle all input for the game, this includes mouse and touch events
         */

        if (ModalActive.State == true)
        {
            return;
        }

        // GetMouseButtonUp is true only on the release frame; GetMouseButton is true each frame
        // while held.
        bool clicked = Input.GetMouseButtonUp(0);
        bool clicking = Input.GetMouseButton(0);

        if (clicking == false && clicked == false)
        {
            // Cleared only once input is fully idle, so a press that became a drag cannot count as
            // a tap on its release.
            m_draggedDuringInput = false;
        }
        else
        {
            if (clicking == true)
            {
                // Once the camera reports drag or zoom during a press, the rest of that press is
                // ignored here.
                if (m_Camera.Dragging() == true || m_Camera.Zooming() == true)
                {
                    m_draggedDuringInput = true;
                    return;
                }
            }

            if (clicked == true && m_draggedDuringInput == false)
            {
                // If we are over the Pelvivio UI, don't allow the button to activate.
				if (PelvivioUtils.IsInputOverGameObject() == false)
				{
					bool isMarkerSelected = false;
				
					// Uses the camera on top of the shared camera stack rather than m_Camera.
					Ray ray = PelvivioCamera.ActiveCamera.ScreenPointToRay(Input.mousePosition);
					RaycastHit hitInfo;
					if (Physics.Raycast(ray, out hitInfo, 500.0f) == true)
					{
						if (hitInfo.collider.gameObject.layer == m_LayerMarker)
						{
							GameObject markerGO = FindParentMarkerGO(hitInfo.collider.gameObject);
							
							MapMarker marker = markerGO.GetComponent<MapMarker>();
							if (marker != null && marker.lockedByProgression == false)
							{
								isMarkerSelected = true;
								// A second tap on the already selected marker activates it instead
								// of reselecting.
								if (m_MarkerSpawner.GetSelectedMarkerGO() == markerGO)
								{
									m_MarkerSpawner.ClickSelectedMarker();
									return;
								}
								
								m_MarkerSpawner.SelectMarker(markerGO);

								//hide the friend panel every time we select a marker
								//show the friend panel if it the marker is a friend then it will show itself
								marker.InfoBubble.HideFriendPanel();
							}
						}

						// A hit on anything that is not a selectable marker clears the selection;
						// a ray that hits nothing leaves it unchanged.
						if (isMarkerSelected == false)
						{
							m_MarkerSpawner.DeselectMarker();
						}
					}
				}
            }
        }
    }

    void Update()
    {
        // While the tutorial waits for a click anywhere, any release advances it and normal input
        // handling is skipped for that frame.
        if (m_TutorialIsActive == true)
        {
            // Specialized cases.
            if (m_tut_cond_click_anywhere == true)
            {
                if (Input.GetMouseButtonUp(0) == true)
                {
                    m_ActiveTutorial.OnStateConditionMet();
                }
                return;
            }
        }

        HandleInput();
    }
    #endregion

    #region ITutorialGameplayObject

    private void SetClickedHandlersEnabled(bool enabled)
    {
        foreach (var handler in m_FriendClickedHandlers)
        {
            handler.SetEnabled(enabled);
        }
    }

    public void OnTutorialStart(TutorialStateMachine tut)
    {
        m_TutorialIsActive = true;
        m_ActiveTutorial = tut;
        // Pizza buttons on friend markers are disabled for the whole tutorial and re-enabled when
        // it ends.
        SetClickedHandlersEnabled(false);
    }

    public void OnTutorialEnd()
    {
        m_ActiveTutorial = null;
        m_TutorialIsActive = false;
        ResetTutParams();
        SetClickedHandlersEnabled(true);
    }

    public void OnTutorialStateChange(TutorialState state)
    {
        m_CurrentStateCondition = state.ConditionToContinue;
        ResetTutParams();

        // Only MapClickAnywhere sets a flag; any other condition leaves all tutorial flags
        // cleared.
        switch (m_CurrentStateCondition)
        {
        case TutorialStateCondition.MapClickAnywhere:
            {
                m_tut_cond_click_anywhere = true;
            }
            break;

        }
    }

    private void ResetTutParams()
    {
        m_tut_cond_click_anywhere = false;
    }

    #endregion

    /// <summary>
    /// Returns the first friend in list order on this level, skipping the player's own entry, so at
    /// most one friend is shown per marker; null when there is no friend list.
    /// </summary>
    private PelvivioFacebook.FBUserData FindFriendAtLevel(int level_number)
    {
        if (PelvivioFacebook.Friends != null)
        {

            foreach (PelvivioFacebook.FBUserData friend in PelvivioFacebook.Friends)
            {
                if (friend.CurrentLevel == level_number && friend != PelvivioFacebook.PlayerUserData)
                {
                    return friend;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Binds one friend's user id to a marker's pizza panel; while disabled, button presses do
    /// nothing, and a successful press hides the panel.
    /// </summary>
    class FriendClickedHandler
    {
        private readonly String m_UserId;
        private readonly GameObject m_ButtonPanel;
        private bool m_enabled;
        

        public FriendClickedHandler(GameObject button_panel, String user_id)
        {
            m_ButtonPanel = button_panel;
            m_UserId = user_id;
            SetEnabled(true);
        }

        public void SetEnabled(bool enabled)
        {
            m_enabled = enabled;
        }

        public void OnSendPizzaButtonPressed()
        {
            if (m_enabled)
            {
                SendPizzaRequest.SendToUser(m_UserId);
                m_ButtonPanel.SetActive(false);
            }
        }

        public void OnRequestPizzaButtonPressed()
        {
            if (m_enabled)
            {
                RequestPizzaRequest.RequestFromUser(m_UserId);
                m_ButtonPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns early when Facebook is not attached, leaving any existing providers and handlers in
    /// place.
    /// </summary>
    private void UpdateFriendsOnMap()
    {
        if (PelvivioFacebook.FacebookAttached == false)
        {
            return;
        }

        // Old providers are destroyed before they are dropped, as in OnDestroy.
        foreach (var provider in m_FBUserImageProviders)
        {
            provider.Destroy();
        }
        m_FBUserImageProviders.Clear();
        m_FriendClickedHandlers.Clear();

        foreach (var level_configure in Configure.Levels)
        {
            int level_number = level_configure.Key;
            //MapObjective0
            Transform markerGOT = m_LoadedMap.transform.FindChild("Objectives/MapObjective" + level_number);
            // Levels from Configure.Levels that belong to other maps have no matching objective
            // under the loaded map and are skipped.
            if (markerGOT == null)
                continue;
            Transform markerT = markerGOT.FindChild("marker");
            GameObject markerGO = markerT != null ? markerT.gameObject : null;

            if (markerGO != null)
            {
                var map_data = markerGO.GetComponent<MapMarker>();

                //hide friend panel 
                map_data.InfoBubble.HideFriendPanel();

                PelvivioFacebook.FBUserData friend_user_data = FindFriendAtLevel(level_number);
                if (friend_user_data != null)
                {

                    // A marker hidden by the spawner is shown so its friend panel can be seen.
                    if (markerGO.activeSelf == false)
                    {
                        markerGO.SetActive(true);
                    }

                    map_data.hasFriend = true;

                    //show friend panel object
                    map_data.InfoBubble.ShowFriendPanel();

                    var image_provider = new PelvivioFacebook.FBUserImageProvider(map_data.InfoBubble.FriendImage, friend_user_data);
                    m_FBUserImageProviders.Add(image_provider);

                    // Listeners are removed before adding so repeated refreshes do not stack
                    // handlers on the same button.
                    map_data.InfoBubble.FriendButton.onClick.RemoveAllListeners();
                    map_data.InfoBubble.FriendButton.onClick.AddListener(
                        () =>
                        {
                            // friend_user_data and map_data are declared inside the loop, so each
                            // lambda keeps its own marker's values.
                            m_MarkerSpawner.OnFriendButtonClicked(friend_user_data.Id, map_data.InfoBubble.PizzaPanel);
                        }
                        );

                    var handler = new FriendClickedHandler(map_data.InfoBubble.PizzaPanel, friend_user_data.Id);
                    // Kept in the list so tutorial start and end can toggle the handler.
                    m_FriendClickedHandlers.Add(handler);
                    map_data.InfoBubble.SendPizzaButton.onClick.RemoveAllListeners();
                    map_data.InfoBubble.SendPizzaButton.onClick.AddListener(handler.OnSendPizzaButtonPressed);
                    map_data.InfoBubble.RequestPizzaButton.onClick.RemoveAllListeners();
                    map_data.InfoBubble.RequestPizzaButton.onClick.AddListener(handler.OnRequestPizzaButtonPressed);
                }
            }
            else
            {
                Debug.Log("MAPCONTROLLER, No marker for objective: " + level_number);
            }
        }
    }

    private void OnFriendDataRefreshed(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
        UpdateFriendsOnMap();
    }

    /// <summary>
    /// Respawns the marker for Player.CurrentLevel from the shared spawner with the current max
    /// level, then destroys the old marker object.
    /// </summary>
    private void OnGateUnlocked(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
        // Get the unlocked level and respawn its marker.
        
		Transform markerGOT = m_LoadedMap.transform.FindChild("Objectives/MapObjective" + Player.CurrentLevel.LevelNumber);
        if (markerGOT != null)
        {
            GameObject markerGO = markerGOT.FindChild("marker").gameObject;
            MapMarker md = markerGO.GetComponent<MapMarker>();
            
            bool isSelected = false;
            m_MarkerSpawner.SpawnMarker(md.id, markerGOT, Player.MaxLevelReached.LevelNumber, ref isSelected);
            GameObject.Destroy(markerGO);
        }

        // Runs whether or not the objective was found, so the gate screen always closes.
        m_MarkerSpawner.DeselectMarker();
        m_MarkerSpawner.SetGateScreenActive(false);
    }

    public void OnGateCloseButtonPressed()
    {
        // Closes the gate screen without unlocking and plays the reject sound once.
        m_MarkerSpawner.SetGateScreenActive(false);
        AudioController.PlaySound("1percent_brawl_menu_reject", SoundLoopType.Once, 1.0f);
    }
}
