/*
 * Builds a brawl battlefield and manages the units on it. OnAwake must run first to set the
 * context, the spawn container and the crew-to-tile dictionary. LoadBrawlMap then instantiates the
 * map, places obstacles and fills the player and enemy deployment tile lists, which the spawn
 * methods and the facing logic in NodifyUnit read. Each spawn loads a prefab by template id, binds
 * it to a tile through NodifyUnit and files it in the static units array by playerSide; enemies
 * that find no free tile wait in a queue for CheckEnemiesToSpawn. Units leave through RemoveUnit,
 * and OnDestroy tears down what the scene created.
 */
using Pelvivio;
using Pelvivio.Extensions;
using SpriteMemoryPool;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BrawlScene : MonoBehaviour
{
    /// <summary>
    /// Must run before LoadBrawlMap and any spawn: NodifyUnit reads Context, every instantiated
    /// object is parented under the container, and SpawnCrewMember writes into the dictionary
    /// created here.
    /// </summary>
    public void OnAwake(BrawlContext c)
    {
        Context = c;

        TileBySpawnedCrewName = new Dictionary<string, TileNode>();

        _instantiatedObjectContainer = new GameObject("Brawl scene - objects");
        _instantiatedObjectContainer.transform.parent = transform;
    }
    /// <summary>
    /// The unit lists are static and outlive this component, so each is emptied here after its
    /// units' buffs and gear are cleared and their objects destroyed; RemoveDeadUnits then drains
    /// the knocked-out lists too.
    /// </summary>
    public void OnDestroy()
    {
        UnityEngine.Object.Destroy(_mapFab);
        UnityEngine.Object.Destroy(_scene);

        foreach (List<Unit> list in units)
        {
            foreach (Unit unit in list)
                if (unit != null)
                {
                    if (unit._unitType != null)
                    {
                        unit._unitType.ClearBuffs();
                        unit._unitType.ClearGear();
                    }
                    UnityEngine.Object.Destroy(unit.gameObject);
                }
            list.Clear();
        }
        RemoveDeadUnits();
        foreach (Unit unit in units[2])
        {
            UnityEngine.Object.Destroy(unit.gameObject);
        }
        foreach (Unit unit in units[3])
        {
            UnityEngine.Object.Destroy(unit.gameObject);
        }
    }


    public List<TileNode> GetPlayerDeploymentTiles()
    {
        return m_PlayerDeploymentTiles;
    }

    /// <summary>
    /// Call once per scene before spawning, since the deployment lists are only appended to, never
    /// reset. Deployment flags are only read on tiles that are not obstacles.
    /// </summary>
    public MapNav LoadBrawlMap(Level level)
    {
        _mapFab = this.InstantiateObject((GameObject)Resources.Load("playfields/" + level.TileMap),
            parentObj: _instantiatedObjectContainer);

        Pelvivio.Debug.Assert(_mapFab != null);

        MapNav mapNav = _mapFab.GetComponent<MapNav>();
        _mapFab.transform.position = new Vector3(0, 0.05f, 0);

        // A default Bounds is a zero-size box at the origin, so the camera boundary always
        // contains the origin as well as every tile.
        var bounds = new Bounds();
        var playerDeploymentTileList = new List<TileNode>(10);

        for (int i = 0; i < mapNav.nodesCache.Length; ++i)
        {
            TileNode node = mapNav[i];
            var type = node.tileTypeMask;

            if (type.Contains(TileNode.TileType.Obstacle) || type.Contains(TileNode.TileType.Obstacle_Active))
            {
                GameObject obstacle = node._obstacle;
                if (obstacle == null)
                {
                    // With no prefab set on the node, a random one for the current scene is
                    // loaded; this can return null, and the tile is then left bare.
                    obstacle = SpawnObstacleByScene(type.Contains(TileNode.TileType.Obstacle));
                }
                else
                {
                    obstacle = this.InstantiateObject(obstacle, 
                        parentObj: _instantiatedObjectContainer);
                }
                if (obstacle != null)
                {
                    obstacle.transform.position = node.transform.position;

                    if (type.Contains(TileNode.TileType.Obstacle)) // static
                    {
                        // The scaler divides out mapNav's Y scale beneath it; with
                        // worldPositionStays false, the position set above is reused as a local
                        // position inside the map.
                        var objectScaler = new GameObject("Scaler: " + obstacle.name);
                        objectScaler.transform.localScale = new Vector3(1, 1/mapNav.transform.localScale.y, 1);
                        objectScaler.transform.SetParent(mapNav.transform, false);
                        obstacle.transform.SetParent(objectScaler.transform, false);
                    }
                    else
                    { // dynamic (live obstacles use the 'explosive_barrel' unit type for their attributes)

                        // Each live obstacle gets its own barrel instance; _obstacleValue is the
                        // explosion priming on explosive tiles (side 2) and the starting health
                        // otherwise (side 3).
                        var bartype = new CrewMemberInstance(
                            Configure.EnemyTemplates["explosive_barrel"],
                            PelvivioMetrics.GetUtcTimeTruncated()
                            );
                        var unit = obstacle.GetComponent<Unit>();
                        if (node._explosive)
                        {
                            unit.playerSide = 2;
                            unit._explosionPriming = node._obstacleValue;
                        }
                        else
                        {
                            bartype.Health.CurrentHealth.Value = node._obstacleValue;
                            unit.playerSide = 3;
                        }
                        NodifyUnit(bartype, obstacle, node);
                    }
                }
            }
            else if (type.Contains(TileNode.TileType.Deployment_Player_Primary))
            {
                playerDeploymentTileList.Add(node);
            }
            else if (type.Contains(TileNode.TileType.Deployment_Player_Secondary))
            {
                playerDeploymentTileList.Add(node);
            }
            else if (type.Contains(TileNode.TileType.Deployment_Enemy))
            {
                m_EnemyDeploymentTiles.Add(node);
            }

            node.EnableCollider(true);
            bounds.Encapsulate(node.transform.position);
        }

        // Primary tiles are listed before secondary ones, so FindUnoccupiedNode fills every free
        // primary tile before any secondary; a tile flagged both ways is listed twice.
        foreach (TileNode tile in playerDeploymentTileList)
        {
            if ((tile.tileTypeMask & TileNode.TileType.Deployment_Player_Primary) == TileNode.TileType.Deployment_Player_Primary)
            {
                m_PlayerDeploymentTiles.Add(tile);
            }
        }

        foreach (TileNode tile in playerDeploymentTileList)
        {
            if ((tile.tileTypeMask & TileNode.TileType.Deployment_Player_Secondary) == TileNode.TileType.Deployment_Player_Secondary)
            {
                m_PlayerDeploymentTiles.Add(tile);
            }
        }

        // Bounds.Expand grows the size by 9 on each axis, which is 4.5 beyond the outermost tile
        // centres on every side.
        bounds.Expand(9);
        PelvivioCamera.Boundary = bounds;

        // load the scene
        var sceneObj = Resources.Load("brawl_prefabs/scenes/" + level.Scene);
        // The scenery prefab is optional; when it is missing, _scene stays null and the map is
        // used alone.
        if (sceneObj != null)
        {
            _scene = this.InstantiateObject((GameObject)sceneObj, parentObj: _instantiatedObjectContainer);
            Pelvivio.Debug.Assert(_scene != null);
            _scene.transform.position = Vector3.zero;
        }

        return mapNav;
    }
    /// <summary>
    /// The first key found inside the current level's scene name picks the set, so a scene name
    /// containing both bar and street uses bar. With no match neither table lookup succeeds, so an
    /// error is logged and null is returned.
    /// </summary>
    private GameObject SpawnObstacleByScene(bool is_static)
    {
        Dictionary<string, string[]> table_static = new Dictionary<string, string[]> {
            { "bar", new [] { "bar_obstacle_static01", "bar_obstacle_static02", "bar_obstacle_static03" } },
            { "street", new [] { "street_obstacle_static01", "street_obstacle_static02", "street_obstacle_static03" } },
            { "warehouse", new [] { "warehouse_obstacle_static01" } },
            { "diner", new [] { "diner_obstacle_static01", "diner_obstacle_static02", "diner_obstacle_static03" } }
            };
        Dictionary<string, string[]> table_dynamic = new Dictionary<string, string[]> {
            { "bar", new [] { "bar_obstacle_dynamic01" } },
            { "street", new [] { "street_obstacle_dynamic01", "street_obstacle_dynamic02", "street_obstacle_dynamic03" } },
            { "warehouse", new [] { "warehouse_obstacle_dynamic01" } },
            { "diner", new [] { "diner_obstacle_dynamic01", "diner_obstacle_dynamic02", "diner_obstacle_dynamic03" } }
            };

        string key = string.Empty;

        var keylist = new List<string> { "bar", "street", "warehouse", "diner" };
        foreach (string item in keylist)
        {
            if (Player.CurrentLevel.Scene.Contains(item))
            {
                key = item;
                break;
            }
        }

        var resourcePath = string.Empty;

        if (is_static)
        {
            resourcePath = GetObstacleResourceString(table_static, key);
        }
        else
        {
            resourcePath = GetObstacleResourceString(table_dynamic, key);
        }

        UnityEngine.Object fab = null;
        if (resourcePath != string.Empty)
        {
            fab = Resources.Load(resourcePath);
            if(fab == null)
                Debug.LogWarning("Failed to load obstacle: " + resourcePath + " for scene: " + Player.CurrentLevel.Scene);

            return this.InstantiateObject((GameObject)fab, parentObj: _instantiatedObjectContainer);
        }
        else
        {
            Debug.LogError("Could not find " + (is_static ? "static" : "dynamic") + " obstacle for Scene: " + Player.CurrentLevel.Scene);
        }
        return null;
    }
    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so the index runs from 0 to count
    /// minus one; street's three entries give 0, 1 or 2, for a path like
    /// brawl_prefabs/obstacles/street_obstacle_static02.
    /// </summary>
    string GetObstacleResourceString(Dictionary<string, string[]> obstacles, string key)
    {
    	if (obstacles.ContainsKey(key))
        {
            var num_obstacles = obstacles[key].Count();
            var obstacle_index = Random.Range(0, num_obstacles);
            
            var resourcePath = "brawl_prefabs/obstacles/" + obstacles[key][obstacle_index];
            
            return resourcePath;
        }        
        return string.Empty;
    }
    /// <summary>
    /// Binds the instance to the node as a Unit, hooks its callbacks and files it under
    /// units[playerSide], which must be 0 to 3. Facing: a node's override angle is added; otherwise
    /// side 0 faces the nearest enemy deployment tile and every other side the nearest player tile,
    /// and with no tile it takes a random turn of 0, 90, 180 or 270 degrees.
    /// </summary>
    private Unit NodifyUnit(CrewMemberInstance type, GameObject unitFab, TileNode node)
    {
        Unit unit = NaviUnit.InitResourceUnit(unitFab, node.mapnav, node) as Unit;

        unit.SetUnitType(type);
        unit.Init(Context.brawl.OnUnitEvent);

        unit.OnMoveToNextNode += UnitHelpers.UnitLookAt;
        unit.name = type.Id;
        units[unit.playerSide].Add(unit);

        if (node.UseOverrideRotation)
        {
            unit.transform.localEulerAngles += new Vector3(0, node.OverrideRotation, 0);
        }
        else
        {
            var deploymentTile = SpatialHelpers.FindClosest(unit.playerSide == 0 ? m_EnemyDeploymentTiles : m_PlayerDeploymentTiles, node.transform);
            if (deploymentTile != null)
            {
                UnitHelpers.UnitLookAt(unit, deploymentTile.transform, 0.1f);
            }
            else
            {
                int rotation = UnityEngine.Random.Range(0, 4);
                unit.transform.localEulerAngles += new Vector3(0, rotation * 90, 0);
            }
        }

        return unit;
    }

    /// <summary>
    /// Maps each spawned crew member's Id to its start tile; filled by SpawnCrewMember.
    /// </summary>
    public Dictionary<string, TileNode> TileBySpawnedCrewName { get; set; }
    /// <summary>
    /// Returns false with unit null only when at_node is null. The prefab is loaded by template Id
    /// from brawl_prefabs/cards; a null ai leaves the unit without an AI graph.
    /// </summary>
    public bool SpawnUnit(CrewMemberInstance type, TileNode at_node, string ai, out Unit unit)
    {
        if (at_node != null)
        {
            Debug.Log("Creating " + type.Id);
            var unitFab = this.InstantiateObject((GameObject)Resources.Load("brawl_prefabs/cards/" + type.Id),
                                                                     parentObj: _instantiatedObjectContainer);

            unit = NodifyUnit(type, unitFab, at_node);

            string[] gear = type.Gear;
            foreach (string item_id in gear)
            {

                // Each gear prefab is instantiated only so BoneAttachment can copy it onto the
                // unit; the temporary copy is then destroyed.
                var gear_item = this.InstantiateObject((GameObject)Resources.Load("brawl_prefabs/cards/" + item_id),
                                                                                parentObj: _instantiatedObjectContainer);
                BoneAttachment.ShowAttachment(unitFab, gear_item);

                // destroy it, we just needed to copy the fab
                UnityEngine.Object.Destroy(gear_item);
            }

            if (ai != null)
            {
                // Attach AI script and initialise it
                var script = unitFab.AddComponent<Pelvivio.GraphScript.GraphScriptComponent>();

                // The prefix is dropped before lookup, so jester_brute and brute both load
                // graphs/ai/ai_brute.jgs.
                if (ai.StartsWith("jester_"))
                {
                    ai = ai.Replace("jester_", string.Empty);
                }

                var path = "graphs/ai/ai_" + ai + ".jgs";
                script.GraphScript = Resources.Load<Pelvivio.GraphScript.GraphTemplate>(path);

                if (script.GraphScript == null)
                {
                    Debug.LogError("Failed to instantiate ai with graph " + path);
                }

                script.ManualUpdate = true; // To allow pausing when a message box is spawned over the top
                script.ExternalVariables = new Pelvivio.GraphScript.Processor.ExternalVariable[0];
                script.StartNodeToMessagesPairs = new Pelvivio.GraphScript.GraphScriptComponent.StartNodeToMessagesPair[0];
                // The component starts disabled, yet Initialise still runs so the graph is
                // resolved before anything drives it.
                script.enabled = false;
                script.Initialise(); //forces all graphs to do complete variable resolution
            }

            return true;
        }
        unit = null;
        return false;
    }

    /// <summary>
    /// Drains the pending queue front first into free enemy deployment tiles, stopping when either
    /// runs out; the template id doubles as the AI graph name.
    /// </summary>
    public void CheckEnemiesToSpawn()
    {
        TileNode tile = FindUnoccupiedNode(m_EnemyDeploymentTiles);
        while (tile != null && m_EnemiesToSpawn.Count > 0)
        {
            string ai = m_EnemiesToSpawn[0];
            Unit unit;
            if (SpawnUnit(new CrewMemberInstance(Configure.EnemyTemplates[m_EnemiesToSpawn[0]], PelvivioMetrics.GetUtcTimeTruncated()), tile, ai, out unit) == true)
            {
                m_EnemiesToSpawn.RemoveAt(0);
            }

            tile = FindUnoccupiedNode(m_EnemyDeploymentTiles);
        }
    }

    /// <summary>
    /// Returns the first tile in list order with no units on it, or null when the list is empty or
    /// fully occupied.
    /// </summary>
    private static TileNode FindUnoccupiedNode(List<TileNode> tile_node_list)
    {
        for (int i = 0; i < tile_node_list.Count; i++)
        {
            if (tile_node_list[i].units.Count == 0)
                return tile_node_list[i];
        }
        return null;
    }

    /// <summary>
    /// When no enemy tile is free, SpawnUnit gets a null node and refuses, and the id is queued for
    /// CheckEnemiesToSpawn to place once a tile empties, for example after RemoveUnit clears its
    /// node.
    /// </summary>
    public void SpawnEnemies(Level level)
    {
        foreach (string id in level.EnemiesToSpawn)
        {
            string ai = id;

            Unit unit;
            if (!SpawnUnit(new CrewMemberInstance(Configure.EnemyTemplates[id], PelvivioMetrics.GetUtcTimeTruncated()), FindUnoccupiedNode(m_EnemyDeploymentTiles), ai, out unit))
            {
                m_EnemiesToSpawn.Add(id);
            }
        }
    }

    /// <summary>
    /// A non-empty required list replaces the roster, and only the first PlayerSpawnPointCount ids
    /// are taken: with 3 spawn points and a 5-member roster, the first 3 spawn. Roster ids reuse
    /// the player's own instance; others get a fresh one from CrewTemplates.
    /// </summary>
    public void SpawnCrew(Level level)
    {
        string[] playerCrew = Player.CrewRoster;

        string[] requiredCrew = level.RequiredPlayerCrewMembers.Count > 0 ? level.RequiredPlayerCrewMembers.ToArray() : playerCrew;

        List<CrewMemberInstance> spawnableCrew = new List<CrewMemberInstance>();
        int playerCrewCount = 0;

        foreach (string id in requiredCrew)
        {
            if (playerCrewCount < level.PlayerSpawnPointCount)
            {
                if (playerCrew.Contains(id))
                {
                    spawnableCrew.Add(Player.GetCrewMember(id));
                }
                else
                {
                    spawnableCrew.Add(new CrewMemberInstance(Configure.CrewTemplates[id], PelvivioMetrics.GetUtcTimeTruncated()));
                }
                ++playerCrewCount;
            }
        }

        TileNode tile = FindUnoccupiedNode(m_PlayerDeploymentTiles);
        // Members are placed front first into free player tiles; any left when tiles run out are
        // not spawned.
        while (tile != null && spawnableCrew.Count > 0)
        {
            if (SpawnCrewMember(spawnableCrew[0], tile) == true)
            {
                spawnableCrew.RemoveAt(0);
            }

            tile = FindUnoccupiedNode(m_PlayerDeploymentTiles);
        }
    }
    /// <summary>
    /// Dictionary.Add throws on a repeated Id, so each crew member can be spawned once per OnAwake.
    /// </summary>
    public bool SpawnCrewMember(CrewMemberInstance crewMember, TileNode tile)
    {
        Unit unit;
        if (SpawnUnit(crewMember, tile, null, out unit) == true)
        {
            TileBySpawnedCrewName.Add(crewMember.Id, tile);
            unit.SpawnHealthRegenTimer();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Each knocked-out unit goes through RemoveUnit, leaving both units and its tile before being
    /// destroyed.
    /// </summary>
    public void RemoveDeadUnits()
    {
        foreach (List<Unit> list in knocked_out_units)
        {
            foreach (Unit obj in list)
            {
                RemoveUnit(obj);
            }
            list.Clear();
        }
    }
    /// <summary>
    /// Taking the unit off its node's list frees that tile for FindUnoccupiedNode and the spawn
    /// loops.
    /// </summary>
    public void RemoveUnit(Unit u)
    {
        units[u.playerSide].Remove(u);
        u.LinkWith(null);
        if (u.node != null)
        {
            u.node.units.Remove(u);
        }
        UnityEngine.Object.Destroy(u.gameObject);
    }


    BrawlContext Context;
    // Variables

    private GameObject _mapFab;
    private GameObject _scene;

    GameObject _instantiatedObjectContainer;

    /// <summary>
    /// Enemy template ids that found no free tile in SpawnEnemies, in arrival order.
    /// </summary>
    List<string> m_EnemiesToSpawn = new List<string>();
    List<TileNode> m_PlayerDeploymentTiles = new List<TileNode>(10);
    List<TileNode> m_EnemyDeploymentTiles = new List<TileNode>(10);

    //***************************************************

    public static List<Unit>[] units = 
        new List<Unit>[] { new List<Unit>(), new List<Unit>(), new List<Unit>(), new List<Unit>() };
    /// <summary>
    /// Static and shared by every instance, indexed by playerSide like units; drained by
    /// RemoveDeadUnits.
    /// </summary>
    public static List<Unit>[] knocked_out_units = 
        new List<Unit>[] { new List<Unit>(), new List<Unit>(), new List<Unit>(), new List<Unit>() };
    public static List<Unit> units_to_revive = new List<Unit>();
}
