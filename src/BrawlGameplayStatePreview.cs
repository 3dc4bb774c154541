/*
 * Runs the deployment phase before a fight. On entry it desaturates the view, lowers the music's
 * low-pass cutoff, zooms out, and builds one deploy menu for each player deployment tile, stored
 * in a dictionary keyed by tile. After a 0.5 s intro delay the UI and menus appear. From then on,
 * a tap on a deployment tile presses that tile's menu button, and any other tap closes all menus.
 * OnStartExitTransition hides menus and markers and starts a 0.6 s eased blend of zoom, camera
 * position, saturation and cutoff back to battle values, then switches to the human-player state.
 * A message registered in OnEnter and removed in OnExit hides the menus while a modal is open.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * Allows players to drop units on deployment tiles
 * */
public class BrawlGameplayStatePreview : BrawlGameplayState, IBrawlGameplayState
{
	TileNode m_selectedDeploymentTile;
	GameObject m_menuDeploy;

	// one deploy menu for each deployment tile
	List<TileNode> m_deploymentTiles;
	Dictionary<TileNode, GameObject> m_deployMenues;

	/// <summary>
	/// State for the exit blend: the camera's start and target positions, the elapsed time, the
	/// duration, and the zoom at the moment the blend starts.
	/// </summary>
	bool m_inExitTrans;
	Vector3 m_exitCamStartPos;
	/// <summary>
	/// A zero target means the camera does not move during the exit blend; a target is set only
	/// when the current side has a unit.
	/// </summary>
	Vector3 m_exitCamTargetPos = Vector3.zero;
	float m_exitTimer;
	float m_exitTransTime;
	float m_exitTransStartOrtho;

	float m_introTimer;
	bool m_inEnterTrans;

	ColorCorrectionCurves m_colorCurve;
	/// <summary>
	/// Cutoff values for the music low-pass filter: the minimum muffles the music during preview,
	/// and the exit blend raises it to the maximum.
	/// </summary>
	float m_lowPassMin = 500.0f;
	float m_lowPassMax = 22000.0f;

	public BrawlGameplayStatePreview(BrawlContext c) : base(c)
	{

	}

	public void OnEnter()
	{
		// activate / deactivate panels
		Context.brawlGameplay.PanelBrawl.SetActive(false);
		Context.brawlGameplay.PanelPreview.SetActive(true);
		Context.brawl.m_inventory.SetShopButtonEnabled(true);

		Context.brawlMarkers.ShowDeploymentMarkers();

		// bw
		m_colorCurve = PelvivioCamera.ActiveCamera.GetComponent<ColorCorrectionCurves>();
		// A saturation of 0.2 makes the preview nearly black and white; the exit blend raises it
		// toward 1.
		m_colorCurve.saturation = 0.2f;
		m_colorCurve.UpdateParameters();

		// lowpass filter
		AudioController.ACInstance.SetMusicLowpassFilter(m_lowPassMin);

		m_deploymentTiles = Context.brawlScene.GetPlayerDeploymentTiles();

		m_deployMenues = new Dictionary<TileNode, GameObject>();

		foreach(TileNode tile in m_deploymentTiles)
		{
			// Each menu is created from the prefab, initialised with this state and its tile, and
			// parented under the brawl object while keeping its local transform.
			GameObject menu_go = Object.Instantiate(Context.brawlGameplay.DeployMenuPrefab);
			BrawlDeployMenu menu = menu_go.GetComponent<BrawlDeployMenu>();
			menu.OnInit(Context, this, tile);

			m_deployMenues.Add(tile, menu_go);

			menu_go.transform.SetParent(Context.brawl.transform, false);
		}

		Context.brawlGameplay.PreviewFightButton.SetActive(false);

		// zoom out to a bit above level ortho, regular zoom level for preview mode
		PelvivioCamera.ActiveCamera.orthographicSize = PelvivioCamera.MaxOrthographic * 0.85f;

		// center camera view
		m_exitCamTargetPos = Vector3.zero;

		UpdateFightButtonStatus();

		m_inExitTrans = false;

		// The UI and menus appear only after this 0.5 s countdown runs out in OnUpdate.
		m_introTimer = 0.5f;
		m_inEnterTrans = true;

		// This registration is paired with the deregistration in OnExit, so the callback stops
		// once the state is left.
		Pelvivio.Messaging.RegisterMessage("ModalActiveUpdated", OnModalActiveUpdated);
	}

	private void OnModalActiveUpdated(Dictionary<string, Pelvivio.Messaging.MessageData> args)
	{
		// While a modal is open, the menus are closed and hidden at once; when the modal closes
		// they are shown again.
		if(ModalActive.State)
		{
			// close and hide
			CloseAndHideDeployMenues(null, true);
		}
		else
		{
			// show
			ShowDeployMenues();
		}
	}

	public void OnExit()
	{
		bool is_story_level = (Player.CurrentLevel.LevelNumber != -1);
		Context.brawlGameplay.PanelBrawl.SetActive(is_story_level);

		// slowmo off...
		Time.timeScale = 1.0f;

		if(PelvivioCamera.ActiveCamera != null)
		{
			PelvivioCamera.ActiveCamera.orthographicSize = PelvivioCamera.BrawlStartOrthographic;
		}

		// Menus are created anew on each entry, so they are destroyed here; otherwise the old ones
		// would stay in the scene.
		foreach(GameObject go in m_deployMenues.Values)
		{
			Object.Destroy(go);
		}
		m_deployMenues.Clear();

		// lowpass filter
		AudioController.ACInstance.SetMusicLowpassFilter(m_lowPassMax);

		Pelvivio.Messaging.SendMessage("OnBrawlPreviewExit", null);
		Pelvivio.Messaging.DeRegisterMessage("ModalActiveUpdated", OnModalActiveUpdated);
	}

