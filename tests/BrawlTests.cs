/*
 * Tests of the brawl that build its whole scene in code and drive it frame by frame. StartBrawl
 * boots the game when no server runs yet, builds the prefabs the brawl loads under an inactive
 * holder and registers them with Resources, and lays out a playfield of tile nodes from text rows.
 * It then wires the Brawl components onto an inactive scene object, activates it and steps one
 * frame. Each test drives frames through FrameLoop and simulated mouse input, then checks units,
 * health, states and saved user data. The lookup helpers read the static map and unit lists the
 * scene fills, so they only work after StartBrawl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvivio;
using Pelvivio.GraphScript;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class BrawlTests : GameTest
{
	/// <summary>
	/// Set both on every tile object and on MapNav.tilesLayer, so the navigation's layer and the
	/// tiles' layer always agree.
	/// </summary>
	const int TilesLayer = 8;

	// Prefabs are not written: the ones the brawl loads or links are built here under an inactive holder.
	GameObject m_Prefabs;
	/// <summary>
	/// Assigned by StartBrawl and read by InState and the tests; it is null until a brawl has
	/// started.
	/// </summary>
	Brawl m_Brawl;

	// The cards' animator controller and clips (assets the brawl scene holds): the attack clip raises its "hit"
	// event, a knock-out plays the knockout state.
	class CardClips : MonoBehaviour
	{
		/// <summary>
		/// Polls the triggers each frame and resets each before acting on it, so one trigger gives
		/// exactly one event. An attack therefore lands on the frame after its trigger is set,
		/// which is why tests step once after Attack.
		/// </summary>
		void Update()
		{
			Animator animator = GetComponent<Animator>();
			if (animator.GetBool("attack"))
			{
				animator.ResetTrigger("attack");
				gameObject.SendMessage("_OnAnimationEvent", new AnimationEvent { stringParameter = "hit" });
			}
			if (animator.GetBool("attack_ranged"))
			{
				animator.ResetTrigger("attack_ranged");
				gameObject.SendMessage("_OnAnimationEvent", new AnimationEvent { stringParameter = "ranged_release" });
			}
			if (animator.GetBool("hit_knocked_out"))
			{
				animator.ResetTrigger("hit_knocked_out");
				animator.Play("knockout");
			}
		}
	}

	/// <summary>
	/// SetParent with worldPositionStays false keeps the child's local transform at identity under
	/// its parent. Under the inactive prefab holder, added components do not get Awake until an
	/// instance is made.
	/// </summary>
	GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		foreach (Type type in components)
		{
			go.AddComponent(type);
		}
		return go;
	}

	/// <summary>
	/// The path is both the object's name and its Resources key, so a load by that path returns
	/// this object.
	/// </summary>
	GameObject Prefab(string path, params Type[] components)
	{
		GameObject prefab = Child(m_Prefabs, path, components);
		Resources.SetPrefab(path, prefab);
		return prefab;
	}

	// A crew or enemy card: the unit with its weapon and the projectile it throws, its collider (above the tile's),
	// and the animated mesh.
	void Card(string id, int side, GameObject projectile)
	{
		GameObject card = Prefab("brawl_prefabs/cards/" + id, typeof(Weapon), typeof(Unit), typeof(BoxCollider));
		card.GetComponent<Unit>().playerSide = side;
		card.GetComponent<Weapon>()._projectile = projectile;
		card.GetComponent<BoxCollider>().center = Vector3.up;
		GameObject mesh = Child(card, "mesh", typeof(Animator), typeof(PelvivioMecanimAnimator), typeof(CardClips));
		// Links the wrapper to the sibling Animator, so the triggers the unit sets reach the
		// Animator that CardClips polls.
		mesh.GetComponent<PelvivioMecanimAnimator>()._animator = mesh.GetComponent<Animator>();
	}

	// Boots the game, builds the brawl scene and the playfield of the level and starts the brawl. Rows go along x and
	// follow each other along z; P/p primary/secondary player start, E enemy start, B explosive barrel, C crate (3
	// health), X static obstacle, O static obstacle with no prefab, H hole, . floor.
	void StartBrawl(int level, params string[] rows)
	{
		// Tests that boot first, like the tutorial one, keep the user data they changed because no
		// second boot happens here.
		if (Server == null)
		{
			Boot();
		}
		m_Prefabs = new GameObject("prefabs");
		m_Prefabs.SetActive(false);
		// Must come before the playfield below, whose prefab path uses this level's TileMap.
		Player.CurrentLevel = Configure.Levels[level];

		// One projectile object shared by every card's weapon.
		GameObject bottle = Child(m_Prefabs, "bottle");
		// Crew cards get side 0 and enemy cards side 1, the indices of BrawlScene.units the tests
		// read.
		foreach (string id in Configure.CrewTemplates.Keys)
		{
			Card(id, 0, bottle);
		}
		foreach (string id in Configure.EnemyTemplates.Keys)
		{
			Card(id, 1, bottle);
		}
		GameObject bar = Child(Prefab("healthbar_holder"), "healthbar");
		foreach (string name in new[] { "bar_blue", "bar_red", "bar_delayed" })
		{
			Child(bar, name, typeof(Image));
		}
		Prefab("singleTileMarker", typeof(TileMarker), typeof(MeshRenderer));
		GameObject regen = Child(Prefab("health_regen_timer"), "container", typeof(OverlayLockToTarget));
		Child(regen, "time", typeof(PelvivioGUIText));
		Child(Child(regen, "healthbar"), "bar", typeof(Image));

		// These obstacle prefabs are not registered with Resources; tiles reference them directly
		// through _obstacle.
		GameObject barrel = Child(m_Prefabs, "barrel", typeof(Weapon), typeof(Unit));
		GameObject crate = Child(m_Prefabs, "crate", typeof(Weapon), typeof(Unit));
		GameObject wall = Child(m_Prefabs, "wall");
		GameObject playfield = Prefab("playfields/" + Player.CurrentLevel.TileMap, typeof(MapNav));
		playfield.GetComponent<MapNav>().tilesLayer = TilesLayer;
		// Row index is z and cell index is x. Cells are split on single spaces, so "p . B E" gives
		// four tiles at x 0 to 3. A double space yields an empty cell that matches no case and
		// stays plain floor.
		for (int z = 0; z < rows.Length; z++)
		{
			string[] cells = rows[z].Split(' ');
			for (int x = 0; x < cells.Length; x++)
			{
				GameObject go = Child(playfield, "tile", typeof(BoxCollider), typeof(TileNode));
				go.layer = TilesLayer;
				go.transform.position = new Vector3(x, 0, z);
				TileNode tile = go.GetComponent<TileNode>();
				// Start and active-obstacle symbols OR into the mask and keep its existing bits.
				// H, X and O overwrite the mask, and "." or an unknown symbol leaves it unchanged.
				switch (cells[x])
				{
					case "P": tile.tileTypeMask |= TileNode.TileType.Deployment_Player_Primary; break;
					case "p": tile.tileTypeMask |= TileNode.TileType.Deployment_Player_Secondary; break;
					case "E": tile.tileTypeMask |= TileNode.TileType.Deployment_Enemy; break;
					case "H": tile.tileTypeMask = TileNode.TileType.Hole; break;
					case "X": tile.tileTypeMask = TileNode.TileType.Obstacle; tile._obstacle = wall; break;
					case "O": tile.tileTypeMask = TileNode.TileType.Obstacle; break;
					// _obstacleValue becomes the obstacle's health: the barrel gets 1, and the
					// crate 3, as the first test asserts.
					case "B": tile.tileTypeMask |= TileNode.TileType.Obstacle_Active; tile._obstacle = barrel; tile._explosive = true; tile._obstacleValue = 1; break;
					case "C": tile.tileTypeMask |= TileNode.TileType.Obstacle_Active; tile._obstacle = crate; tile._obstacleValue = 3; break;
				}
			}
		}

		// Placed straight above the board looking down and orthographic, so Tap's
		// WorldToScreenPoint maps each tile to its own screen point.
		GameObject camera = new GameObject("camera");
		camera.transform.position = new Vector3(1, 10, 1);
		camera.transform.rotation = Quaternion.Euler(90, 0, 0);
		camera.AddComponent<Camera>().orthographic = true;
		camera.AddComponent<ColorCorrectionCurves>();
		camera.AddComponent<PelvivioCamera>();

		GameObject scene = new GameObject("brawl");
		// Kept inactive while the inspector fields are assigned, so the components' Awake and
		// OnEnable see them all when it is activated further down.
		scene.SetActive(false);
		m_Brawl = scene.AddComponent<Brawl>();
		m_Brawl.m_brawlScene = scene.AddComponent<BrawlScene>();
		BrawlGameplay gameplay = m_Brawl.m_brawlGameplay = scene.AddComponent<BrawlGameplay>();
		BrawlMarkers markers = m_Brawl.m_brawlMarkers = scene.AddComponent<BrawlMarkers>();
		m_Brawl.m_inventory = Child(scene, "inventory", typeof(InventoryControl)).GetComponent<InventoryControl>();
		m_Brawl.continueScreen = Child(scene, "continue");
		m_Brawl.continueScreen.SetActive(false);
		Child(Child(m_Brawl.continueScreen, "sprite_premium_currency"), "text_amount", typeof(PelvivioGUIText));
		m_Brawl.continueScreen.AddComponent<ContinueScreen>().m_GoldShopPanel = Child(scene, "gold_shop");
		gameplay.PanelBrawl = Child(scene, "panel_brawl");
		gameplay.PanelPreview = Child(scene, "panel_preview");
		gameplay.PreviewFightButton = Child(scene, "fight");
		gameplay.DeployMenuPrefab = Child(m_Prefabs, "deploy_menu", typeof(BrawlDeployMenu));
		GameObject holder = Child(gameplay.DeployMenuPrefab, "menu_holder");
		Child(holder, "button_open", typeof(Image));
		Child(holder, "button_close", typeof(Image));
		gameplay.DeployMenuItemPrefab = Child(m_Prefabs, "deploy_item", typeof(Button), typeof(BrawlDeployMenuItem));
		foreach (string name in new[] { "background", "background_spawned", "face" })
		{
			Child(gameplay.DeployMenuItemPrefab, name, typeof(Image));
		}
		markers.m_deployTileMarker = Prefab("deploy_marker", typeof(TileMarker), typeof(MeshRenderer));
		markers.m_attackRangeMarker_4 = Child(scene, "range_4", typeof(RadiusMarker)).GetComponent<RadiusMarker>();
		markers.m_attackRangeMarker_8 = Child(scene, "range_8", typeof(RadiusMarker)).GetComponent<RadiusMarker>();
		markers.m_attackRangeMarker_hex = Child(scene, "range_hex", typeof(RadiusMarker)).GetComponent<RadiusMarker>();
		scene.SetActive(true);
		new GameObject("audio").AddComponent<AudioController>().MainMixer = new AudioMixer("Master", "Master/General", "Master/Character", "Master/GUI", "Master/Music", "Master/Backgrounds");
		// One frame so the freshly enabled components run their first update before a test acts.
		FrameLoop.Step();
	}

	static TileNode Tile(int x, int z)
	{
		// Linear search comparing exact float positions; this works because tiles sit on integer
		// coordinates. First throws if no tile is there.
		return Brawl.Map.nodesCache.First(t => t.transform.position.x == x && t.transform.position.z == z);
	}

	static Unit UnitAt(int x, int z)
	{
		// Null when the tile holds no unit.
		return (Unit)Tile(x, z).units.FirstOrDefault();
	}

	static Unit Crew(string id)
	{
		// Side 0 is the crew; First throws if that member was not spawned.
		return BrawlScene.units[0].First(u => u.name == id);
	}

	// A tap on a tile: the button goes down over it in one frame and up in the next.
	static void Tap(TileNode tile)
	{
		// Both calls target the same projected point through the camera built in StartBrawl.
		Input.SetMouse(PelvivioCamera.ActiveCamera.WorldToScreenPoint(tile.transform.position), true);
		FrameLoop.Step();
		Input.SetMouse(PelvivioCamera.ActiveCamera.WorldToScreenPoint(tile.transform.position), false);
		FrameLoop.Step();
	}

	bool InState(BrawlGameplay.State state)
	{
		return m_Brawl.m_brawlGameplay.CheckState(state);
	}

	[Fact]
	public void BrawlStartPlacesTheLevelsUnitsOnTheirStartTiles()
	{
		// level_0: two thugs for one enemy tile, knuckles and bottles on the roster; no prefab loads for the obstacle O.
		StartBrawl(0,
			"p . B E",
			"P . C .",
			". X . O");

		Assert.Equal(Tile(0, 1), Crew("knuckles").node);
		Assert.Equal(Tile(0, 0), Crew("bottles").node);
		Unit thug = UnitAt(3, 0);
		Assert.Equal(new[] { thug }, BrawlScene.units[1]);
		GraphScriptComponent ai = thug.GetComponent<GraphScriptComponent>();
		Assert.Equal("ai_thug.jgs", ai.GraphScript.name);
		Assert.False(ai.enabled);
		// The barrel reports side 2 and the crate side 3, apart from both players.
		Assert.Equal(2, UnitAt(2, 0).playerSide);
		Assert.Equal(3, UnitAt(2, 1).playerSide);
		Assert.Equal(3, UnitAt(2, 1)._unitType.Health.HealthExact);

		FrameLoop.Run(10);
		// After ten frames the thug's mesh faces 270 degrees, compared to one decimal place.
		Assert.Equal(270f, thug.transform.FindChild("mesh").eulerAngles.y, 1);

		// The second thug waits for a free enemy tile.
		m_Brawl.m_brawlScene.RemoveUnit(thug);
		// Removing the thug frees the only enemy start tile, so the waiting second thug spawns
		// onto (3, 0).
		m_Brawl.CheckEnemiesToSpawn();
		Assert.Equal(Tile(3, 0), BrawlScene.units[1].Single().node);
	}

	[Fact]
	public void PlayerMovesTheSelectedUnitThenAttacksAndTheTurnPasses()
	{
		StartBrawl(0,
			"P . . .",
			". . . .",
			". E . .",
			". . . .");
		Unit knuckles = Crew("knuckles");
		Unit thug = UnitAt(1, 2);
		// RunUntil steps frames until the condition holds or the frame cap runs out, and reports
		// whether it held.
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 60));
		Assert.Equal(knuckles, m_Brawl.SelectedUnit);
		Assert.True(Tile(1, 1).IsVisible);
		Assert.False(Tile(3, 3).IsVisible);
		Assert.Equal(1, m_Brawl.m_brawlMarkers.m_attackRangeMarker_4.shown.Single().radius);
		// The marker fades back when its pulse stops, and pulses again later.
		knuckles.ShowCharacterMarker();
		Material marker = knuckles.gameObject.GetComponentInChildren<TileMarker>().GetComponent<Renderer>().material;
		knuckles.StartPulseCharacterMarker();
		FrameLoop.Run(10);
		knuckles.StopPulseCharacterMarker();
		FrameLoop.Run(120);
		knuckles.StartPulseCharacterMarker();
		FrameLoop.Step();
		// Two consecutive samples must differ, which shows the pulse runs again after the earlier
		// stop and fade.
		float alpha = marker.color.a;
		FrameLoop.Step();
		Assert.NotEqual(alpha, marker.color.a);
		// The brawl panel shows again after it was hidden.
		m_Brawl.HideBrawlGUIPanel();
		m_Brawl.ShowBrawlGUIPanel();
		Assert.True(m_Brawl.m_brawlGameplay.PanelBrawl.activeSelf);

		Tap(Tile(1, 1));
		// Input is blocked for as long as the move plays out.
		Assert.False(m_Brawl.m_brawlGameplay.InputAllowed);
		Assert.True(FrameLoop.RunUntil(() => m_Brawl.m_brawlGameplay.InputAllowed, 120));
		Assert.Equal(Tile(1, 1), knuckles.node);
		// One move a turn.
		Tap(Tile(0, 1));
		Assert.Equal(Tile(1, 1), knuckles.node);

		// 8 damage at full health, and knuckles' displacement knocks the thug a tile back.
		Tap(Tile(1, 2));
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.AIPlayerUpdate), 120));
		// From 20 down to 12. The thug moves from (1, 2) to (1, 3), away from knuckles at (1, 1).
		Assert.Equal(12, thug._unitType.Health.HealthExact);
		Assert.Equal(Tile(1, 3), thug.node);
	}

	[Fact]
	public void EnemyGraphMovesItsThugNextToTheCrewAndAttacks()
	{
		StartBrawl(0,
			"P . . .",
			". . E .");
		Unit knuckles = Crew("knuckles");
		Unit thug = UnitAt(2, 1);
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 60));

		// Ending the human turn hands control to the enemy graph; the AI state must show within 5
		// frames.
		m_Brawl.CommitTurn();
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.AIPlayerUpdate), 5));
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 300));
		Assert.True(thug.node.IsDirectNeighbour(knuckles.node));
		// 30 down to 25. The damage is also written into the player's saved crew data as a long.
		Assert.Equal(25, knuckles._unitType.Health.HealthExact);
		Assert.Equal(25L, ((Dictionary<string, object>)((Dictionary<string, object>)Player.UserData["crew"])["knuckles"])["health"]);
	}

	[Fact]
	public void DeployPhaseSwapsCrewOnTheStartTilesUntilTheFight()
	{
		// level_2: three start tiles for the two crew, and a deploy phase.
		StartBrawl(2,
			"P p p . E",
			". . . . E",
			". . . . E");
		// Level 2 opens in the preview state rather than going straight to the fight.
		Assert.True(InState(BrawlGameplay.State.Preview));
		Assert.Equal(new[] { "ai_thug.jgs", "ai_thug.jgs", "ai_prison_guard.jgs" }, BrawlScene.units[1].Select(u => u.GetComponent<GraphScriptComponent>().GraphScript.name));
		FrameLoop.Run(20);

		Tap(Tile(0, 0));
		FrameLoop.Run(10);
		BrawlDeployMenu menu = m_Brawl.GetComponentsInChildren<BrawlDeployMenu>().Single(m => m.Tile() == Tile(0, 0));
		Button bottles = menu.GetComponentsInChildren<BrawlDeployMenuItem>().Single(i => i.CrewName == "bottles").GetComponent<Button>();
		bottles.onClick.Invoke();
		// A second tap while the fan closes places bottles there again.
		bottles.onClick.Invoke();
		Assert.Equal("bottles", UnitAt(0, 0).name);
		Assert.Equal("knuckles", UnitAt(1, 0).name);
		// Swapping changes only positions; the crew still has two members.
		Assert.Equal(2, BrawlScene.units[0].Count);
		// To the empty tile: knuckles leaves his own.
		FrameLoop.Run(10);
		Tap(Tile(2, 0));
		FrameLoop.Run(10);
		menu = m_Brawl.GetComponentsInChildren<BrawlDeployMenu>().Single(m => m.Tile() == Tile(2, 0));
		menu.GetComponentsInChildren<BrawlDeployMenuItem>().Single(i => i.CrewName == "knuckles").GetComponent<Button>().onClick.Invoke();
		Assert.Null(UnitAt(1, 0));
		Assert.Equal("knuckles", UnitAt(2, 0).name);

		m_Brawl.m_brawlGameplay.OnPreviewFightButtonPress();
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 60));
		Assert.Equal("bottles", m_Brawl.SelectedUnit.name);
		// Once the fight starts, the camera's colour correction is back at full saturation.
		Assert.Equal(1f, PelvivioCamera.ActiveCamera.GetComponent<ColorCorrectionCurves>().saturation, 3);
	}

	[Fact]
	public void DamageFollowsTheAttackersHealthBuffsAndShieldAndChainsToANeighbour()
	{
		StartBrawl(0,
			"P E E",
			". . .");
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 60));
		Unit chains;
		m_Brawl.m_brawlScene.SpawnUnit(new CrewMemberInstance(Configure.CrewTemplates["chains"], DateTime.UtcNow), Tile(1, 1), null, out chains);
		Unit first = UnitAt(1, 0), second = UnitAt(2, 0);
		// Half health, brass knuckles (+2 attack) against a riot shield (2 defence): (4 + 2 - 2 + 4 electrical) x 0.75.
		chains._unitType.Health.InflictDamage(14);
		chains._unitType.ApplyAttackDamageBuff(2);
		first._unitType.ApplyPhysicalShieldBuff(2);

		Assert.True(chains.Attack(first));
		FrameLoop.Step();
		// (4 + 2 - 2 + 4) x 0.75 = 6, so the target drops from 20 to 14; the chain takes its
		// neighbour at (2, 0) from 20 to 15.
		Assert.Equal(14, first._unitType.Health.HealthExact);
		Assert.Equal(15, second._unitType.Health.HealthExact);
	}

	[Fact]
	public void RangedAttackHitsWhenItsProjectileLands()
	{
		StartBrawl(0,
			"p . E",
			"P . .");
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 60));
		Unit thug = UnitAt(2, 0);

		Assert.True(Crew("bottles").Attack(thug));
		FrameLoop.Step();
		// The ranged hit does not land on the first frame; the projectile's arrival later takes
		// off 6, from 20 to 14.
		Assert.Equal(20, thug._unitType.Health.HealthExact);
		Assert.True(FrameLoop.RunUntil(() => thug._unitType.Health.HealthExact == 14, 60));
	}

	[Fact]
	public void KnockbackIntoAHoleKnocksOutAndABarrelBlastsItsNeighbours()
	{
		StartBrawl(0,
			"H E P . .",
			". . p B E");
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 60));
		Unit knuckles = Crew("knuckles"), bottles = Crew("bottles"), thug = UnitAt(1, 0), barrel = UnitAt(3, 1), other = UnitAt(4, 1);
		other._unitType.ApplyPhysicalShieldBuff(2);

		Assert.True(knuckles.Attack(thug));
		FrameLoop.Step();
		// The knockback pushes the thug from (1, 0) into the hole at (0, 0), which knocks it out
		// at once.
		Assert.Equal(12, thug._unitType.Health.HealthExact);
		Assert.Contains(thug, BrawlScene.knocked_out_units[1]);

		// The first hit primes the barrel (health 1); the next, a turn later, sets it off: it blasts every neighbour
		// for 8 (15 at a tenth of its health), shields aside.
		Assert.True(bottles.Attack(barrel));
		FrameLoop.Step();
		Assert.True(barrel.gameObject.activeSelf);
		bottles.Reset();
		Assert.True(bottles.Attack(barrel));
		FrameLoop.Step();
		Assert.False(barrel.gameObject.activeSelf);
		// The barrel reports side 2, so it lands in that knocked-out list.
		Assert.Contains(barrel, BrawlScene.knocked_out_units[2]);
		// 20 down to 12: the blast's 8 ignores the 2-point shield.
		Assert.Equal(12, other._unitType.Health.HealthExact);
		Assert.Equal(22, knuckles._unitType.Health.HealthExact);
		Assert.Equal(16, bottles._unitType.Health.HealthExact);
		// The blast pushes bottles from (2, 1) one tile away from the barrel.
		Assert.Equal(Tile(1, 1), bottles.node);
		// Neither the blast nor a refused attack leaves the board on their layouts: knuckles reaches no diagonal.
		Assert.False(knuckles.CanHeal(bottles));
		bottles.Reset();
		Assert.False(bottles.CanAttack(knuckles));
		Assert.False(knuckles.CanHeal(bottles));

		// The enemy's turn starts by clearing the knocked-out units away.
		m_Brawl.CommitTurn();
		// Destroyed objects compare equal to null in Unity, which is what this condition waits
		// for.
		Assert.True(FrameLoop.RunUntil(() => thug == null && barrel == null, 10));
		Assert.Empty(BrawlScene.knocked_out_units[1]);
	}

	[Fact]
	public void PowerbombBoughtInTheShopHitsEveryUnitOnce()
	{
		StartBrawl(0,
			"P p E");
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 60));
		GameObject bomb = new GameObject("powerbomb");
		// Kept inactive until _effect is set, so the Powerbomb sees its effect when it is enabled.
		bomb.SetActive(false);
		bomb.AddComponent<Powerbomb>()._effect = Child(m_Prefabs, "bomb_effect");
		bomb.SetActive(true);
		GameObject shop = new GameObject("premium_bomb");
		shop.SetActive(false);
		Child(Child(shop, "premium_price"), "text_premium_price", typeof(PelvivioGUIText));
		shop.AddComponent<PremiumBombPanel>().m_OutOfGoldPanel = Child(shop, "out_of_gold");
		shop.SetActive(true);
		Unit thug = UnitAt(2, 0);

		shop.GetComponent<PremiumBombPanel>().OnBuyPremiumBomb();
		Assert.True(FrameLoop.RunUntil(() => !Brawl.PowerBombActive, 60));
		// The bomb costs 5 premium, taking the balance from 10 to 5.
		Assert.Equal(5L, Player.UserData["premium"]);
		// Each crew member loses 20: knuckles from 30 and bottles down to 4.
		Assert.Equal(10, Crew("knuckles")._unitType.Health.HealthExact);
		Assert.Equal(4, Crew("bottles")._unitType.Health.HealthExact);
		Assert.Contains(thug, BrawlScene.knocked_out_units[1]);
	}

	[Fact]
	public void WinScoresStarsAgainstLossesAndPar()
	{
		StartBrawl(0,
			"P p E");
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 60));
		// Bottles is worn down first, so the thug's single blow knocks him out and leaves one crew
		// member.
		Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage("bottles", 23));
		Unit thug = UnitAt(2, 0);
		Assert.True(thug.Attack(Crew("bottles")));
		FrameLoop.Step();
		Assert.Single(BrawlScene.units[0]);

		// One star for the win and one for the par (one move against 8); a crew member went down.
		Brawl.Win();
		Assert.True(RunUntilServed(() => Server.MetricPosts.Exists(p => p.Metric == "trackLevelEnd" && true.Equals(p.Params["win"]))));
		Assert.Equal(2, Player.GetStarsAwardedForLevel(0));
		// What the victory screen shows.
		Assert.Equal(2, PelvivioGUIText.GetValueFromKeyDataBinding("level_stars_award"));
		// The grind reward the victory screen shows for this level.
		Assert.Equal(50, PelvivioGUIText.GetValueFromKeyDataBinding("level_grind_award"));
	}

	[Fact]
	public void ResignOffersARevivePaidInPremiumThenADefeat()
	{
		// knuckles, worn down to 3, goes down where he stands under a thug's blow.
		StartBrawl(0,
			"P E");
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 60));
		Unit knuckles = Crew("knuckles");
		// 30 - 27 leaves knuckles at 3 before the blow.
		Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage("knuckles", 27));
		Assert.True(UnitAt(1, 0).Attack(knuckles));
		FrameLoop.Run(60);
		Assert.Empty(BrawlScene.units[0]);

		Brawl.Resign();
		Assert.True(m_Brawl.continueScreen.activeSelf);
		// The revive price, which the purchase below takes from the balance, 10 down to 7.
		Assert.Equal("3", m_Brawl.continueScreen.GetComponentInChildren<PelvivioGUIText>().text);
		m_Brawl.continueScreen.GetComponent<ContinueScreen>().OnBuyRevive();
		Assert.Equal(7L, Player.UserData["premium"]);
		Assert.Equal(Tile(0, 0), knuckles.node);
		Assert.True(FrameLoop.RunUntil(() => InState(BrawlGameplay.State.HumanPlayerUpdate), 120));
		// The revive restores knuckles to his template's full 30 on his start tile.
		Assert.Equal(30, knuckles._unitType.Health.HealthExact);
		Assert.Equal(knuckles, m_Brawl.SelectedUnit);

		bool lost = false;
		Messaging.RegisterMessage("on_player_loses", delegate { lost = true; });
		// This second resign offers no further revive. The defeat message then raises
		// on_player_loses and closes the continue screen.
		Brawl.Resign();
		Messaging.SendMessage("TriggerDefeatScreen");
		Assert.True(lost);
		Assert.False(m_Brawl.continueScreen.activeSelf);
		Assert.True(RunUntilServed(() => Server.MetricPosts.Exists(p => p.Metric == "trackLevelEnd" && false.Equals(p.Params["win"]))));
	}

	[Fact]
	public void TutorialScreenHidesTheHealthOverlaysUntilItCloses()
	{
		// knuckles comes hurt, with the health-regen overlay over him.
		Boot();
		Player.UpdateHealth();
		Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage("knuckles", 10));
		StartBrawl(2,
			"P . E E E");
		OverlayLockToTarget overlay = Crew("knuckles").gameObject.GetComponentInChildren<OverlayLockToTarget>();
		GameObject screen = new GameObject("tutorial");
		screen.SetActive(false);
		BrawlTutorialScreen tutorial = screen.AddComponent<BrawlTutorialScreen>();
		tutorial.m_TextboxTutorial = Child(screen, "textbox");
		Child(tutorial.m_TextboxTutorial, "label", typeof(PelvivioGUIText));
		Child(tutorial.m_TextboxTutorial, "icon", typeof(Image));
		tutorial.m_FullScreenTutorial = Child(screen, "fullscreen");
		tutorial._brawlScene = m_Brawl.gameObject;
		FrameLoop.Step();

		screen.SetActive(true);
		FrameLoop.Step();
		// The tutorial parks the overlay at x = -5000, off screen, until it is closed.
		Assert.Equal(-5000f, overlay.transform.position.x);
		tutorial.OnCloseButtonPress();
		FrameLoop.Step();
		Assert.NotEqual(-5000f, overlay.transform.position.x);
	}
}
