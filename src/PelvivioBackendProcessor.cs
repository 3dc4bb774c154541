/*
 * Starts the static backend in Awake, pumps its queue in Update and shuts it down in OnDestroy;
 * only the instance that started it shuts it down, but every instance pumps while the static flag
 * is set.
 */
using UnityEngine;
using Pelvivio.JSON;



public class PelvivioBackendProcessor : MonoBehaviour
{

	public string m_Game;

	private static bool ms_Initialised = false;
	private bool m_StartedBackend = false;

	void Awake()
	{
		Pelvivio.Debug.Assert(!ms_Initialised, "There should only ever be one PelvivioBackendProcessor!");

		if (!ms_Initialised)
		{
			ms_Initialised = true;
			m_StartedBackend = true;
			PelvivioBackend.Startup(m_Game);
		}
	}
	void OnDestroy()
	{
		if (m_StartedBackend)
		{
			PelvivioBackend.Shutdown();
			ms_Initialised = false;
		}
	}

	void Update()
	{
		if (ms_Initialised)
		{
			PelvivioBackend.ProcessRequests();
		}
	}
}
