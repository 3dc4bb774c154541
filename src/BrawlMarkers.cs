/*
 * Draws the battle's visual markers: attack-range markers chosen by the unit's tile layout,
 * coloured character markers for each side, a tutorial pointer that follows a world position on
 * screen, and deployment tile markers. OnAwake must run before the other methods, because it
 * stores the context, fills the layout-to-marker map and creates the deployment marker list they
 * all use.
 */
using UnityEngine;
using System.Collections.Generic;

public class BrawlMarkers : MonoBehaviour {

	private BrawlContext Context;
	
	public GameObject m_tutorial_pointer;

	public GameObject m_singleTileMarker;
	public GameObject m_deployTileMarker;

	public RadiusMarker m_attackRangeMarker_4;
	public RadiusMarker m_attackRangeMarker_8;
	public RadiusMarker m_attackRangeMarker_hex;
	/// <summary>
	/// Filled in OnAwake with one marker for each of the three tile layouts.
	/// </summary>
	private Dictionary<MapNav.TilesLayout, RadiusMarker> m_attackRangeMarker = new Dictionary<MapNav.TilesLayout, RadiusMarker>();

	private Vector3 m_tutorial_pointer_world_pos;
	private bool m_tutorial_pointer_visible;

	private List<GameObject> m_deploymentMarkers;
	private Dictionary<string, Texture> m_MoveIndicatorTextures;

	public void OnAwake(BrawlContext c)
	{
		Context = c;

		m_attackRangeMarker[MapNav.TilesLayout.Square_4] = m_attackRangeMarker_4;
		m_attackRangeMarker[MapNav.TilesLayout.Square_8] = m_attackRangeMarker_8;
		m_attackRangeMarker[MapNav.TilesLayout.Hex] = m_attackRangeMarker_hex;

		m_deploymentMarkers = new List<GameObject>();
	}
	public void OnDestroy()
	{

	}

	// general move indicator
	public void ShowMoveRangeMarkers(Unit u)
	{
		// The unit's AttackLayout must be Square_4, Square_8 or Hex; any other value has no entry
		// and the lookup throws.
		m_attackRangeMarker[u._unitType.AttackLayout].Show(u.transform.position, u._unitType.AttackRange, Context.brawlGameplay.CurrentPlayerId, Context.brawl.map.tilesLayer);
	}

	public void HideAttackRangeMarkers()
	{
		foreach(KeyValuePair<MapNav.TilesLayout, RadiusMarker> kvp in m_attackRangeMarker)
		{
			kvp.Value.HideAll();
		}
	}

	// character markers
	public void ShowCharacterMarkers()
	{
		// player units
		foreach(Unit u in BrawlScene.units[0])
		{
			// The selected unit is white, fully saturated and has a pulsing health bar. Other
			// player units are blue, or gray when DesaturateIfCannotMove reports that they have no
			// actions left.
			Color blue = new Color(87/255.0f, 171/255.0f, 249/255.0f, 1.0f);
			Color gray = new Color(0.75f, 0.75f, 0.75f, 1.0f);
			Color white = new Color(1,1,1,1f);

			Color c = blue;

			if(u == Context.brawl.SelectedUnit)
			{
				c = white;
				u.setFloatOnMaterials("_Desaturate", 0.0f);
				u.SetHealthBarPulseEnabled(true);
			}
			else
			{
				u.SetHealthBarPulseEnabled(false);

				// Graying applies only when CurrentPlayerId is 0; on any other turn every player
				// unit is set back to full saturation and shown in blue.
				if(DesaturateIfCannotMove(u))
				{
					c = gray;
				}
			}
			u.SetCharacterMarkerColor(c);

		}

		// ai units
		foreach(Unit u in BrawlScene.units[1])
		{
			// Every unit on side 1 is red, whatever its state.
			Color red = new Color(242/255.0f, 11/255.0f, 11/255.0f, 1.0f);
			u.SetCharacterMarkerColor(red);
		}
	}

	// desaturate unit if it can no longer move or attack
	bool DesaturateIfCannotMove(Unit u)
	{
		// A desaturation of 0.7 marks a spent unit, and 0 restores the unit's normal colour.
		if(u.playerSide == Context.brawlGameplay.CurrentPlayerId && Context.brawlGameplay.CanNotAttackOrMove(u))
		{
			u.setFloatOnMaterials("_Desaturate", 0.7f);
			return true;
		}
		else
		{
			u.setFloatOnMaterials("_Desaturate", 0.0f);
		}

		return false;
	}

	// tutorial markers
	public void ShowTutorialPointer(Vector3 worldPos)
	{
		if(m_tutorial_pointer != null)
		{
			m_tutorial_pointer.SetActive(true);
			m_tutorial_pointer_world_pos = worldPos;
			m_tutorial_pointer_visible = true;
		}
	}

	public void HideTutorialPointer()
	{
		if(m_tutorial_pointer != null)
		{
			m_tutorial_pointer.SetActive(false);
			m_tutorial_pointer_visible = false;
		}
	}

	void Update()
	{
		if(m_tutorial_pointer_visible)
		{
			// The pointer is re-projected every frame so that it follows its world point as the
			// camera moves.
			UpdateTutorialPointer();
		}
	}

	void UpdateTutorialPointer()
	{
		if(m_tutorial_pointer != null)
		{
			// The screen coordinates are written straight into the pointer's transform position.
			Vector3 screenPos = PelvivioCamera.ActiveCamera.WorldToScreenPoint(m_tutorial_pointer_world_pos);
			m_tutorial_pointer.transform.position = screenPos;

		}
	}

	// deploy markers
	public void ShowDeploymentMarkers()
	{
		List<TileNode> l = Context.brawlScene.GetPlayerDeploymentTiles();

		// Each call adds new markers without clearing the old ones; ClearDeploymentMarkers hides
		// and destroys them.
		for(int i = 0; i < l.Count; i++)
		{
			TileNode node = l[i];

			GameObject tile_go = Object.Instantiate(m_deployTileMarker);

			// The marker is raised 0.01 above the tile so it draws on top of the tile's surface.
			Vector3 tile_position = node.transform.position + new Vector3(0.0f, 0.01f, 0.0f);

			tile_go.transform.SetParent(transform, false);
			tile_go.GetComponent<TileMarker>().Show(tile_position);

			m_deploymentMarkers.Add(tile_go);
		}
	}

	public void ClearDeploymentMarkers()
	{
		// The list exists only after OnAwake has run.
		if(m_deploymentMarkers != null) {

			foreach(GameObject m in m_deploymentMarkers)
			{

				m.GetComponent<TileMarker>().Hide();
				Object.Destroy(m);
			}
			
			m_deploymentMarkers.Clear();
		}
	}
}
