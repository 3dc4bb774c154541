/*
 * Builds the level map's markers from the configured levels and drives their selection UI.
 * SpawnMapMarkers walks level numbers in ascending order and calls SpawnMarker for each one that
 * has an objective transform. SpawnMarker picks lock state and material from gate keys and
 * maxLevelReached. It also links a just-completed marker to the next one for the unlock animation
 * through m_markerInCompletingSeq, which is why spawn order matters. SelectMarker, DeselectMarker
 * and ClickSelectedMarker share one confirm panel and the m_SelectedMarkerGO field. Roadblocked
 * markers open the gate screen through OnMarkerRoadblockClicked instead.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class MapMarkerSpawner : MonoBehaviour 
{
	public MapCamera m_camera;
	public GameObject m_panel_marker_social;
	public GameObject m_panel_marker_gate;
	public GameObject m_panel_unlock_crew;

	public GameObject m_panel_level_confirm;
	public GameObject m_panel_gate_screen;

	public GameObject m_markerBase;
	public GameObject m_levelIconBar;
	public GameObject m_levelIconStreet;
	public GameObject m_levelIconWarehouse;
	public GameObject m_levelIconDiner;
	public GameObject m_levelIconPrison;
	public GameObject m_levelIconRoadblock;

	public Material m_materialForRoadblock;
	public Material m_materialForUnlocked;
	public Material m_materialForNew;
	public Material m_materialForLocked;
	
	public MessagePromptController m_messagePromptController;

	/// <summary>
	/// Marker whose confirm panel is currently shown; null when nothing is selected.
	/// </summary>
	private GameObject m_SelectedMarkerGO = null;
	
	private GameObject m_activeFriendPizzaPanel = null;

	/// <summary>
	/// Set by SpawnMarker on the level just below maxLevelReached, then consumed and cleared by the
	/// next spawned marker at maxLevelReached, which gets linked to it.
	/// </summary>
	private GameObject m_markerInCompletingSeq = null;

	public CashCollectInfoPanel CashCollectInfoPanel;

	void Start() {
	}
	
	void OnDestroy() {
	}

	public void SpawnMapMarkers(GameObject map, int startLevel, int endLevel, int maxLevelReached) {
		List<int> levelList = Configure.Levels.Keys.ToList();
		// Sorted ascending so the marker for maxLevelReached-1 is spawned before the one for
		// maxLevelReached, letting m_markerInCompletingSeq link them.
		levelList.Sort();

		GameObject focusOnMarker = null;
		bool focusOnMarkerInPlace = false;

		// Passed by ref into every SpawnMarker call; once any marker clears it (roadblock or
		// pending unlock sequence), it stays false for all later levels in this pass.
		bool selectFocusMarker = true;

		Debug.Log("SpawnMapMarkers, startLevel: " + startLevel);

		foreach(int levelNumber in levelList) {
			if(levelNumber >= startLevel && levelNumber <= endLevel) {
				Transform objective_transform = map.transform.FindChild("Objectives/MapObjective" + levelNumber);

				if(objective_transform != null) {
					GameObject markerGO = SpawnMarker(levelNumber, objective_transform, maxLevelReached, ref selectFocusMarker);

					// Focus priority: the current level's marker wins. With no current level, the
					// maxLevelReached marker is used. Otherwise the lowest spawned level below
					// maxLevelReached is focused but not selected.
					if(Player.CurrentLevel != null && Player.CurrentLevel.LevelNumber == levelNumber) {
						focusOnMarker = markerGO;
						focusOnMarkerInPlace = selectFocusMarker;
					} else if(Player.CurrentLevel == null && maxLevelReached == levelNumber) {
						focusOnMarker = markerGO;
						focusOnMarkerInPlace = selectFocusMarker;
					} else if(focusOnMarker == null && (levelNumber < maxLevelReached)) {
						focusOnMarker = markerGO;
						focusOnMarkerInPlace = false;
					}
				} else {
					Debug.Log("MapMarkerSpawner, SpawnMapMarkers, missing: " + "Objectives/MapObjective" + levelNumber);
				}
			}
		}

		if(focusOnMarker != null) {
			m_camera.SetLookAtWorldPosition(focusOnMarker.transform.position);

			// The camera moves to any chosen focus marker, but the marker is only selected when no
			// marker up to it cleared selectFocusMarker.
			if(focusOnMarkerInPlace) {
				SelectMarker(focusOnMarker);
			}
		}
	}
	
	/// <summary>
	/// Creates one marker under the objective transform and returns it. Example with
	/// maxLevelReached 5 and no gates: level 4 gets the unlocked material and, when its once-only
	/// trigger passes, plays its complete animation and is held in m_markerInCompletingSeq. Level 5
	/// then gets the locked material, is prepared for unlocking and is linked to level 4. Level 6
	/// is locked.
	/// </summary>
	public GameObject SpawnMarker(int levelNumber, Transform objective_transform, int maxLevelReached, ref bool selectFocusMarker) {
		Level level = Configure.Levels[levelNumber];

		GameObject markerGO = Instantiate(m_markerBase);
		markerGO.SetActive(true);
		// Passing false keeps the prefab's local offsets relative to the objective instead of its
		// world position.
		markerGO.transform.SetParent(objective_transform, false);
		markerGO.name = "marker";

		Animator levelCompleteNumberAnim = markerGO.transform.FindChild("base").GetComponent<Animator>();
		levelCompleteNumberAnim.Play("LevelCompleteIdle");

		GameObject infoBubble = Instantiate(m_panel_marker_social);
		// SelectMarker and DeselectMarker look this child up by the name panel_social.
		infoBubble.name = "panel_social";
		infoBubble.transform.SetParent(markerGO.transform, false);
		infoBubble.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

		MapMarker marker = markerGO.AddComponent<MapMarker>();
		marker.OnInit(this);
		marker.id = levelNumber;
		marker.title = level.Id;
		marker.pos = markerGO.transform.position;
		marker.InfoBubble = infoBubble.GetComponent<MapMarkerInfoBubble>();
		marker.CashCollectInfoPanel = CashCollectInfoPanel;

		bool locked = false;
		bool lockedByRoadblock = false;

		GateInfo gateInfo = null;
		if (Configure.LevelNumberToGateInfo.TryGetValue(levelNumber, out gateInfo))
		{
			// Sum up the number of awarded gate keys
			int numGateKeysEarned = Player.GetKeysForGate(gateInfo).Count;

			// Check if we have enough keys to even try and open this gate
			// A gate is blocked if we haven't collected at least 3 keys
			lockedByRoadblock = (UserModelActions.ProvideGateKey.KEYS_REQUIRED_PER_GATE > numGateKeysEarned);
		}

		Material markerMaterial;
		// Roadblocked markers count as locked except at maxLevelReached; either way they still get
		// full visuals below, because the roadblock test overrides the lock test there.
		if( lockedByRoadblock ) {
			markerMaterial = m_materialForRoadblock;

			if(maxLevelReached == levelNumber) {
				locked = false;
			} else {
				locked = true;
			}
		} else if( maxLevelReached > levelNumber ) {
			markerMaterial = m_materialForUnlocked;


			// Only the level directly below maxLevelReached starts the completion sequence, and
			// only when the once-only trigger for this level's key passes.
			if (maxLevelReached-1 == levelNumber && Player.CheckSetTriggerOnce("map_unlock_" + levelNumber))
			{
				// Grab Animator Component and start unlock animation for previous marker.
				markerGO.GetComponent<MapMarker>().PlayLevelCompleteAnim();

				// PELVIVIO-3405 Save the newly completed marker so we can play the lock-opening anim when the
				// next marker spawns. This is ghetto as hell and should prolly be reworked in post-m4.
				// Now i'm really sorry!
				m_markerInCompletingSeq = markerGO;
			}
		} else if( maxLevelReached == levelNumber) {
			// PELVIVIO-3405 Make a locked lock-looking marker to be replaced by the unlock sequence
			// once the prev marker's completing sequence is done.
			if(m_markerInCompletingSeq != null) {
				marker.PrepareForUnlockSequence(m_materialForNew);

				// Prestage the next unlocking marker
				m_markerInCompletingSeq.GetComponent<MapMarker>().SetNextMarkerToUnlock(markerGO);

				// Ghetto coupling belongs in the hosiptal
				m_markerInCompletingSeq = null;

				markerMaterial = m_materialForLocked;

				// Don't selected playlocked marker as default
				selectFocusMarker = false;
			} else {
				markerMaterial = m_materialForNew;
				markerGO.transform.FindChild("next_effect").gameObject.SetActive(true);
			}
		}
		else {
			markerMaterial = m_materialForLocked;
			locked = true;
		}

		marker.lockedByRoadblock = lockedByRoadblock;
		// A marker is progression-locked only when it is locked without a roadblock, so the two
		// flags are never both true.
		marker.lockedByProgression = !lockedByRoadblock && locked;
		marker.hasFriend = false;
	

		// Marker has roadblock
		if(lockedByRoadblock) {
			GameObject starGateGO = Instantiate(m_panel_marker_gate);
			starGateGO.name = "panel_gate";
			starGateGO.transform.SetParent(markerGO.transform, false);
			starGateGO.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

			selectFocusMarker = false;
			
			var markerRoadblockButton = starGateGO.transform.FindChild("gate_star_sign").GetComponent<Button>();
			// The lambda captures this marker's level, so each gate button opens the gate screen
			// for its own level.
			markerRoadblockButton.onClick.AddListener(()=>OnMarkerRoadblockClicked(level, marker));
			
			var starsNumeral = starGateGO.transform.FindChild("gate_star_sign/gate_stars_required").GetComponent<PelvivioGUIText>();
			// gateInfo is non-null here, since lockedByRoadblock is only set inside the successful
			// TryGetValue branch.
			starsNumeral.text = gateInfo.StarsRequired.ToString();
		}
		
		infoBubble.gameObject.SetActive(true);

		// Stars, money collector, material and level icon are applied only to unlocked or
		// roadblocked markers; progression-locked markers keep the prefab's base look.
		if( (!locked) || (lockedByRoadblock) ) {
			ActivateStarsForMarker(markerGO, levelNumber, false);
			UpdateMoneyCollector(markerGO);

			markerGO.transform.FindChild("base").GetComponent<Renderer>().material = markerMaterial;
			AttachLevelIconToMarker(markerGO, levelNumber, lockedByRoadblock);
		}
		
		// Crew unlock previews show on the furthest reached level and every level beyond it,
		// unless that level is gated.
		if( maxLevelReached <= levelNumber && !lockedByRoadblock ) {
			ShowLevelUnlockCrewMembers(markerGO, levelNumber);
		}
		
		return markerGO;
	}
	
	/// <summary>
	/// Picks the icon by substring match on the level's Scene name. Groups are tested in list order
	/// and a later match overwrites an earlier one, so a scene containing both bar and street gets
	/// the street icon. A roadblock, or a scene matching no group, uses the roadblock icon.
	/// </summary>
	private void AttachLevelIconToMarker(GameObject markerGO, int levelNumber, bool hasRoadblock)
	{
		Dictionary<string, GameObject> mapLevelIconIndex = new Dictionary<string, GameObject>
		{
			{ "bar", m_levelIconBar },
			{ "street", m_levelIconStreet },
			{ "warehouse", m_levelIconWarehouse },
			{ "diner", m_levelIconDiner },
			{ "prison", m_levelIconPrison },
		};
		List<string> locationGroupOrder = new List<string> { "bar", "street", "warehouse", "diner", "prison" };

		GameObject iconPrefab = m_levelIconRoadblock;

		if (!hasRoadblock)
		{
			Level currentLevelData = Configure.Levels[levelNumber];

			foreach (string locationGroup in locationGroupOrder)
			{
				if (currentLevelData.Scene.Contains(locationGroup))
				{
					iconPrefab = mapLevelIconIndex[locationGroup];
				}
			}
		}

		GameObject markerIconGO = Instantiate(iconPrefab);
		markerIconGO.name = "icon";
		markerIconGO.transform.SetParent(markerGO.transform.FindChild("base/icon_root"), false);
	}
	
	public void UpdateMoneyCollector(GameObject markerGO) {
		MapMarker marker = markerGO.GetComponent<MapMarker>();
		marker.UpdateMoneyCollector();
	}
	
	private void ShowLevelUnlockCrewMembers(GameObject markerGO, int levelNumber) {
		if( Configure.LevelUnlocksCrewMembers.ContainsKey(levelNumber) ) {
			MapMarker marker = markerGO.GetComponent<MapMarker>();
			
			// Only the first crew member listed for the level is shown, loaded from the Resources
			// path unlock/ followed by that entry.
			string unlockSpriteName = "unlock/" + Configure.LevelUnlocksCrewMembers[levelNumber][0];
			Sprite unlockSpriteTest = Resources.Load<Sprite>(unlockSpriteName);
			if(null != unlockSpriteTest)
			{
				marker.InfoBubble.UnlockablePanel.transform.FindChild("sprite_unlock").GetComponent<Image>().sprite = unlockSpriteTest;
				
				marker.InfoBubble.UnlockablePanel.SetActive(true);
			}
			else
			{
				// On a missing sprite the unlockable panel is not activated; only a warning is
				// logged.
				Debug.LogWarning("Failed to load map unlock: " + unlockSpriteName);
			}
		}		   
	}

	private void ActivateStarsForMarker(GameObject markerGO, int levelNumber, bool animate) {
		MapMarker marker = markerGO.GetComponent<MapMarker>();
		int awardedStars = Player.GetStarsAwardedForLevel(levelNumber);
		marker.starCount = awardedStars;

		// Star N is active when at least N stars were awarded; with 2 stars, Star1 and Star2 show
		// and Star3 is hidden.
		for(int starNumber = 1; starNumber <= 3; starNumber ++) {
			GameObject starFx = markerGO.transform.FindChild("base/Star" + starNumber).gameObject;
	
			if(awardedStars >= starNumber) {
				starFx.SetActive(true);
			} else {
      			starFx.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Deselecting first restores the previous marker's social bubble and selected state before the
	/// shared confirm panel is rebound.
	/// </summary>
	public void SelectMarker(GameObject markerGO) {
		// PELVIVIO-2681 - Safeguard against marker re-selection (markeres are poorly written)
		if(m_SelectedMarkerGO != null) {
			DeselectMarker();
		}
		
		m_SelectedMarkerGO = markerGO;
		MapMarker marker = markerGO.GetComponent<MapMarker>();
		marker.SetSelected(true);
		Level level = Configure.Levels[marker.id];

		markerGO.transform.FindChild("panel_social").gameObject.SetActive(false);
		
		if(m_activeFriendPizzaPanel != null) {
			m_activeFriendPizzaPanel.SetActive(false);
		}
		
		// Roadblocked markers skip the confirm panel and open the gate screen directly.
		if(marker.lockedByRoadblock) {
			OnMarkerRoadblockClicked(level, marker);
		} else {
			m_panel_level_confirm.SetActive(true);
			m_panel_level_confirm.transform.position = markerGO.transform.position;
			
			UpdateMoneyCollector(markerGO);
			
			Button startLevelBtn = m_panel_level_confirm.transform.FindChild("button_confirm").GetComponent<Button>();
			var startLevelBtnText = m_panel_level_confirm.transform.FindChild("button_confirm/title").GetComponent<PelvivioGUIText>();
			startLevelBtnText.text = marker.title;
			// The confirm panel is shared by all markers, so old listeners must be removed;
			// otherwise one click would start every previously selected level.
			startLevelBtn.onClick.RemoveAllListeners();
			startLevelBtn.onClick.AddListener(()=>OnMarkerConfirmClicked(level));
		}
	}
	
	/// <summary>
	/// Requires a selected marker. For normal markers it fires the confirm button, which runs the
	/// listener SelectMarker bound for that marker's level.
	/// </summary>
	public void ClickSelectedMarker() {
		MapMarker marker = m_SelectedMarkerGO.GetComponent<MapMarker>();
		if(marker.lockedByRoadblock) {
			OnMarkerRoadblockClicked(Configure.Levels[marker.id], marker);
		} else {
			Button startLevelBtn = m_panel_level_confirm.transform.FindChild("button_confirm").GetComponent<Button>();
			startLevelBtn.onClick.Invoke();
		}
	}
	
	/// <summary>
	/// Hides the confirm and friend panels even when nothing is selected; marker state is only
	/// restored when a marker is selected.
	/// </summary>
	public void DeselectMarker() {
		m_panel_level_confirm.SetActive(false);
		
		if(m_activeFriendPizzaPanel != null) {
			m_activeFriendPizzaPanel.SetActive(false);
		}
		
		if(m_SelectedMarkerGO != null) {
			MapMarker marker = m_SelectedMarkerGO.GetComponent<MapMarker>();

			m_SelectedMarkerGO.transform.FindChild("panel_social").gameObject.SetActive(true);
			
			if(marker.hasFriend) {
				marker.InfoBubble.ShowFriendPanel();
			}

			marker.SetSelected(false);
			UpdateMoneyCollector(m_SelectedMarkerGO);
			m_SelectedMarkerGO = null;
		}
	}
	
	public GameObject GetSelectedMarkerGO() {
		return m_SelectedMarkerGO;
	}
	
	/// <summary>
	/// Deselecting first hides the confirm panel; the pizza panel is remembered so the next select
	/// or deselect hides it.
	/// </summary>
	public void OnFriendButtonClicked(string id, GameObject pizzaPanel) {
		DeselectMarker();
		
		pizzaPanel.SetActive(true);
		m_activeFriendPizzaPanel = pizzaPanel;
	}
	
	public void OnMarkerConfirmClicked(Level level) {
		// The chosen level is stored before the state-change message is sent, so it is in place
		// when that message is handled.
		Player.CurrentLevel = level;
		
		Pelvivio.Messaging.SendMessage ("activate_state_brawl3d", null);
	}
	
	/// <summary>
	/// Hides all six variant panels, then shows one of four, tested in order: level not yet
	/// reached, enough stars, enough friend keys, otherwise not enough stars. Example: with
	/// StarsRequired 30, StarCount 24, too few keys and the level reached, not_enough_stars shows
	/// 24/30. A level without gate info leaves the gate screen inactive.
	/// </summary>
	public void OnMarkerRoadblockClicked(Level level, MapMarker marker) {
		Player.CurrentLevel = level;
		
		GameObject panel_needmorelevels = m_panel_gate_screen.transform.FindChild("not_enough_levels").gameObject;
		GameObject panel_enoughstars = m_panel_gate_screen.transform.FindChild("enough_stars").gameObject;
		GameObject panel_notenoughstars = m_panel_gate_screen.transform.FindChild("not_enough_stars").gameObject;
		GameObject panel_enoughfriends = m_panel_gate_screen.transform.FindChild("enough_friends").gameObject;
		GameObject panel_buysection = m_panel_gate_screen.transform.FindChild("buy_confirm").gameObject;
		GameObject panel_askFriends = m_panel_gate_screen.transform.FindChild("ask_friends").gameObject;
		GameObject panel_sharedPanel = m_panel_gate_screen.transform.FindChild("shared_panel").gameObject;
		GameObject panel_backdrop = m_panel_gate_screen.transform.FindChild("backdrop_black").gameObject;

		panel_needmorelevels.SetActive(false);
		panel_enoughstars.SetActive(false);
		panel_notenoughstars.SetActive(false);
		panel_enoughfriends.SetActive(false);
		panel_buysection.SetActive(false);
		panel_askFriends.SetActive(false);

		// Extract gate info for the current level
		GateInfo gateInfo = null;
		if (Configure.LevelNumberToGateInfo.TryGetValue(level.LevelNumber, out gateInfo))
		{
			AudioController.PlaySound("gate_blocked", SoundLoopType.Once, 1.0f);

			// Retrieve which friend unblocked each key
			var gateKeys = Player.GetKeysForGate(gateInfo);

			if (Player.MaxLevelReached.LevelNumber < level.LevelNumber)
			{
				PelvivioGUIText starsAmount = panel_needmorelevels.transform.FindChild("text_stars_amount").GetComponent<PelvivioGUIText>();
				starsAmount.text = string.Format("{0}/{1}", Player.StarCount, gateInfo.StarsRequired);
				panel_needmorelevels.SetActive(true);
			}
			else if (Player.StarCount >= gateInfo.StarsRequired)
			{
				PelvivioGUIText starsAmount = panel_enoughstars.transform.FindChild("text_stars_amount").GetComponent<PelvivioGUIText>();
				starsAmount.text = string.Format("{0}/{1}", Player.StarCount, gateInfo.StarsRequired);
				panel_enoughstars.SetActive(true);
			}
			else if (gateKeys.Count >= UserModelActions.ProvideGateKey.KEYS_REQUIRED_PER_GATE)
			{
				panel_enoughfriends.SetActive(true);
			}
			else
			{
				PelvivioGUIText starsAmount = panel_notenoughstars.transform.FindChild("text_stars_amount").GetComponent<PelvivioGUIText>();
				starsAmount.text = string.Format("{0}/{1}", Player.StarCount, gateInfo.StarsRequired);
				panel_notenoughstars.SetActive(true);
			}
			
			panel_sharedPanel.SetActive(true);
			panel_backdrop.SetActive(true);
			m_panel_gate_screen.SetActive(true);

			AudioController.PlaySound("1percent_bar_enter_quick_guide", SoundLoopType.Once, 1.0f);
		}
	}

	public void SetGateScreenActive(bool active)
	{
		m_panel_gate_screen.SetActive(active);
	}
}
