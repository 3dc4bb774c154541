/*
 * Builds the map, camera, audio, prompt, tutorial and screen behaviours from plain GameObjects and
 * drives them with FrameLoop frames, scripted Input and game messages. The tests then check what
 * these behaviours show, play, send or save. BuildMap assembles the map controller with its
 * spawner, camera and panels and registers the Map001 chunk prefab; MapScene keeps the handles
 * that tests look at. Sound checks read the AudioSources under SoundPlayer.holderObj through
 * Sources, Channels, Channel and Volume. Listen records message names in m_Sent, in send order.
 * Tests set scores, triggers and user data before building a scene, because the scene reads them
 * as it wakes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Pelvivio;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class MapUiTests : GameTest
{
	/// <summary>
	/// Names of the messages that Listen hears, in send order, shared by every Listen call of a
	/// test; tests clear it between phases.
	/// </summary>
	readonly List<string> m_Sent = new List<string>();

	public MapUiTests()
	{
		// NameToLayer gives -1 for a name that no layer has, so layer 8 is named MapMarker only
		// when no layer carries that name yet. BuildMap looks the layer up by this name.
		if (LayerMask.NameToLayer("MapMarker") < 0)
		{
			LayerMask.SetLayerName(8, "MapMarker");
		}
	}

	public override void Dispose()
	{
		// BuildMap registers the map chunk under Map001; clearing it here keeps a later test from
		// spawning this test's chunk.
		Resources.SetPrefab("Map001", null);
		base.Dispose();
	}

	void Listen(params string[] messages)
	{
		foreach (string message in messages)
		{
			string name = message;
			// The anonymous method has no parameter list, so it fits the handler whatever
			// arguments come with the message, and it records only the name.
			Messaging.RegisterMessage(name, delegate { m_Sent.Add(name); });
		}
	}

	static AudioController AddAudio()
	{
		GameObject go = new GameObject("audio");
		// The object stays inactive so that the mixer is assigned before the controller wakes.
		go.SetActive(false);
		AudioController audio = go.AddComponent<AudioController>();
		// The mixer's group paths; channels are later checked to play into the Music and
		// Backgrounds groups.
		audio.MainMixer = new AudioMixer("Master/General", "Master/Character", "Master/GUI", "Master/Music", "Master/Backgrounds");
		// The mixer asset's exposed low-pass parameters, open.
		audio.MainMixer.SetFloat("MusicLowpass", 22000f);
		audio.MainMixer.SetFloat("BackgroundLowpass", 22000f);
		go.SetActive(true);
		return audio;
	}

	// The sound channels that hold a clip.
	static List<AudioSource> Sources()
	{
		List<AudioSource> sources = new List<AudioSource>();
		// Until a holder object exists, the result is empty.
		if (SoundPlayer.holderObj != null)
		{
			sources = new List<AudioSource>(SoundPlayer.holderObj.GetComponentsInChildren<AudioSource>());
		}
		// Channels without a clip are left out, so Channel and Channels can read clip.name safely.
		return sources.FindAll(source => source.clip != null);
	}

	// The clips that the sound channels play.
	static List<string> Channels()
	{
		// Only playing channels count, each named by its clip.
		return Sources().FindAll(source => source.isPlaying).ConvertAll(source => source.clip.name);
	}

	static AudioSource Channel(string clip)
	{
		// Returns the first channel that holds the clip, whether or not it is playing, or null if
		// no channel holds it.
		return Sources().Find(source => source.clip.name == clip);
	}

	class MapScene
	{
		public MapController Controller;
		public MapMarkerSpawner Spawner;
		public MapCamera Camera;
		public CashCollectInfoPanel CashInfo;
		public GameObject Confirm, GateScreen, MapLoad;

		public MapMarker Marker(int level)
		{
			// Finds the marker by path under the controller's object, where the spawned chunk sits
			// as Map001(Clone). Each objective holds its marker as a child named "marker".
			return Controller.transform.Find("Map001(Clone)/Objectives/MapObjective" + level + "/marker").GetComponent<MapMarker>();
		}
	}

	// The map scene as the editor holds it: the controller with its spawner, camera and panels, and the prefabs of
	// the map chunk, the marker, its info bubble, the gate sign and the level icons.
	static MapScene BuildMap()
	{
		MapScene s = new MapScene();
		int layer = LayerMask.NameToLayer("MapMarker");

		// Prefabs stand in the scene; the marker base is inactive, as the spawner activates its clones.
		GameObject map = new GameObject("Map001");
		// Five objectives, levels 0 to 4, spaced 3 apart along x from -6 to 6, with z alternating
		// between 0 and 2. For example, level 1 sits at (-3, 0, 2) and level 4 at (6, 0, 0).
		for (int level = 0; level <= 4; level++)
		{
			Go("Objectives/MapObjective" + level, map).transform.position = new Vector3(level * 3 - 6, 0, level % 2 * 2);
		}
		Resources.SetPrefab("Map001", map);

		GameObject marker = new GameObject("marker_base");
		marker.SetActive(false);
		marker.layer = layer;
		GameObject basis = Go("base", marker, typeof(Animator), typeof(MeshRenderer), typeof(BoxCollider));
		basis.layer = layer;
		Go("icon_root", basis);
		// Three star renderers. A done level shows as many as it scored, so level 1 with two stars
		// has Star2 on and Star3 off.
		for (int star = 1; star <= 3; star++)
		{
			Go("Star" + star, basis, typeof(MeshRenderer));
		}
		// Starts hidden; the frontier level's marker turns it on.
		Go("next_effect", marker).SetActive(false);

		GameObject bubble = Go("bubble", null, typeof(CollectCash));
		Go("FriendPanel", bubble, typeof(Button));
		Go("FriendPanel/sprite_friend", bubble, typeof(RawImage));
		Go("PizzaPanel/plate_send/button_ask_pizza", bubble, typeof(Button));
		Go("PizzaPanel/plate_ask/button_send_pizza", bubble, typeof(Button));
		Go("EnvelopePanel/EnvelopeOpened", bubble);
		Go("EnvelopePanel/EnvelopeClosed/timer/plate/timer_text", bubble, typeof(PelvivioGUIText));
		Go("UnlockablePanel/sprite_unlock", bubble, typeof(Image));
		Go("money_effect/collect_amount_text", bubble, typeof(PelvivioGUIText));
		bubble.transform.Find("money_effect").gameObject.AddComponent<Animator>();
		// Inactive while the info bubble is added and its panel fields are filled, so they are all
		// set when it wakes at SetActive(true) below.
		bubble.SetActive(false);
		MapMarkerInfoBubble info = bubble.AddComponent<MapMarkerInfoBubble>();
		info.FriendPanel = bubble.transform.Find("FriendPanel").gameObject;
		info.PizzaPanel = bubble.transform.Find("PizzaPanel").gameObject;
		info.EnvelopePanel = bubble.transform.Find("EnvelopePanel").gameObject;
		info.EnvelopeOpenedPanel = bubble.transform.Find("EnvelopePanel/EnvelopeOpened").gameObject;
		info.EnvelopeClosedPanel = bubble.transform.Find("EnvelopePanel/EnvelopeClosed").gameObject;
		info.UnlockablePanel = bubble.transform.Find("UnlockablePanel").gameObject;
		info.MoneyCollectEffect = bubble.transform.Find("money_effect").gameObject;
		info.MoneyCollectEffectName = "money_collect";
		bubble.SetActive(true);

		// The gate sign prefab. A gated marker carries it under panel_gate, with the stars it
		// needs shown in gate_stars_required.
		GameObject gate = new GameObject("gate");
		Go("gate_star_sign", gate, typeof(Button));
		Go("gate_star_sign/gate_stars_required", gate, typeof(PelvivioGUIText));

		GameObject root = new GameObject("map_scene");
		// Inactive until every controller and spawner field is set, so the map is built from a
		// complete scene when it wakes at the end.
		root.SetActive(false);
		s.Confirm = Go("panel_level_confirm", root);
		Go("button_confirm", s.Confirm, typeof(Button));
		Go("button_confirm/title", s.Confirm, typeof(PelvivioGUIText));
		s.GateScreen = Go("panel_gate_screen", root);
		// Each star panel has its own text_stars_amount, which the gate test reads as, for
		// example, "5/6".
		foreach (string panel in new[] { "not_enough_levels", "enough_stars", "not_enough_stars" })
		{
			Go(panel + "/text_stars_amount", s.GateScreen, typeof(PelvivioGUIText));
		}
		foreach (string panel in new[] { "enough_friends", "buy_confirm", "ask_friends", "shared_panel", "backdrop_black" })
		{
			Go(panel, s.GateScreen);
		}
		// Hidden until a roadblock marker's sign is clicked.
		s.GateScreen.SetActive(false);
		s.MapLoad = Go("panel_map_load", root);
		// Buttons for maps 1 to 3, each with a locked variant that starts hidden. The map's
		// progress decides which of each pair shows.
		for (int id = 1; id <= 3; id++)
		{
			Go("buttons/Map00" + id, s.MapLoad, typeof(Image));
			Go("buttons/Map00" + id + "_locked", s.MapLoad, typeof(Image)).SetActive(false);
		}

		GameObject cam = Go("map_camera", root, typeof(Camera));
		// Pitched 60 degrees down from (0, 20, -12), the camera's view axis meets the ground at z
		// = -12 + 20 / tan 60 ≈ -0.45, near the middle of the objectives.
		cam.transform.position = new Vector3(0, 20, -12);
		cam.transform.rotation = Quaternion.Euler(60, 0, 0);
		s.Camera = cam.AddComponent<MapCamera>();

		s.Spawner = Go("spawner", root).AddComponent<MapMarkerSpawner>();
		s.Spawner.m_camera = s.Camera;
		s.Spawner.m_panel_marker_social = bubble;
		s.Spawner.m_panel_marker_gate = gate;
		s.Spawner.m_panel_level_confirm = s.Confirm;
		s.Spawner.m_panel_gate_screen = s.GateScreen;
		s.Spawner.m_markerBase = marker;
		s.Spawner.m_levelIconBar = new GameObject("icon_bar");
		s.Spawner.m_levelIconStreet = new GameObject("icon_street");
		s.Spawner.m_levelIconWarehouse = new GameObject("icon_warehouse");
		s.Spawner.m_levelIconDiner = new GameObject("icon_diner");
		s.Spawner.m_levelIconPrison = new GameObject("icon_prison");
		s.Spawner.m_levelIconRoadblock = new GameObject("icon_roadblock");
		// Materials are told apart only by name: BaseMaterial reads roadblock, unlocked, new or
		// locked off a marker's base renderer.
		s.Spawner.m_materialForRoadblock = new Material { name = "roadblock" };
		s.Spawner.m_materialForUnlocked = new Material { name = "unlocked" };
		s.Spawner.m_materialForNew = new Material { name = "new" };
		s.Spawner.m_materialForLocked = new Material { name = "locked" };
		s.CashInfo = Go("cash_info_panel", root, typeof(CashCollectInfoPanel)).GetComponent<CashCollectInfoPanel>();
		s.CashInfo.AmountText = Go("amount", s.CashInfo.gameObject, typeof(PelvivioGUIText)).GetComponent<PelvivioGUIText>();
		s.CashInfo.TimerText = Go("timer", s.CashInfo.gameObject, typeof(PelvivioGUIText)).GetComponent<PelvivioGUIText>();
		// Hidden until a closed envelope is clicked, as the envelope test checks.
		s.CashInfo.gameObject.SetActive(false);
		s.Spawner.CashCollectInfoPanel = s.CashInfo;

		s.Controller = root.AddComponent<MapController>();
		s.Controller.m_MarkerSpawner = s.Spawner;
		s.Controller.m_panel_map_load = s.MapLoad;
		s.Controller.m_Camera = s.Camera;
		// Five levels per map, matching the chunk's five objectives.
		s.Controller.m_LevelsInMap001 = 5;
		s.Controller.m_LevelsInMap002 = 5;
		s.Controller.m_levelSplineFacingCamera = Go("spline_camera", root, typeof(Camera)).GetComponent<Camera>();
		// Activating the root wakes the controller, the spawner and the camera together.
		root.SetActive(true);
		return s;
	}

	static string Text(GameObject panel, string path)
	{
		return panel.transform.Find(path).GetComponent<PelvivioGUIText>().text;
	}

	// The marker's base material, or its copy once the glow has been set on it.
	static string BaseMaterial(MapMarker marker)
	{
		// Once the glow is set, the renderer uses a per-renderer copy that Unity names with "
		// (Instance)". Stripping that suffix lets the copy and the shared material read the same,
		// and a missing material reads as "".
		Material material = marker.transform.Find("base").GetComponent<Renderer>().sharedMaterial;
		return material == null ? "" : material.name.Replace(" (Instance)", "");
	}

	[Fact]
	public void MapShowsProgressOnItsMarkersAndATapStartsALevel()
	{
		Boot();
		AddAudio();
		// Level 0 scored three stars and level 1 two, five stars in all.
		Player.SetScore(0, 3);
		Player.SetScore(1, 2);
		// With this trigger already set, level 2 shows as the frontier at once. The next test
		// leaves it unset and sees level 1's completion sequence first.
		Player.CheckSetTriggerOnce("map_unlock_1");
		Listen("activate_state_brawl3d");

		MapScene s = BuildMap();

		// Done levels show their stars and location; the frontier level is new and selected; the gated level
		// shows the stars it needs; the last is locked by progression.
		MapMarker done = s.Marker(1), frontier = s.Marker(2), gated = s.Marker(3), locked = s.Marker(4);
		Assert.Equal("unlocked", BaseMaterial(done));
		Assert.True(done.transform.Find("base/Star2").gameObject.activeSelf);
		Assert.False(done.transform.Find("base/Star3").gameObject.activeSelf);
		Assert.NotNull(s.Marker(0).transform.Find("base/icon_root/icon"));
		Assert.Equal("new", BaseMaterial(frontier));
		Assert.True(frontier.transform.Find("next_effect").gameObject.activeSelf);
		Assert.True(frontier.GetSelected());
		// The camera has centred on the frontier marker.
		Assert.True(PelvivioCamera.GetLookAtDifFromPlane(frontier.transform.position).magnitude < 0.01f);
		Assert.True(s.Confirm.activeSelf);
		Assert.Equal("Level 2", Text(s.Confirm, "button_confirm/title"));
		// Level 3 needs six stars against the five scored, so its marker is a roadblock.
		Assert.True(gated.lockedByRoadblock);
		Assert.Equal("roadblock", BaseMaterial(gated));
		Assert.Equal("6", Text(gated.gameObject, "panel_gate/gate_star_sign/gate_stars_required"));
		// Level 4 lies past the unplayed level 3 and shows no location icon.
		Assert.True(locked.lockedByProgression);
		Assert.Null(locked.transform.Find("base/icon_root/icon"));
		// The icon bar: this map's icon at full size, the second map's locked.
		Assert.Equal(Vector3.one, s.MapLoad.transform.Find("buttons/Map001").localScale);
		Assert.True(s.MapLoad.transform.Find("buttons/Map002_locked").gameObject.activeSelf);
		Assert.False(s.MapLoad.transform.Find("buttons/Map002").gameObject.activeSelf);

		// A tap on the done marker selects it, a second tap starts it.
		Vector3 screen = s.Camera.GetComponent<Camera>().WorldToScreenPoint(done.transform.position);
		// Each tap is a press frame followed by a release frame. The first tap selects the marker;
		// the second, on the selected marker, starts its level.
		for (int tap = 0; tap < 2; tap++)
		{
			Input.SetMouse(screen, true);
			FrameLoop.Step();
			Input.SetMouse(screen, false);
			FrameLoop.Step();
		}
		Assert.Equal("level_1", Player.CurrentLevel.Id);
		// Starting the level sends only the brawl state activation.
		Assert.Equal(new[] { "activate_state_brawl3d" }, m_Sent);
	}

	[Fact]
	public void CompletedLevelPlaysItsStarsThenUnlocksTheNextMarker()
	{
		Boot();
		AddAudio();
		Player.SetScore(0, 3);
		Player.SetScore(1, 2);
		// Without the map_unlock_1 trigger, level 1's completion sequence plays first and then
		// unlocks level 2.
		Listen("LevelUnlockStart", "LevelUnlockEnd");

		MapScene s = BuildMap();
		MapMarker done = s.Marker(1), next = s.Marker(2);
		// The next marker waits, locked-looking and unselected, for the done marker's sequence.
		Assert.False(done.transform.Find("base/Star1").GetComponent<Renderer>().enabled);
		Assert.Equal("locked", BaseMaterial(next));
		Assert.False(next.transform.Find("base/icon_root").gameObject.activeSelf);
		Assert.False(s.Confirm.activeSelf);

		// Each star's clip and renderer come in turn. Level 1 scored two stars, so the third
		// star's clip never starts.
		Assert.True(FrameLoop.RunUntil(() => Channel("level_done") != null, 20));
		Assert.True(FrameLoop.RunUntil(() => Channel("1percent_level_stars_01") != null, 100));
		Assert.True(done.transform.Find("base/Star1").GetComponent<Renderer>().enabled);
		Assert.True(FrameLoop.RunUntil(() => Channel("1percent_level_stars_02") != null, 5));
		FrameLoop.Run(5);
		Assert.Null(Channel("1percent_level_stars_03"));

		// The clip ends as the marker's controller leaves LevelCompleted; the unlock clip follows.
		done.transform.Find("base").GetComponent<Animator>().Play("LevelCompleteIdle");
		Assert.True(FrameLoop.RunUntil(() => m_Sent.Contains("LevelUnlockEnd"), 60));
		Assert.Equal(new[] { "LevelUnlockStart", "LevelUnlockEnd" }, m_Sent);
		// After the unlock, level 2's marker is the new frontier: new material, icon and effect
		// shown, marker selected, confirm panel up.
		Assert.Equal("new", BaseMaterial(next));
		Assert.True(next.transform.Find("base/icon_root").gameObject.activeSelf);
		Assert.True(next.transform.Find("next_effect").gameObject.activeSelf);
		Assert.True(next.GetSelected());
		Assert.True(s.Confirm.activeSelf);
	}

	[Fact]
	public void CompletedLevelBeforeAGateEndsItsSequenceWithNoMarkerToUnlock()
	{
		Boot();
		AddAudio();
		Player.SetScore(0, 3);
		Player.SetScore(1, 2);
		Player.SetScore(2, 1);
		// With levels 0 to 2 scored, level 2 is the last done level and level 3 beyond it is a
		// gate, so its sequence has no marker to unlock.
		MapScene s = BuildMap();
		MapMarker done = s.Marker(2);
		Assert.True(FrameLoop.RunUntil(() => Channel("level_done") != null, 20));
		// Once the clip ends the marker grows again when it is selected.
		done.transform.Find("base").GetComponent<Animator>().Play("LevelCompleteIdle");
		// One frame lets the marker see its animator leave the completion state before it is
		// selected.
		FrameLoop.Step();
		s.Spawner.SelectMarker(done.gameObject);
		// The test waits up to 60 frames for the selected marker to grow past its resting scale of
		// 1.
		Assert.True(FrameLoop.RunUntil(() => done.transform.localScale.x > 1f, 60));
	}

	[Fact]
	public void GateScreenShowsWhatTheGateStillNeedsUntilItOpens()
	{
		Boot();
		AddAudio();
		Player.SetScore(0, 3);
		Player.SetScore(1, 2);
		Player.CheckSetTriggerOnce("map_unlock_1");
		MapScene s = BuildMap();
		// Checks that the gate screen is open and that exactly one of the four panels is active; a
		// second active panel fails Assert.Null. It returns that panel's name with its star text,
		// and enough_friends has no text.
		Func<string> shown = () =>
		{
			Assert.True(s.GateScreen.activeSelf);
			string panel = null;
			foreach (string name in new[] { "not_enough_levels", "enough_stars", "not_enough_stars", "enough_friends" })
			{
				if (s.GateScreen.transform.Find(name).gameObject.activeSelf)
				{
					Assert.Null(panel);
					panel = name == "enough_friends" ? name : name + " " + Text(s.GateScreen, name + "/text_stars_amount");
				}
			}
			return panel;
		};

		// Clicking the sign makes level 3 current and opens the gate screen. Level 2 is not yet
		// played, so the levels panel shows, with 5 of the 6 stars.
		s.Marker(3).transform.Find("panel_gate/gate_star_sign").GetComponent<Button>().onClick.Invoke();
		Assert.Equal("level_3", Player.CurrentLevel.Id);
		Assert.Equal("not_enough_levels 5/6", shown());
		Assert.Contains("gate_blocked", Channels());

		// Level 2 is now played with no stars, so the levels are there but the stars are still 5
		// of 6.
		Player.SetScore(2, 0);
		// Calling the handler directly makes the screen evaluate the gate again with the changed
		// data.
		s.Spawner.OnMarkerRoadblockClicked(Player.CurrentLevel, s.Marker(3));
		Assert.Equal("not_enough_stars 5/6", shown());

		// Three entries under key "1" of the user's gates count as enough friends, and that panel
		// then shows instead of the star shortfall.
		List<object> keys = new List<object> { "201", "202", "203" };
		((Dictionary<string, object>)Player.UserData["gates"])["1"] = keys;
		s.Spawner.OnMarkerRoadblockClicked(Player.CurrentLevel, s.Marker(3));
		Assert.Equal("enough_friends", shown());

		// One star on level 2 brings the stars to 6 of 6, and the stars panel shows ahead of the
		// friends panel.
		Player.SetScore(2, 1);
		s.Spawner.OnMarkerRoadblockClicked(Player.CurrentLevel, s.Marker(3));
		Assert.Equal("enough_stars 6/6", shown());
		s.Controller.OnGateCloseButtonPressed();
		Assert.False(s.GateScreen.activeSelf);

		// Opening the gate respawns its marker as the new frontier level.
		Messaging.SendMessage("GateUnlocked");
		FrameLoop.Step();
		Assert.False(s.GateScreen.activeSelf);
		MapMarker opened = s.Marker(3);
		Assert.False(opened.lockedByRoadblock);
		Assert.Null(opened.transform.Find("panel_gate"));
		Assert.Equal("new", BaseMaterial(opened));
		// The objective holds a single marker, so the respawn replaced the old one.
		Assert.Equal(1, opened.transform.parent.childCount);
		// Its level unlocks a crew member, shown on the bubble.
		Assert.True(opened.InfoBubble.UnlockablePanel.activeSelf);
		Assert.Equal("chains", opened.InfoBubble.UnlockablePanel.transform.Find("sprite_unlock").GetComponent<Image>().sprite.name);
	}

	/// <summary>
	/// Returned inactive so that callers can add camera components before it wakes.
	/// </summary>
	static Camera AddCamera(string name, Vector3 position, float pitch)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = position;
		go.transform.rotation = Quaternion.Euler(pitch, 0, 0);
		return go.AddComponent<Camera>();
	}

	[Fact]
	public void MapCameraPansZoomsWithinItsLimitsAndComesBackFromTheEdge()
	{
		new GameObject("ground").AddComponent<BoxCollider>().size = new Vector3(200, 0.1f, 200);
		Camera cam = AddCamera("map_camera", new Vector3(0, 20, -12), 60);
		cam.fieldOfView = 30;
		MapCamera map = cam.gameObject.AddComponent<MapCamera>();
		cam.gameObject.SetActive(true);
		// Enabling the map camera makes it the active camera at once.
		Assert.Same(cam, PelvivioCamera.ActiveCamera);
		FrameLoop.Step();

		// Dragging the map to the right moves the camera left, and it coasts on after the release.
		Vector3 centre = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		Input.SetMouse(centre, true);
		FrameLoop.Step();
		Input.SetMousePosition(centre + Vector3.right * 100);
		FrameLoop.Step();
		float dragged = cam.transform.position.x;
		Assert.True(dragged < -0.5f);
		Assert.True(map.Dragging());
		Input.SetMouse(centre, false);
		FrameLoop.Step();
		// After the release, the camera keeps moving left for another frame; the 30 frames after
		// that let the coast die down.
		Assert.True(cam.transform.position.x < dragged);
		FrameLoop.Run(30);

		// Spreading two fingers zooms in down to the narrowest field of view; the wheel zooms out to the widest.
		for (int spread = 50; spread < 100; spread += 5)
		{
			Input.SetTouches(new Touch(centre - Vector3.right * spread, Vector2.zero, TouchPhase.Moved),
				new Touch(centre + Vector3.right * spread, Vector2.zero, TouchPhase.Moved));
			FrameLoop.Step();
		}
		Assert.True(map.Zooming());
		Assert.Equal(15f, cam.fieldOfView);
		Input.SetTouches();
		// The axis keeps its value until it is reset below, so all ten frames zoom out and the
		// field of view stops at 40.
		Input.SetAxis("Mouse ScrollWheel", -0.5f);
		FrameLoop.Run(10);
		Assert.Equal(40f, cam.fieldOfView);
		Input.SetAxis("Mouse ScrollWheel", 0f);

		// Left past the right limit (8.5 at this zoom) into its edge buffer, the camera bounces back in.
		cam.transform.position = new Vector3(10, 20, -12);
		FrameLoop.Run(60);
		Assert.InRange(cam.transform.position.x, 7f, 9f);
	}

	[Fact]
	public void BrawlCameraGlidesToAPointWithinItsBoundaryAndShakes()
	{
		Camera cam = AddCamera("brawl_camera", new Vector3(0, 10, -10), 45);
		cam.orthographic = true;
		cam.orthographicSize = PelvivioCamera.BrawlStartOrthographic;
		cam.gameObject.AddComponent<PelvivioCamera>();
		cam.gameObject.SetActive(true);
		// A 20 by 20 boundary around the origin limits x and z to -10..10, so the far target (30,
		// 0, 3) is reached as (10, 0, 3).
		PelvivioCamera.Boundary = new Bounds(Vector3.zero, new Vector3(20, 0, 20));
		FrameLoop.Step();

		// The glide eases after a point moving to the target and coasts out (at 30 frames a second, short of it).
		Vector3 target = new Vector3(4, 0, 3);
		float start = PelvivioCamera.GetLookAtDifFromPlane(target).magnitude;
		// A glide of 0.5 s; the 60 frames that follow are two seconds at 30 frames a second.
		PelvivioCamera.LookAtPositionOnPlane(target, 0.5f);
		FrameLoop.Run(60);
		Assert.InRange(PelvivioCamera.GetLookAtDifFromPlane(target).magnitude, 0f, start * 0.2f);
		PelvivioCamera.LookAtPositionOnPlane(new Vector3(30, 0, 3));
		FrameLoop.Run(60);
		Assert.True(PelvivioCamera.GetLookAtDifFromPlane(new Vector3(10, 0, 3)).magnitude < 0.05f);

		// Zooming out for 30 frames stops at MaxOrthographic.
		Input.SetAxis("Mouse ScrollWheel", 1f);
		FrameLoop.Run(30);
		Assert.Equal(PelvivioCamera.MaxOrthographic, cam.orthographicSize);
		Input.SetAxis("Mouse ScrollWheel", 0f);

		// A camera enabled later is active until it is disabled again.
		Camera ui = AddCamera("ui_camera", Vector3.zero, 0);
		ui.gameObject.AddComponent<SimpleCamera>();
		ui.gameObject.SetActive(true);
		// The later camera becomes active at once and hands back to the brawl camera when it is
		// disabled.
		Assert.Same(ui, PelvivioCamera.ActiveCamera);
		ui.gameObject.SetActive(false);
		Assert.Same(cam, PelvivioCamera.ActiveCamera);

		// A shake jitters the camera for about 20 frames.
		GameObject shaken = new GameObject("shaken");
		shaken.AddComponent<CameraShake>();
		// One frame lets the shake component start before the message arrives.
		FrameLoop.Step();
		Messaging.SendMessage("ShakeCamera");
		FrameLoop.Step();
		Assert.NotEqual(Vector3.zero, shaken.transform.position);
		FrameLoop.Run(20);
		// Twenty frames later the jitter has stopped: the position no longer changes and is within
		// 0.05 of the origin.
		Vector3 rest = shaken.transform.position;
		FrameLoop.Run(3);
		Assert.Equal(rest, shaken.transform.position);
		Assert.True(rest.magnitude < 0.05f);
	}

	static float Volume(string clip)
	{
		AudioSource source = Channel(clip);
		// -1 marks a clip that is missing or not playing, so a channel at volume 0 (muted, or at
		// the start of a fade) can be told apart from one that has stopped.
		return source != null && source.isPlaying ? source.volume : -1f;
	}

	[Fact]
	public void AudioCrossfadesTheMusicAndAmbienceOfEachState()
	{
		Boot();
		AddAudio();
		// The map music starts at volume 0 on the Music group and fades up to about 0.75 within 20
		// frames.
		Messaging.SendMessage("EnterMapState");
		AudioSource map = Channel("1percenters_config_screen_128_looped");
		Assert.True(map.loop);
		Assert.Equal("Music", map.outputAudioMixerGroup.name);
		Assert.Equal(0f, map.volume);
		FrameLoop.Run(20);
		Assert.InRange(map.volume, 0.7f, 0.75f);

		// Each brawl scene has its own music and ambience; the map music fades out and stops.
		Player.CurrentLevel = Configure.Levels[3];
		Messaging.SendMessage("EnterBrawlState");
		// Fifteen frames into the brawl the map music is fading out; by 35 frames it has stopped
		// and the diner's music is up.
		FrameLoop.Run(15);
		Assert.InRange(Volume("1percenters_config_screen_128_looped"), 0.3f, 0.45f);
		FrameLoop.Run(20);
		Assert.Equal(-1f, Volume("1percenters_config_screen_128_looped"));
		Assert.InRange(Volume("1percenters_diner_2_128_looped"), 0.7f, 0.75f);
		Assert.Equal("Backgrounds", Channel("diner_background_128").outputAudioMixerGroup.name);
		Player.CurrentLevel = Configure.Levels[4];
		Messaging.SendMessage("EnterBrawlState");
		// Each new set starts at 0 as soon as the message is handled, then fades in from there.
		Assert.Equal(0f, Volume("1percenters_boss_music_128_looped"));
		Assert.Equal(0f, Volume("warehouse_background_looped_128"));
		Player.CurrentLevel = Configure.Levels[-1];
		Messaging.SendMessage("EnterBrawlState");
		Assert.Equal(0f, Volume("tutorial_prison_music_loop_128"));
		Assert.Equal(0f, Volume("bar_background_128"));
		FrameLoop.Run(40);
		// The diner set, still fading out when the tutorial's set came, is stopped then.
		Assert.Equal(-1f, Volume("1percenters_diner_2_128_looped"));

		// A won brawl plays its jingle and ducks the music to 0.3 at 0.5 a second.
		Messaging.SendMessage("BrawlEnd", new { victory = true });
		Assert.True(Volume("1percent_gui_bar_victory_musical_chains") > 0f);
		// Ducking the music's 0.75 at 0.5 a second for 21 frames (0.7 s) leaves 1 - 0.35 = 0.65 of
		// it. The 22 frames after that (1.43 s in all) pass the 1.4 s needed to reach 0.3.
		FrameLoop.Run(21);
		Assert.InRange(Volume("tutorial_prison_music_loop_128"), 0.75f * 0.64f, 0.75f * 0.66f);
		FrameLoop.Run(22);
		Assert.Equal(0.75f * 0.3f, Volume("tutorial_prison_music_loop_128"), 4);
		// The next brawl brings the music back up.
		Player.CurrentLevel = Configure.Levels[3];
		Messaging.SendMessage("EnterBrawlState");
		// 45 frames bring the diner music back up from its ducked level.
		FrameLoop.Run(45);
		Assert.InRange(Volume("1percenters_diner_2_128_looped"), 0.7f, 0.75f);

		// The config screen schedules a map one-shot 5 to 15 seconds in, which the map state stops.
		Messaging.SendMessage("EnterConfigState");
		// The one-shot starts 5 to 15 seconds in, so the wait is 15 seconds of frames at 30 a
		// second, plus 10 spare.
		Assert.True(FrameLoop.RunUntil(() => Volume("map_oneshot") > 0f, 15 * 30 + 10));
		Messaging.SendMessage("EnterMapState");
		// The map state stops the one-shot within a frame.
		FrameLoop.Step();
		Assert.Equal(-1f, Volume("map_oneshot"));
		// The map's music is the config screen's too, and it plays on when their fade is over.
		FrameLoop.Run(30);
		Assert.Equal(new[] { "1percenters_config_screen_128_looped" }, Channels());
	}

	[Fact]
	public void AudioPlaysTheCueOfEachGameMessage()
	{
		AudioController audio = AddAudio();
		// Four messages give four cues, in the channel order that Channels reads.
		Messaging.SendMessage("OnTurnChange", new { player = 1 });
		Messaging.SendMessage("ShowGuide", new { visible = 0 });
		Messaging.SendMessage("on_ui_event", new { UIEvent = "bar_show_grid" });
		Messaging.SendMessage("OnCommitTurn", new { player = 1 });
		Assert.Equal(new[] { "1percent_bar_opponents_turn", "1percent_bar_exit_quick_guide", "1percent_bar_show_grid",
			"1percent_bar_show_mess_end_turn" }, Channels());

		// Walk cues loop under the unit's name (variants share the base cue, at its volume trim) and pause with
		// the game.
		Messaging.SendMessage("CharacterAnimation", new { animation = "jester_thug_walk" });
		Messaging.SendMessage("CharacterAnimation", new { animation = "jester_thug_walk" });
		Messaging.SendMessage("CharacterAnimation", new { animation = "knuckles2_walk" });
		Assert.True(Channel("thug_walk").loop);
		Assert.Equal(0.75f, Volume("knuckles_walk"));
		// Pausing stops the walk loops; unpausing brings thug_walk back at full volume.
		Messaging.SendMessage("GamePaused");
		Assert.Equal(-1f, Volume("thug_walk"));
		Messaging.SendMessage("GameUnPaused");
		Assert.Equal(1f, Volume("thug_walk"));
		// Stopping by the variant's name stops the shared base cue.
		audio.stopWalkLoop("jester_thug_walk");
		Assert.Equal(-1f, Volume("thug_walk"));

		// Muting sets the loop's volume to 0 without stopping it; play_audio then sets it to 1.
		Messaging.SendMessage("mute_audio");
		Assert.Equal(0f, Volume("knuckles_walk"));
		Messaging.SendMessage("play_audio");
		Assert.Equal(1f, Volume("knuckles_walk"));

		// A modal muffles the music and ambience until it closes.
		ModalActive.State = true;
		float lowpass;
		// While a modal is up, the mixer's background low-pass drops to 3000.
		audio.MainMixer.GetFloat("BackgroundLowpass", out lowpass);
		Assert.Equal(3000f, lowpass);
		ModalActive.State = false;
		Assert.Equal(22000f, audio.GetMusicLowpassFilter());

		// The next scene's controller keeps the audio when the older one goes.
		AudioController next = AddAudio();
		// Destroy takes effect at the end of the frame, so the step lets the older controller go
		// before the next modal is raised.
		UnityEngine.Object.Destroy(audio.gameObject);
		FrameLoop.Step();
		ModalActive.State = true;
		Assert.Equal(3000f, next.GetMusicLowpassFilter());
		ModalActive.State = false;
	}

	[Fact]
	public void SoundChannelsPickVariantsKeepUniqueSoundsSingleAndRunOut()
	{
		// Five empty clip files go into a Resources folder under the data path; SoundPlayer finds
		// them once the resource root points there.
		string resources = Path.Combine(DataPath, "Resources");
		Directory.CreateDirectory(Path.Combine(resources, "sounds/general"));
		foreach (string clip in new[] { "punch", "punch_vari1", "punch_vari2", "alarm", "variety_show" })
		{
			File.WriteAllBytes(Path.Combine(resources, "sounds/general", clip + ".wav"), new byte[0]);
		}
		string shipped = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
		Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", resources);
		try
		{
			AddAudio();
			HashSet<string> played = new HashSet<string>();
			for (int i = 0; i < 30; i++)
			{
				// Play is called in upper case and still finds punch. Over 30 plays it returns
				// each of the three punch clips, and never alarm or variety_show.
				played.Add(SoundPlayer.Play("PUNCH").name);
				FrameLoop.Step();
			}
			Assert.Equal(new HashSet<string> { "punch", "punch_vari1", "punch_vari2" }, played);
			// A name with no clip reports as not playing.
			Assert.False(SoundPlayer.IsPlaying("kick"));

			// A sound stopped early does not free its channel again later, under the alarm that took it over.
			SoundPlayer.Stop(SoundPlayer.Play("punch"));
			SoundPlayer.Play("alarm", SoundLoopType.LoopedUnique);
			// The second LoopedUnique play of alarm takes no new channel, and the early-stopped
			// punch no longer plays.
			SoundPlayer.Play("alarm", SoundLoopType.LoopedUnique);
			Assert.Equal(new[] { "alarm" }, Channels());
			FrameLoop.Step();
			// Looped alarms fill the other channels - 1 channels beside the unique one, and each
			// gets a channel.
			for (int i = 1; i < SoundPlayer.channels; i++)
			{
				Assert.NotNull(SoundPlayer.Play("alarm", SoundLoopType.Looped));
			}
			// With every channel busy, Play returns null.
			Assert.Null(SoundPlayer.Play("punch"));
		}
		finally
		{
			// The root is restored and unused assets are unloaded, so later tests do not find
			// these clips.
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", shipped);
			Resources.UnloadUnusedAssets();
		}
	}

	static GameObject Prompt(GameObject parent, string id, int interval, Action<MessagePromptRules> rules)
	{
		GameObject prompt = Go(id, parent);
		MessagePromptRules rule = prompt.AddComponent<MessagePromptRules>();
		rule.id = id;
		rule.intervalToActivate = interval;
		// The caller's rules are set on the component before the controller reads them.
		rules(rule);
		return prompt;
	}

	[Fact]
	public void PromptsShowOneTipWhoseRulesHoldAtMostEveryThirdStateChange()
	{
		Boot();
		AddAudio();
		GameObject root = new GameObject("prompts");
		root.SetActive(false);
		GameObject shared = Go("shared", root);
		Toggle optOut = Go("speech_bubble/tick_box", shared, typeof(Toggle)).GetComponent<Toggle>();
		// The cash tip is map-only, needs a cash collector to be available and has interval 3. The
		// hurt tip is brawl-only, needs at least one hurt crew member and has interval 0.
		GameObject cash = Prompt(root, "cash_full", 3, r => { r.onlyIfCashCollectorAvailable = true; r.onlyInMap = true; });
		GameObject hurt = Prompt(root, "crew_hurt", 0, r => { r.onlyWhenAtLeastXCrewAreHurt = 1; r.onlyInBrawl = true; });
		// The shared assets and the prompt list are set while the root is inactive, before the
		// controller wakes.
		MessagePromptController prompts = root.AddComponent<MessagePromptController>();
		prompts.m_sharedAssets = shared;
		prompts.m_messagePrompts = new List<GameObject> { cash, hurt };
		root.SetActive(true);

		// No generator is full and nobody is hurt: nothing shows.
		Messaging.SendMessage("EnterMapState");
		Assert.False(prompts.HasActivePrompt());
		Assert.False(shared.activeSelf);

		// Level 0's generator has been filling since long ago.
		((Dictionary<string, object>)Player.UserData["timer"])["0"] = "2015-01-01T00:00:00";
		// Ten damage to knuckles leaves a hurt crew member for the brawl tip later on.
		Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage("knuckles", 10));
		// From here the cash tip's rules hold: the first two map entries show nothing and the
		// third shows the tip.
		Messaging.SendMessage("EnterMapState");
		Messaging.SendMessage("EnterMapState");
		Assert.False(prompts.HasActivePrompt());
		Messaging.SendMessage("EnterMapState");
		// Only the cash tip shows, because the hurt tip is for brawls.
		Assert.True(cash.activeSelf && shared.activeSelf && !hurt.activeSelf);
		// Opening a tip plays the quick-guide cue.
		Assert.Contains("1percent_bar_enter_quick_guide", Channels());

		// Ticking the box opts out of that tip for good.
		optOut.isOn = true;
		prompts.OnCloseButtonPressed();
		Assert.False(cash.activeSelf || shared.activeSelf);
		// The opt-out is saved per tip id in MessagePromptController.dat.
		Dictionary<string, object> saved = PelvivioFileHelpers.LoadDictionaryFromDisk("MessagePromptController.dat", false);
		Assert.Equal(true, ((Dictionary<string, object>)saved["cash_full"])["optOut"]);

		Player.CurrentLevel = Configure.Levels[0];
		// The hurt tip also waits for the third brawl entry, although its own interval is 0.
		Messaging.SendMessage("EnterBrawlState");
		Messaging.SendMessage("EnterBrawlState");
		Assert.False(prompts.HasActivePrompt());
		Messaging.SendMessage("EnterBrawlState");
		// The cash tip, which is map-only and opted out, stays hidden.
		Assert.True(hurt.activeSelf && !cash.activeSelf);
	}

	[Fact]
	public void MapTutorialHoldsMapInputUntilAnyClickThenEnds()
	{
		Boot();
		AddAudio();
		Player.SetScore(0, 3);
		Player.CheckSetTriggerOnce("map_unlock_0");
		MapScene s = BuildMap();
		// Deselected so that a later selection can only come from a tap.
		s.Spawner.DeselectMarker();

		GameObject tutorial = new GameObject("map_tutorial");
		// Inactive while its states are added, so the state machine starts with both states.
		tutorial.SetActive(false);
		tutorial.AddComponent<TutorialStateMachine>();
		TutorialState click = Go("click_anywhere", tutorial).AddComponent<TutorialState>();
		click.ConditionToContinue = TutorialStateCondition.MapClickAnywhere;
		click.DelayAfterConditionMet = 0.5f;
		List<string> steps = new List<string>();
		click.OnExit.AddListener(() => steps.Add("click_anywhere done"));
		TutorialState last = Go("last", tutorial).AddComponent<TutorialState>();
		last.ConditionToContinue = TutorialStateCondition.ConfigClickAnywhere;
		last.OnEnter.AddListener(() => steps.Add("last"));
		tutorial.SetActive(true);
		FrameLoop.Step();

		// A tap on a marker only meets the step's condition; the map does not take it.
		Vector3 screen = s.Camera.GetComponent<Camera>().WorldToScreenPoint(s.Marker(0).transform.position);
		Input.SetMouse(screen, true);
		FrameLoop.Step();
		Input.SetMouse(screen, false);
		FrameLoop.Step();
		// The tap met the condition but selected no marker, and the 0.5 s delay has not passed
		// yet.
		Assert.Null(s.Spawner.GetSelectedMarkerGO());
		Assert.Empty(steps);
		// Fifteen frames are 0.5 s at 30 frames a second: the click step exits and the last step
		// enters.
		FrameLoop.Run(15);
		Assert.Equal(new[] { "click_anywhere done", "last" }, steps);

		// When the tutorial is over, taps reach the map again.
		UnityEngine.Object.Destroy(tutorial);
		// Destroy takes effect at the end of the frame; two frames later, taps reach the map
		// again.
		FrameLoop.Run(2);
		Input.SetMouse(screen, true);
		FrameLoop.Step();
		Input.SetMouse(screen, false);
		FrameLoop.Step();
		Assert.Same(s.Marker(0).gameObject, s.Spawner.GetSelectedMarkerGO());
	}

	[Fact]
	public void NarrationStartScreenAndSplashPlayTheirSoundsAndStates()
	{
		Boot();
		AddAudio();
		Listen("PoochTutorialStart", "DisableCrewSelection", "PoochTutorialEnd", "MapTutorialFinished", "EnableCrewSelection",
			"activate_intro_narrative", "activate_state_map", "OnEnterStartScreen");

		// The pooch talks over a brawl with its widgets hidden, and gives them back when it goes.
		GameObject widget = Go("brawl_ui/end_turn", null, typeof(UIHideable));
		bool pressed = false;
		Button start = Go("start_button", null, typeof(Button)).GetComponent<Button>();
		// The pooch presses its start button as soon as it wakes, as the next assertion shows.
		start.onClick.AddListener(() => pressed = true);
		GameObject pooch = new GameObject("pooch");
		pooch.SetActive(false);
		PoochTutorials talk = pooch.AddComponent<PoochTutorials>();
		talk.m_StartTalk = PoochTutorials.PoochStartTalk.HappyLoop;
		talk.m_button_to_click_on_start = start;
		talk.m_avametrics_tracking_name = "Pooch Intro";
		pooch.SetActive(true);
		Assert.True(pressed);
		Assert.False(widget.activeSelf);
		Assert.True(Channel("pooch_tutorial_happy_loop").loop);
		FrameLoop.Run(2);
		UnityEngine.Object.Destroy(pooch);
		FrameLoop.Step();
		Assert.True(widget.activeSelf);
		Assert.Equal(-1f, Volume("pooch_tutorial_happy_loop"));
		Assert.Equal(new[] { "PoochTutorialStart", "DisableCrewSelection", "PoochTutorialEnd", "MapTutorialFinished",
			"EnableCrewSelection" }, m_Sent);
		// The step posted for the tracking name "Pooch Intro" is recorded as step_name
		// "pooch_intro".
		Assert.True(RunUntilServed(() => Server.MetricPosts.Exists(post => post.Metric.Contains("trackTutorialStep")
			&& Equals(post.Params["step_name"], "pooch_intro"))));
		m_Sent.Clear();

		// The intro narrative plays on the first start only, and the narrator stops when it ends.
		SplashSounds splash = new GameObject("splash").AddComponent<SplashSounds>();
		// The first press starts the intro narrative; the second goes straight to the map.
		splash.OnPressStart();
		splash.OnPressStart();
		Assert.Equal(new[] { "activate_intro_narrative", "activate_state_map" }, m_Sent);
		IntroNarrative narrative = splash.gameObject.AddComponent<IntroNarrative>();
		narrative.OnNarrativeStart();
		// The narrator plays at full volume and stops when the narrative ends.
		Assert.Equal(1f, Volume("intro_narrative"));
		narrative.OnNarrativeEnd();
		Assert.Equal(-1f, Volume("intro_narrative"));
		m_Sent.Clear();

		// The studio intro gives way to the start screen, and its music, at a touch after 0.2 s.
		GameObject screen = new GameObject("screen");
		screen.SetActive(false);
		PelvivioScreenSounds sounds = screen.AddComponent<PelvivioScreenSounds>();
		sounds.m_PelvivioIntro = new GameObject("intro");
		sounds.m_StartScene = new GameObject("start_scene");
		screen.SetActive(true);
		FrameLoop.Step();
		// On the first frame the studio intro is up, with start_screen_p1 at full volume, and the
		// start scene is hidden.
		Assert.False(sounds.m_StartScene.activeSelf);
		Assert.Equal(1f, Volume("start_screen_p1"));
		// With a touch held down, three frames (0.1 s) still show the intro. Five more frames
		// (about 0.27 s in all) pass 0.2 s and bring the start scene with its looping second part.
		Input.SetMouse(Vector3.zero, true);
		FrameLoop.Run(3);
		Assert.True(sounds.m_PelvivioIntro.activeSelf);
		FrameLoop.Run(5);
		Assert.True(sounds.m_StartScene.activeSelf && !sounds.m_PelvivioIntro.activeSelf);
		Assert.Equal(new[] { "OnEnterStartScreen" }, m_Sent);
		Assert.True(Channel("start_screen_p2").loop);

		// Victory stars sound from the animation's events.
		new GameObject("stars").AddComponent<VictoryStarSound>().gameObject.SendMessage("PlayStar3");
		Assert.Equal(1f, Volume("1percent_level_stars_03"));
	}

	[Fact]
	public void ModalSlidesTheHudAwayAndBlocksItsButtonsUntilItCloses()
	{
		AddAudio();
		Camera cam = AddCamera("ui_camera", new Vector3(0, 0, -10), 0);
		cam.gameObject.AddComponent<SimpleCamera>();
		cam.gameObject.SetActive(true);
		GameObject hud = new GameObject("hud");
		hud.transform.position = new Vector3(100, 50, 0);
		hud.AddComponent<UIHideable>();
		Button button = Go("hud/end_turn", null, typeof(Button), typeof(DisableInteractionOnModalActive)).GetComponent<Button>();
		GameObject target = new GameObject("unit");
		target.transform.position = new Vector3(1, 2, 0);
		OverlayLockToTarget overlay = new GameObject("health_bar").AddComponent<OverlayLockToTarget>();
		overlay.SetTarget(target.transform);
		MovingMenu menu = new GameObject("unit_menu").AddComponent<MovingMenu>();
		menu.Cam = cam;
		menu.BoxToFollow = target;
		FrameLoop.Step();
		Vector3 onTarget = cam.WorldToScreenPoint(target.transform.position);
		// After one frame the HUD sits at its hidden place, 1500 above its rest at (100, 50); ten
		// frames bring it back down.
		Assert.Equal(new Vector3(100, 1550, 0), hud.transform.position);
		FrameLoop.Run(10);
		Assert.Equal(new Vector3(100, 50, 0), hud.transform.position);
		// The health bar and the unit menu both sit on the unit's screen point as the UI camera
		// sees it.
		Assert.Equal(onTarget, overlay.transform.position);
		Assert.Equal(onTarget, menu.transform.position);

		GameObject modal = new GameObject("shop");
		modal.AddComponent<ModalActive>();
		// Adding the modal raises State at once.
		Assert.True(ModalActive.State);
		FrameLoop.Run(5);
		// Halfway through the slide the HUD is between 600 and 1000; after ten frames it is hidden
		// 1500 above its rest.
		Assert.InRange(hud.transform.position.y, 600f, 1000f);
		FrameLoop.Run(5);
		Assert.Equal(new Vector3(100, 1550, 0), hud.transform.position);
		Assert.False(button.interactable);
		// The health bar is parked off screen at -5000 on each axis.
		Assert.Equal(new Vector3(-5000, -5000, -5000), overlay.transform.position);
		// The modal also muffles the music through the controller that AddAudio made.
		Assert.Equal(3000f, AudioController.ACInstance.GetMusicLowpassFilter());

		// The health bars may stay over a modal.
		Messaging.SendMessage("HealthBarModalOverrideEnabled");
		FrameLoop.Step();
		Assert.Equal(onTarget, overlay.transform.position);

		UnityEngine.Object.Destroy(modal);
		// Eleven frames after the modal is destroyed, State is false and the slide, the buttons
		// and the muffling are all undone.
		FrameLoop.Run(11);
		Assert.False(ModalActive.State);
		Assert.Equal(new Vector3(100, 50, 0), hud.transform.position);
		Assert.True(button.interactable);
		Assert.Equal(22000f, AudioController.ACInstance.GetMusicLowpassFilter());
	}

	[Fact]
	public void CountersRunToTheirTargetAndGrowOnlyCountersWrapAround()
	{
		GameObject bar = new GameObject("xp_bar");
		bar.SetActive(false);
		Slider slider = bar.AddComponent<Slider>();
		UpdateSlider counter = bar.AddComponent<UpdateSlider>();
		counter._event = "xp_changed";
		// One second per change, so 15 frames are half of it at 30 frames a second.
		counter._updateTime = 1f;
		counter.m_OnlyGrow = true;
		bar.SetActive(true);

		// From 0 to 0.6: halfway at 0.3 after 15 frames, done after 31.
		Messaging.SendMessage("xp_changed", new { value = 60, max = 100 });
		FrameLoop.Run(15);
		Assert.Equal(0.3f, slider.value, 2);
		FrameLoop.Run(16);
		Assert.Equal(0.6f, slider.value);

		// Going down, the bar fills up to the old maximum, then counts from zero to the new value.
		Messaging.SendMessage("xp_changed", new { value = 20, max = 100 });
		FrameLoop.Run(15);
		Assert.Equal(0.8f, slider.value, 2);
		FrameLoop.Run(16);
		Assert.InRange(slider.value, 0f, 0.05f);
		FrameLoop.Run(31);
		Assert.Equal(0.2f, slider.value);

		// Thousands are grouped with commas.
		Assert.Equal("1,234,567", new CurrencyValue(1234567).ToString());
	}

	[Fact]
	public void ScreensAndButtonsFollowTheirMessagesAndTouches()
	{
		AddAudio();
		Listen("GamePaused", "GameUnPaused", "activate_state_map", "activate_state_brawl3d", "show_shop");

		GameObject settings = new GameObject("settings");
		// Adding SettingsScreen hides its object, and each ShowSettings toggles it.
		settings.AddComponent<SettingsScreen>();
		Assert.False(settings.activeSelf);
		Messaging.SendMessage("ShowSettings");
		Assert.True(settings.activeSelf);
		Messaging.SendMessage("ShowSettings");
		Assert.False(settings.activeSelf);

		GameObject pause = new GameObject("pause");
		pause.SetActive(false);
		PauseMenu menu = pause.AddComponent<PauseMenu>();
		// Enabling the pause menu stops time and sends GamePaused.
		pause.SetActive(true);
		Assert.Equal(0f, Time.timeScale);
		// Quit sends the map activation and restart sends the brawl activation; disabling the menu
		// restores the time scale and sends GameUnPaused.
		menu.OnPressQuit();
		menu.OnPressRestart();
		pause.SetActive(false);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(new[] { "GamePaused", "activate_state_map", "activate_state_brawl3d", "GameUnPaused" }, m_Sent);

		new GameObject("unlock").AddComponent<UnlockScreen>();
		// The unlock screen plays its jingle at full volume as it is added.
		Assert.Equal(1f, Volume("1percenters_unlock_jingle"));

		// A button clicked by a named message (once), one clicked by the first touch, and a list of messages.
		int clicks = 0;
		Button next = new GameObject("next").AddComponent<Button>();
		next.onClick.AddListener(() => clicks++);
		ClickButtonOnEvent onEvent = next.gameObject.AddComponent<ClickButtonOnEvent>();
		onEvent.m_event = "tutorial_next";
		onEvent.m_button = next;
		onEvent.m_trigger_once = true;
		ClickButtonOnAnyClick onTouch = new GameObject("skip").AddComponent<ClickButtonOnAnyClick>();
		onTouch.m_button = next;
		// One frame lets both components start.
		FrameLoop.Step();
		Messaging.SendMessage("tutorial_next");
		Messaging.SendMessage("tutorial_next");
		// m_trigger_once lets only the first of the two messages click the button.
		Assert.Equal(1, clicks);
		Input.SetMouse(Vector3.zero, true);
		FrameLoop.Run(3);
		// The first touch clicks the button again, and the touch component disables itself
		// afterwards.
		Assert.Equal(2, clicks);
		Assert.False(onTouch.enabled);

		Text build = new GameObject("build").AddComponent<Text>();
		// BuildNumber writes its stamp into the Text as it is added.
		build.gameObject.AddComponent<BuildNumber>();
		Assert.Equal("built: 2015-05-25T16:45:55", build.text);
		// PenetrableImage refuses the raycast, so taps pass through it.
		Assert.False(new GameObject("overlay").AddComponent<PenetrableImage>().Raycast(Vector2.zero, null));

		SendGameMessage send = new GameObject("close_button").AddComponent<SendGameMessage>();
		// _message holds two space-separated messages, sent in order; local::close is sent under
		// the button's own namespaced name.
		send._message = "local::close show_shop";
		Listen(send.gameObject.CreateNamespacedMessage("local::close"));
		m_Sent.Clear();
		send.Send();
		Assert.Equal(new[] { send.gameObject.CreateNamespacedMessage("local::close"), "show_shop" }, m_Sent);
	}

	[Fact]
	public void GuiAndItemTogglesShowWhatTheStateAllows()
	{
		Boot();
		// The gui scene registers as it loads; a full-screen menu hides it while it is shown.
		GameObject gui = new GameObject("gui");
		gui.AddComponent<LevelLoader>();
		GameObject menu = new GameObject("inventory_menu");
		menu.SetActive(false);
		menu.AddComponent<GuiToggle>();
		// Enabling the full-screen menu hides the gui, and disabling it shows the gui again.
		menu.SetActive(true);
		Assert.False(gui.activeSelf);
		menu.SetActive(false);
		Assert.True(gui.activeSelf);

		// Shown while an item is owned (the shipped user has three small health packs).
		GameObject small = new GameObject("use_small");
		small.AddComponent<GUIToggleOnInventoryItem>().ItemId = "health_small";
		GameObject large = new GameObject("buy_large");
		large.AddComponent<GUIToggleOnInventoryItem>().ItemId = "health_large";
		GameObject none = new GameObject("none_large");
		GUIToggleOnInventoryItem missing = none.AddComponent<GUIToggleOnInventoryItem>();
		missing.ItemId = "health_large";
		// This toggle is inverted: it shows while no large pack is owned.
		missing.ActivateWhenItemExists = false;
		FrameLoop.Step();
		Assert.True(small.activeSelf);
		Assert.False(large.activeSelf);
		Assert.True(none.activeSelf);

		// Used up, the small packs' toggle hides; bought again, it shows.
		Player.ApplyUserUpdateAction(new UserModelActions.UseItem("health_small", 3));
		// One frame lets the toggles see the changed inventory.
		FrameLoop.Step();
		Assert.False(small.activeSelf);
		// Buying the small pack brings its toggle back.
		Player.BuyProduct(Configure.Products["health_small"]);
		FrameLoop.Step();
		Assert.True(small.activeSelf);
	}

	/// <summary>
	/// Builds an ActivateOnLoad, inactive, with the rules applied before it wakes. It then runs one
	/// frame and returns the object the component controls, so the caller can read activeSelf.
	/// </summary>
	static GameObject Activated(Action<ActivateOnLoad> rules)
	{
		GameObject target = new GameObject("hint");
		GameObject holder = new GameObject("activate_on_load");
		holder.SetActive(false);
		ActivateOnLoad activate = holder.AddComponent<ActivateOnLoad>();
		activate.m_object_to_activate = target;
		rules(activate);
		holder.SetActive(true);
		FrameLoop.Step();
		return target;
	}

	[Fact]
	public void ActivateOnLoadFollowsTheLevelRules()
	{
		Boot();
		Player.SetScore(0, 3);
		Player.SetScore(1, 2);
		Player.CurrentLevel = Configure.Levels[2];

		// Level 2 is the current level.
		Assert.True(Activated(a => a.m_check_level_number = 2).activeSelf);
		// The avoid list names level 2.
		Assert.False(Activated(a => { a.m_check_level_number = 2; a.m_avoid_levels = "1 2"; }).activeSelf);
		// The current level is compared against the check level: 2 is less than 3 and not greater.
		Assert.True(Activated(a => { a.m_check_level_number = 3; a.m_level_number_compare_to_current = ActivateOnLoad.compare_operators.less_than; }).activeSelf);
		Assert.False(Activated(a => { a.m_check_level_number = 3; a.m_level_number_compare_to_current = ActivateOnLoad.compare_operators.greater_than; }).activeSelf);
		// With levels 0 and 1 scored, the max-level rule holds for level 2 and not for level 1.
		Assert.True(Activated(a => { a.m_check_level_number = 2; a.m_only_when_check_level_is_max_level = true; a.m_level_number_compare_to_current = ActivateOnLoad.compare_operators.greater_than; }).activeSelf);
		Assert.False(Activated(a => { a.m_check_level_number = 1; a.m_only_when_check_level_is_max_level = true; }).activeSelf);
		// A trigger-once key lets the object show the first time only.
		Assert.True(Activated(a => a.m_trigger_once_key = "shop_hint").activeSelf);
		Assert.False(Activated(a => a.m_trigger_once_key = "shop_hint").activeSelf);

		// Evaluated when the brawl preview ends, swapping in the object for the one to hide.
		GameObject old = new GameObject("old_hint");
		// Evaluated only when the brawl preview ends: the test hides the hint here, and the exit
		// message shows it and hides the old hint.
		GameObject later = Activated(a => { a.m_evaluate_after_brawl_preview = true; a.m_optional_object_to_deactivate = old; });
		later.SetActive(false);
		Messaging.SendMessage("OnBrawlPreviewExit");
		Assert.True(later.activeSelf);
		Assert.False(old.activeSelf);
	}

	[Fact]
	public void VisualBehavioursAnimateAttachAndDressTheirObjects()
	{
		// Gear goes onto the bone of the slot it names, where the slot sits.
		GameObject character = new GameObject("knuckles");
		character.SetActive(false);
		character.AddComponent<Animator>();
		PelvivioMecanimAnimator animator = character.AddComponent<PelvivioMecanimAnimator>();
		GameObject bone = Go("hips/hand_R", character);
		// The bone sits at (1, 1, 0) turned 90 degrees, with the slot half a unit above it.
		bone.transform.position = new Vector3(1, 1, 0);
		bone.transform.rotation = Quaternion.Euler(0, 90, 0);
		GameObject slot = Go("weapon_slot", character);
		slot.transform.position = new Vector3(1, 1.5f, 0);
		BoneAttachment attachment = slot.AddComponent<BoneAttachment>();
		attachment.m_AttachToAnimator = animator;
		attachment.m_AttachBone = "hand_R";
		character.SetActive(true);
		GameObject gear = new GameObject("brass_knuckles");
		gear.SetActive(false);
		BoneAttachmentSpecification spec = gear.AddComponent<BoneAttachmentSpecification>();
		// Slot names are separated by spaces; weapon_slot matches the character's slot.
		spec.m_ValidAttachmentPoints = "shield_slot weapon_slot";
		spec.m_Attachment = new GameObject("brass_knuckles_mesh");
		gear.SetActive(true);
		BoneAttachment.ShowAttachment(character, gear);
		Transform worn = bone.transform.Find("brass_knuckles_mesh(Clone)");
		// The clone of the worn mesh hangs under the bone but sits at the slot's world position.
		Assert.True((worn.position - slot.transform.position).magnitude < 1e-4f);
		// Put on again, it takes the old one's place.
		BoneAttachment.ShowAttachment(character, gear);
		// Destroy takes effect at the end of the frame; after it, the bone holds only the new
		// clone.
		FrameLoop.Step();
		Assert.Equal(1, bone.transform.childCount);

		// Animation events reach the handler's subscribers.
		List<string> events = new List<string>();
		animator.EventHandler.OnAnimationEvent += (handler, name, args) => events.Add(name + args.Int);
		// The event's string and int reach the subscriber as "hit" and 2.
		character.SendMessage("_OnAnimationEvent", new AnimationEvent { stringParameter = "hit", intParameter = 2 });
		Assert.Equal(new[] { "hit2" }, events);

		// A random part skinned to the wearer's own bones, matched by name.
		GameObject hair = new GameObject("hair01");
		SkinnedMeshRenderer skin = Go("hair01_MSH", hair).AddComponent<SkinnedMeshRenderer>();
		skin.rootBone = Go("hips", hair).transform;
		skin.bones = new[] { skin.rootBone, Go("hips/head", hair).transform };
		GameObject thug = new GameObject("thug");
		thug.SetActive(false);
		Transform skeleton = Go("skeleton/hips/head", thug).transform.parent.parent;
		attachmentSlots slots = thug.AddComponent<attachmentSlots>();
		slots.m_AttachPoint = skeleton.gameObject;
		slots.m_MeshObjectList = new[] { hair };
		thug.SetActive(true);
		SkinnedMeshRenderer worn2 = skeleton.Find("hair01_MSH(Clone)").GetComponent<SkinnedMeshRenderer>();
		// The clone's second bone is the thug's own head, matched by name, not the hair's head.
		Assert.Same(skeleton.Find("hips/head"), worn2.bones[1]);

		// Random looks: one of the two hats, a tint from the list, shades in steps, an idle variant.
		GameObject guard = new GameObject("prison_guard");
		guard.SetActive(false);
		Go("prison_guard_hat01_MSH", guard);
		Go("prison_guard_hat02_MSH", guard);
		guard.AddComponent<random_hat>();
		guard.SetActive(true);
		// Exactly one of the two hats is shown.
		Assert.NotEqual(guard.transform.Find("prison_guard_hat01_MSH").gameObject.activeSelf, guard.transform.Find("prison_guard_hat02_MSH").gameObject.activeSelf);
		GameObject jacket = new GameObject("jacket");
		jacket.SetActive(false);
		Renderer cloth = jacket.AddComponent<MeshRenderer>();
		jacket.AddComponent<RandomColorList>().tintList = new[] { Color.red, Color.blue };
		jacket.SetActive(true);
		Assert.Contains(cloth.material.color, new[] { Color.red, Color.blue });
		Renderer shaded = new GameObject("shaded").AddComponent<MeshRenderer>();
		shaded.gameObject.AddComponent<LimitedRandomizeColor>();
		foreach (float channel in new[] { shaded.material.color.r, shaded.material.color.g, shaded.material.color.b })
		{
			// Each colour channel is one of the allowed steps.
			Assert.Contains(channel, new[] { 0f, 0.33f, 0.5f, 1f });
		}
		Animator idle = new GameObject("thug_idle").AddComponent<Animator>();
		// Preset out of range, so the check below shows that random_idle wrote its own value.
		idle.SetInteger("random", -1);
		idle.gameObject.AddComponent<random_idle>();
		FrameLoop.Run(2);
		Assert.InRange(idle.GetInteger("random"), 0, 99);

		// Floating, bobbing and spinning decorations; a colour pulse.
		GameObject icon = new GameObject("map_icon");
		icon.AddComponent<mapIconFloating>();
		GameObject bob = new GameObject("bob");
		SinusMovement sinus = bob.AddComponent<SinusMovement>();
		sinus.m_axis = SinusMovement.Axis.y;
		GameObject spin = new GameObject("spin");
		spin.AddComponent<CFX_AutoRotateSolrenia>().rotation = new Vector3(0, 90, 0);
		Image glow = new GameObject("glow").AddComponent<Image>();
		glow.color = Color.black;
		ImageColorPulse pulse = glow.gameObject.AddComponent<ImageColorPulse>();
		pulse.m_TargetImage = glow;
		FrameLoop.Step();
		pulse.SetPulseEnabled(true);
		// Thirty frames in all, one second at 30 a second, so the spin of 90 degrees a second has
		// turned 90.
		FrameLoop.Run(29);
		Assert.InRange(icon.transform.localPosition.z, 0.355f, 0.445f);
		Assert.InRange(bob.transform.localPosition.y, 0f, 1f);
		Assert.Equal(90f, spin.transform.rotation.eulerAngles.y, 0);
		Assert.NotEqual(Color.black, glow.color);

		// A line strip two thicknesses wide, a line through the map objectives, a short-lived effect.
		GameObject strip = new GameObject("strip");
		strip.SetActive(false);
		PelvivioLineRenderer line = strip.AddComponent<PelvivioLineRenderer>();
		line.m_LinePoints = new[] { Vector3.zero, Vector3.forward, new Vector3(0, 0, 2) };
		strip.SetActive(true);
		// One on an object that already holds a mesh filter fills that one.
		PelvivioLineRenderer saved = Go("saved_strip", null, typeof(MeshFilter)).AddComponent<PelvivioLineRenderer>();
		saved.m_LinePoints = line.m_LinePoints;
		FrameLoop.Step();
		Mesh mesh = strip.GetComponent<MeshFilter>().mesh;
		Assert.Equal(0.2f, (mesh.vertices[0] - mesh.vertices[1]).magnitude, 4);
		// Three points with two vertices each make six vertices, written into the MeshFilter the
		// object already had.
		Assert.Equal(6, saved.GetComponent<MeshFilter>().mesh.vertices.Length);
		GameObject path = new GameObject("Objectives");
		for (int i = 0; i < 3; i++)
		{
			// Objectives 0 to 2 sit at x = 0, 1 and 2; the line's third point is objective 2.
			Go("MapObjective" + i, path).transform.position = new Vector3(i, 0, 0);
		}
		path.AddComponent<drawTheLine>();
		GameObject smoke = new GameObject("smoke");
		// Half a second to live. The 18 frames up to the check below last 0.6 s, so the smoke is
		// gone by then.
		smoke.AddComponent<pendingDestruction>().timeToLive = 0.5f;
		// A speed trail shows while its body moves at least 0.1 a frame.
		GameObject runner = new GameObject("runner");
		runner.AddComponent<Rigidbody>();
		Renderer trail = runner.AddComponent<MeshRenderer>();
		runner.AddComponent<FX_Velocibility>();
		FrameLoop.Step();
		// Moving 0.2 in one frame is over the 0.1 threshold, so the trail shows; standing still on
		// the next frame hides it.
		runner.transform.position += Vector3.forward * 0.2f;
		FrameLoop.Step();
		Assert.True(trail.enabled);
		FrameLoop.Step();
		Assert.False(trail.enabled);
		Assert.Equal(new Vector3(2, 0, 0), path.GetComponent<LineRenderer>().GetPosition(2));
		FrameLoop.Run(15);
		Assert.True(smoke == null);

		// Texture tiling.
		Renderer floor = new GameObject("floor").AddComponent<MeshRenderer>();
		floor.gameObject.AddComponent<uvScaleOffset>().scaleX = 4f;
		FrameLoop.Step();
		// Only scaleX was set, so the vertical tiling stays at 1.
		Assert.Equal(new Vector2(4, 1), floor.material.GetTextureScale("_MainTex"));

		// The frame-rate counter, and the editor tool that strips animators.
		GUIText fps = new GameObject("benchmark").AddComponent<GUIText>();
		Benchmark benchmark = fps.gameObject.AddComponent<Benchmark>();
		benchmark._chars = new GameObject[0];
		GameObject stripped = new GameObject("stripped");
		Go("rig", stripped, typeof(Animator));
		stripped.AddComponent<RemoveAnimators>();
		FrameLoop.Run(16);
		// The counter reads 30.00 at the loop's 30 frames a second.
		Assert.Equal("30.00", fps.text);
		// RemoveAnimators has stripped the Animator from the child rig.
		Assert.Null(stripped.GetComponentInChildren<Animator>());
	}

	[Fact]
	public void PidControllerAndOrderedDictionaryComputeTheirValues()
	{
		// Proportional, integral over the recent samples, and derivative of the error.
		PelvivioPIDController<float> pid = new PelvivioPIDController<float>(new PelvivioPIDCalculatorFloat(), 2f, 1f, 0.5f, 4);
		// Error 4 over 0.5 s gives proportional 8, integral 4 × 0.5 = 2, and derivative 4 / 0.5 =
		// 8 at gain 0.5.
		pid.Update(10f, 6f, 0.5f);
		Assert.Equal(2f * 4f + 1f * 2f + 0.5f * 8f, pid.GetOutput());
		// Error 2: the integral adds 1 and reaches 3, and the error fell by 2 in 0.5 s, a
		// derivative of -4.
		pid.Update(10f, 8f, 0.5f);
		Assert.Equal(2f * 2f + 1f * 3f + 0.5f * -4f, pid.GetOutput());
		for (int i = 0; i < 4; i++)
		{
			pid.Update(10f, 8f, 0.5f);
		}
		// After four more equal samples the window holds four samples of 1 each, an integral of 4.
		// The error no longer changes, so the derivative term drops out.
		Assert.Equal(2f * 2f + 1f * 4f, pid.GetOutput());
		// Clear forgets the earlier samples.
		pid.Clear();
		pid.Update(10f, 8f, 0.5f);
		// After Clear, the integral is the single new sample, and the derivative counts from an
		// error of 0: 2 / 0.5 = 4.
		Assert.Equal(2f * 2f + 1f * 1f + 0.5f * 4f, pid.GetOutput());

		PelvivioOrderedDictionary<string, int> ordered = new PelvivioOrderedDictionary<string, int>();
		ordered["b"] = 1;
		ordered.Add("a", 2);
		// Overwriting keeps b in its first place.
		ordered["b"] = 3;
		Assert.Equal(new[] { "b", "a" }, new List<KeyValuePair<string, int>>(ordered).ConvertAll(pair => pair.Key));
		Assert.Equal(3, ordered["b"]);
		// A missing key reads as the default 0.
		Assert.Equal(0, ordered["c"]);
		// Added to while it is walked.
		foreach (KeyValuePair<string, int> pair in ordered)
		{
			ordered[pair.Key + pair.Key] = pair.Value;
		}
		// The walk covers only the keys present when it began; had it reached bb, it would have
		// added bbbb.
		Assert.Equal(new[] { "b", "a", "bb", "aa" }, new List<KeyValuePair<string, int>>(ordered).ConvertAll(pair => pair.Key));
	}

	[Fact]
	public void EnvelopeOfAFullGeneratorCollectsItsCashThenCountsDown()
	{
		Boot();
		AddAudio();
		Player.SetScore(0, 3);
		Player.CheckSetTriggerOnce("map_unlock_0");
		// Level 0's generator has been filling since long ago: its envelope is open.
		((Dictionary<string, object>)Player.UserData["timer"])["0"] = "2015-01-01T00:00:00";
		MapScene s = BuildMap();
		MapMarkerInfoBubble bubble = s.Marker(0).InfoBubble;
		Assert.True(bubble.EnvelopePanel.activeSelf && bubble.EnvelopeOpenedPanel.activeSelf);

		long grind = (long)Player.UserData["grind"];
		// The cooldown after the effect runs on the wall clock.
		bubble.CollectEffectCooldownSeconds = 0;
		bubble.OnOpenEnvelopeClick();
		// The open envelope pays 200 into grind and shows the amount on the effect.
		Assert.Equal(grind + 200, (long)Player.UserData["grind"]);
		Assert.Equal("200", Text(bubble.MoneyCollectEffect, "collect_amount_text"));
		Assert.False(bubble.EnvelopePanel.activeSelf);

		// After the effect the envelope is back, closed, counting down the five hours to full.
		FrameLoop.Run(2);
		// The envelope stays hidden while the effect plays; moving its animator to money_idle ends
		// the effect.
		Assert.False(bubble.EnvelopePanel.activeSelf);
		bubble.MoneyCollectEffect.GetComponent<Animator>().Play("money_idle");
		FrameLoop.Run(2);
		Assert.True(bubble.IsShowingClosedEnvelope());
		// Five hours to full, or a second less if the clock has ticked over.
		Assert.Contains(Text(bubble.EnvelopeClosedPanel, "timer/plate/timer_text"), new[] { "05:00:00", "04:59:59" });
		bubble.OnClosedEnvelopClick();
		FrameLoop.Step();
		// Clicking the closed envelope opens the cash info panel showing its 200.
		Assert.True(s.CashInfo.gameObject.activeSelf);
		Assert.Equal("200", s.CashInfo.AmountText.text);
	}
}
