/*
 * Checks the map code against the shipped sample map. It parses the TMX asset, rebuilds it in an
 * edit-mode viewer, reads its layers and tile names, finds paths over its Walkable layer, drives
 * the AStarTest grid with simulated mouse and keys, and counts the hex gizmo lines. LoadSample
 * gives three of the tests their own freshly parsed asset. Dispose undoes the engine state these
 * tests change before the base class quits and deletes the data folder.
 */
using Pelvivio.Map;
using UnityEngine;
using Xunit;

public class TmxTests : GameTest
{
	// The shipped 6x5 map (file coordinates; stored X = 5 - x): walls at x=2 y=0..2 (the first flipped H+V) and
	// around the corner cell (5,3), which is walkable but walled off.
	static Asset LoadSample()
	{
		Asset asset = ScriptableObject.CreateInstance<Asset>();
		asset.Deserialize(Resources.Load<TextAsset>("maps/sample.tmx").text);
		return asset;
	}

	/// <summary>
	/// The viewer test leaves isPlaying false, and the A* test leaves input and the SimpleQuad
	/// prefab set; without this reset they would carry into the next test.
	/// </summary>
	public override void Dispose()
	{
		Application.isPlaying = true;
		Input.ResetState();
		Resources.SetPrefab("SimpleQuad", null);
		base.Dispose();
	}

	[Fact]
	public void TmxViewerRebuildsTheMapInEditMode()
	{
		GameObject viewer = new GameObject("viewer");
		TMXViewer tmx = viewer.AddComponent<TMXViewer>();
		tmx.m_Map = LoadSample();
		tmx.m_Update = true;

		// While playing, a frame leaves the viewer empty; only once isPlaying is false do two
		// frames build the single map child.
		FrameLoop.Step();
		Assert.Equal(0, viewer.transform.childCount);

		Application.isPlaying = false;
		FrameLoop.Run(2);
		Assert.Equal(1, viewer.transform.childCount);
		Transform map = viewer.transform.GetChild(0);
		Transform walls = map.Find("Walls");
		// 6 by 5 cells give 30 floor tiles.
		Assert.Equal(30, map.Find("Floor").childCount);
		Assert.Equal(8, walls.childCount);
		Transform flipped = walls.GetChild(0);
		Assert.Equal("Missing_walls_0", flipped.name);
		// The flipped wall sits at file x=2, stored as X = 5 - 2 = 3.
		Assert.Equal(new Vector3(3, 0, 0), flipped.position);
		Assert.Equal(0f, flipped.localRotation.eulerAngles.y, 3);
		Assert.Equal(180f, walls.GetChild(1).localRotation.eulerAngles.y, 3);
	}

	[Fact]
	public void AssetReadsLayersAndTileNames()
	{
		Asset asset = LoadSample();
		Assert.Equal(new[] { "Floor", "Walls", "Walkable" }, asset.GetLayerNames());
		Assert.Null(asset.GetLayer("walls"));
		Asset.Tile wall = asset.GetLayer("Walls")[0];
		Assert.Equal(65, wall.GlobalTileId);
		Assert.True(wall.FlippedHorizontally && wall.FlippedVertically && !wall.FlippedDiagonally);
		// Names are the tileset name plus the offset from that set's first id: 64 gives floor_63,
		// and 70 gives walls_5 if walls start at 65 as the wall tile above does. Id 0 names no
		// tile.
		Assert.Equal("floor_63", asset.GetTileIdFromGlobalId(64));
		Assert.Equal("walls_5", asset.GetTileIdFromGlobalId(70));
		Assert.Null(asset.GetTileIdFromGlobalId(0));
	}

	// A* through the priority queue over the map's Walkable layer.
	[Fact]
	public void NavLayerFindsShortestPathsByMoveType()
	{
		NavLayer nav = new NavLayer(LoadSample().GetLayer("Walkable"));
		// Positions here use stored X, so (3,0) is the wall column and gives -1 below.
		int from = nav.FindTileIndexFromMapPosition(5, 0);
		int to = nav.FindTileIndexFromMapPosition(2, 0);

		int[] path = nav.GetPath(from, to, NavLayer.MoveType.EIGHT_WAY);
		Assert.Equal(6, path.Length);
		Assert.Equal(to, path[path.Length - 1]);
		Assert.Equal(9, nav.GetPath(from, to, NavLayer.MoveType.HV_ONLY).Length);
		// Stored (0,3) is the walled-off corner cell, file (5,3): walkable, yet no path reaches
		// it.
		Assert.Empty(nav.GetPath(from, to, NavLayer.MoveType.D_ONLY));
		Assert.Empty(nav.GetPath(from, nav.FindTileIndexFromMapPosition(0, 3), NavLayer.MoveType.EIGHT_WAY));
		Assert.Equal(new[] { from }, nav.GetPath(from, from, NavLayer.MoveType.EIGHT_WAY));
		Assert.Equal(-1, nav.FindTileIndexFromMapPosition(3, 0));
	}