	public void OnStartExitTransition()
	{
		m_inExitTrans = true;

		m_exitTimer = 0.0f;
		m_exitTransTime = 0.6f;
		m_exitTransStartOrtho = PelvivioCamera.ActiveCamera.orthographicSize;

		Context.brawlGameplay.PanelPreview.SetActive(false);
		Context.brawl.m_inventory.SetShopButtonEnabled(false);
		CloseAndHideDeployMenues(null, false);
		Context.brawlMarkers.ClearDeploymentMarkers();
		Context.brawlGameplay.HideUI(true);

		foreach(Unit u in BrawlScene.units[0])
		{
			u.RemoveHealthRegenTimer();
		}

		// The camera target is the current position moved by the first unit's offset from the
		// look-at point, so that unit is framed when the blend ends. With no units the target
		// stays zero and the camera stays put.
		if(BrawlScene.units[Context.brawlGameplay.CurrentPlayerId].Count > 0)
		{
			Unit firstUnit = BrawlScene.units[Context.brawlGameplay.CurrentPlayerId][0];
			m_exitCamStartPos = PelvivioCamera.ActiveCamera.transform.position;
			Vector3 difFromPlane = PelvivioCamera.GetLookAtDifFromPlane(firstUnit.transform.position);
			m_exitCamTargetPos = m_exitCamStartPos + difFromPlane;
		}
	}

	public void OnUpdate()
	{
		if(m_inEnterTrans)
		{
			if(m_introTimer > 0.0f)
			{
				m_introTimer -= Time.deltaTime;
			}
			else
			{
				m_inEnterTrans = false;
				Context.brawlGameplay.ShowUI(true);

				ShowDeployMenues();
			}
		}
		else if(m_inExitTrans)
		{
			if(m_exitTimer < m_exitTransTime)
			{
				m_exitTimer += Time.deltaTime;

				// f is the eased progress of the exit blend, and every blended value below is
				// driven by it.
				float f = PelvivioUtils.EaseInOutQuad(m_exitTimer,0.0f,1.0f,m_exitTransTime);

				// orthoDif is the target zoom minus the starting zoom. For example, starting at 10
				// with a battle zoom of 6 gives a difference of -4, so at f = 0.5 the size is 8.
				float orthoDif = -(m_exitTransStartOrtho - PelvivioCamera.BrawlStartOrthographic);
				float newOrtho = m_exitTransStartOrtho + orthoDif*f;

				// move cam
				if(m_exitCamTargetPos != Vector3.zero)
				{
					PelvivioCamera.ActiveCamera.transform.position = Vector3.Lerp(m_exitCamStartPos, m_exitCamTargetPos, f);
				}

				// the actual transition
				PelvivioCamera.ActiveCamera.orthographicSize = newOrtho;

				// col correction -> turn off bw
				m_colorCurve.saturation = f;
				m_colorCurve.UpdateParameters();

				// lowpass filter
				float lowPassCutoff = m_lowPassMin + f*(m_lowPassMax - m_lowPassMin);
				AudioController.ACInstance.SetMusicLowpassFilter(lowPassCutoff);
			}
			else
			{
				// exit transition done, switch state
				Context.brawlGameplay.ChangeState(BrawlGameplay.State.HumanPlayerUpdate);
			}
		}
		else
		{
			HandleInput();
		}
	}

	void HandleInput()
	{
		Vector3 world_pos;
		TileNode node = null;
		bool touchDetected = Context.brawlGameplay.CheckTouchInput(out world_pos, out node, onlyFilterTiles : true);

		bool hit_nothing = false;
		if(touchDetected)
		{
			if(node != null)
			{
				// Only deployment tiles have menus; a tap on any other tile, or a tap that hits no
				// tile, closes every menu.
				if(m_deploymentTiles.Contains(node))
				{
					Debug.Log ("hit deployment tile!");
					m_deployMenues[node].GetComponent<BrawlDeployMenu>().OnMainButtonPress();
				}
				else
				{
					hit_nothing = true;
				}
			}
			else
			{
				hit_nothing = true;
			}

			if(hit_nothing)
			{
				CloseDeployMenues(null);
			}
		}
	}

	/// <summary>
	/// A menu passed as the exception is left as it is; passing null affects every menu.
	/// </summary>
	public void CloseDeployMenues(GameObject exception = null)
	{
		foreach(GameObject go in m_deployMenues.Values)
		{
			if(exception != go)
			{
				BrawlDeployMenu d = go.GetComponent<BrawlDeployMenu>();
				d.Close();
			}
		}
	}

	public void CloseAndHideDeployMenues(GameObject exception = null, bool immediate = false)
	{
		foreach(GameObject go in m_deployMenues.Values)
		{
			if(exception != go)
			{
				BrawlDeployMenu d = go.GetComponent<BrawlDeployMenu>();
				d.CloseAndHide(immediate);
			}
		}
	}

	public void ShowDeployMenues(GameObject exception = null)
	{
		// Showing is skipped while a modal is active; the modal-closed message shows the menus
		// again later.
		if(!ModalActive.State)
		{
			foreach(GameObject go in m_deployMenues.Values)
			{
				if(exception != go)
				{
					BrawlDeployMenu d = go.GetComponent<BrawlDeployMenu>();
					d.ShowMainButton();
				}
			}
		}
	}

	void UpdateFightButtonStatus()
	{
		// The fight button is turned on whatever the counts are; they are only logged.
		Debug.Log("UpdateFightButtonStatus m_deploymentTiles.Count: " + m_deploymentTiles.Count + " TileBySpawnedCrewName.Count: " + Context.brawlScene.TileBySpawnedCrewName.Count);

		Context.brawlGameplay.PreviewFightButton.SetActive(true);
	}
}
