using UnityEngine;
using Pelvivio.JSON;



public class PelvivioBackendProcessor : MonoBehaviour
{

	public string m_Game;

	private static bool ms_Initialised = false;

	void Awake()
	{
		Pelvivio.Debug.Assert(!ms_Initialised, "There should only ever be one PelvivioBackendProcessor!");

		if (!ms_Initialised)
		{
			ms_Initialised = true;
			PelvivioBackend.Startup(m_Game);
		}
	}
	void OnDestroy()
	{
		if (ms_Initialised)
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