	[Fact]
	public void AStarTestFindsAPathAroundObstaclesAndNoneToAWalledOffGoal()
	{
		GameObject cameraObject = new GameObject("camera");
		Camera camera = cameraObject.AddComponent<Camera>();
		camera.orthographic = true;
		cameraObject.transform.position = new Vector3(0, 10, 0);
		cameraObject.transform.rotation = Quaternion.Euler(90, 0, 0);

		// The SimpleQuad prefab: a quad that raycasts hit, kept out of the camera's view as an asset is.
		GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		quad.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0);
		quad.transform.position = new Vector3(100, 0, 0);
		Resources.SetPrefab("SimpleQuad", quad);

		GameObject grid = new GameObject("astar");
		// The object stays inactive while the size is set, so the grid is built at activation as 6
		// by 5, giving 30 children.
		grid.SetActive(false);
		AStarTest astar = grid.AddComponent<AStarTest>();
		astar.MapWidth = 6;
		astar.MapHeight = 5;
		grid.SetActive(true);
		Assert.Equal(30, grid.transform.childCount);

		// Children are laid out row by row, so cell (x,y) is child y*6+x.
		System.Func<int, int, Renderer> tile = (x, y) => grid.transform.GetChild(y * 6 + x).GetComponent<Renderer>();
		System.Action<int, int> hover = (x, y) =>
		{
			Input.SetMousePosition(camera.WorldToScreenPoint(tile(x, y).transform.position));
			FrameLoop.Step();
		};
		System.Action<KeyCode> press = key =>
		{
			Input.SetKey(key, true);
			Input.SetKey(key, false);
			FrameLoop.Step();
		};
		System.Func<int> blackTiles = () =>
		{
			int count = 0;
			foreach (Renderer r in grid.GetComponentsInChildren<Renderer>())
				count += r.material.color.Equals(Color.black) ? 1 : 0;
			return count;
		};

		// S marks the start cyan, and a drag with the button held paints walls blue at x=2,
		// y=0..3. G marks the goal, and Space runs the search.
		hover(0, 0);
		press(KeyCode.S);
		Assert.Equal(Color.cyan, tile(0, 0).material.color);
		Input.SetMouseButton(0, true);
		for (int y = 0; y < 4; y++)
			hover(2, y);
		Input.SetMouseButton(0, false);
		Assert.Equal(Color.blue, tile(2, 3).material.color);
		hover(5, 0);
		press(KeyCode.G);
		press(KeyCode.Space);
		// Around the wall through (2,4): 8 steps, the 7 between start and goal painted black.
		Assert.Equal(7, blackTiles());

		// Walling (4,0), (4,1) and (5,1) shuts the goal at (5,0) in, so the search paints nothing
		// black.
		Input.SetMouseButton(0, true);
		hover(4, 0);
		hover(4, 1);
		hover(5, 1);
		Input.SetMouseButton(0, false);
		hover(5, 0);
		press(KeyCode.Space);
		Assert.Equal(0, blackTiles());

		press(KeyCode.T);
	}

	[Fact]
	public void HextestDrawsTwoHexesOfSixSpokes()
	{
		GameObject go = new GameObject("hex");
		go.AddComponent<hextest>();
		// Clearing before and after leaves only this call's lines to count.
		Gizmos.Clear();
		go.SendMessage("OnDrawGizmos");
		Assert.Equal(12, Gizmos.Lines.Count);
		Assert.All(Gizmos.Lines, line => Assert.Equal(0.5f, (line.to - line.from).magnitude, 3));
		Assert.Equal(new Vector3(1, 0, 0), Gizmos.Lines[6].from);
		Assert.Equal(Color.blue, Gizmos.Lines[11].color);
		Gizmos.Clear();
	}
}
