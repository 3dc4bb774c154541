/// <summary>
/// Bootstraps the services; DontDestroyOnLoad keeps this object across scene loads, so OnDestroy
/// cleanup is not triggered by a scene change.
/// </summary>
public class Startup : UnityEngine.MonoBehaviour
{
	private bool m_FreshInstall;
	
	/// <summary>
	/// Asks for the user again after Facebook sign-in; the reply only replaces ms_ServerUserData
	/// until the next SynchroniseWithServer.
	/// </summary>
	private static void	_OnFacebookInitComplete(System.Collections.Generic.Dictionary<string,Pelvivio.Messaging.MessageData> args)
	{
		// Once facebook has been initialised, refresh the user data from the backend for our FB ID
		PelvivioBackend.Call("getUser?fields=data", new System.Collections.Generic.Dictionary<string,object>(), Player.ReceiveUserDataFromServer, null);

	}
	
	/// <summary>
	/// Awake runs before OnEnable, so the ad manager is created here before OnEnable calls Enable
	/// on it.
	/// </summary>
	private void Awake () 
	{
		// Initialise the Ad Manager ready for use everywhere:
		InitAdvertising();

		UnityEngine.Object.DontDestroyOnLoad(gameObject);

		PelvivioGUIText.InitLocalisation();

		// Ideally everything should be framerate independant, but managing by setting framerate to 60, which
		// keeps lerping speeds etc. as expected, and makes 30hz runtimes 60hz graphics to match the proposals of the design.
		UnityEngine.Application.targetFrameRate = 60;

		// First get the config in case we aren't connected it loads fine from here else
		// Query the backend for item configuration data
		Configure.initConfigNoConnection(null);
		// The config read from disk just above is usable offline; the backend reply reaches
		// Configure.initConfig later.
		PelvivioBackend.CallNoSession("getConfigData?fields=data", "{ \"game\" : \"REDBALL\" }", Configure.initConfig, null);
		
		//Register all avalanche messages
		UserModelAction.RegisterAction( new UserModelActions.SetScore());
		UserModelAction.RegisterAction( new UserModelActions.BuyProduct());
		UserModelAction.RegisterAction( new UserModelActions.UpdateHealth());
		UserModelAction.RegisterAction( new UserModelActions.TakeDamage());
		UserModelAction.RegisterAction( new UserModelActions.UseItem());
		UserModelAction.RegisterAction( new UserModelActions.ConsumePizza());
		UserModelAction.RegisterAction( new UserModelActions.CollectGrind());
		UserModelAction.RegisterAction( new UserModelActions.RemoveSocialMessage());
		UserModelAction.RegisterAction( new UserModelActions.ProvideGateKey());
		UserModelAction.RegisterAction( new UserModelActions.RequestPizza());
		UserModelAction.RegisterAction( new UserModelActions.RequestGateKey());
		UserModelAction.RegisterAction( new UserModelActions.SetPremiumBalance());
		UserModelAction.RegisterAction( new UserModelActions.SetEntitlement());
		
		// Track if this is a Fresh Install:
		m_FreshInstall = !PelvivioFileHelpers.IsExisting( "user.dat", false ); 
		PelvivioMetrics.TrackStartGame(m_FreshInstall);
		
		Player.SetGUIBindings();
		
		// Register for the facebook post init message
		Pelvivio.Messaging.RegisterMessage("FacebookInitialised", _OnFacebookInitComplete);

		// Validate the configuration loaded ok
		Pelvivio.Debug.Assert(	Configure.CrewTemplates.Count > 0, "assertion failed");
		
		PelvivioBackend.UpdateSession();
		// Stays after action registration, since replaying actions.dat builds actions through
		// UserModelAction.ConstructActionList.
		Player.initUserNoConnection(null);
		
		// Initialise the scene manager in order for it to get all of the messages first.
		new SceneManager( gameObject );
		
		// Set the callback below for when we receive the updated user data from the backend:
		PelvivioBackend.Call("getUser?fields=data", new System.Collections.Generic.Dictionary<string,object>(), Player.ReceiveUserDataFromServer, null);

	}

	void OnEnable()
	{
		Pelvivio.Advertising.AdManager.instance.Enable();
	}

	void OnDisable()
	{
		Pelvivio.Advertising.AdManager.instance.Disable();
	}

	void OnDestroy()
	{
		Pelvivio.Utils.Singleton<SceneManager>.Destroy();
		// Deregisters the same static handler registered in Awake.
		Pelvivio.Messaging.DeRegisterMessage("FacebookInitialised", _OnFacebookInitComplete);
	}

	private void InitAdvertising()
	{
		// AMAZON leaves AdManager.instance unchanged; any platform not listed gets the Dummy
		// manager.
		switch ( PelvivioPlatform.GetPlatform() ) 
		{
			case "AMAZON":
				break;
			case "ANDROID":
				Pelvivio.Advertising.AdManager.instance = new Pelvivio.Advertising.NativeX.AdManager();
				break;
			case "IOS":
				Pelvivio.Advertising.AdManager.instance = new Pelvivio.Advertising.NativeX.AdManager();
				break;
			case "UNITY_EDITOR":
				Pelvivio.Advertising.AdManager.instance = new Pelvivio.Advertising.NativeX.AdManager();
				break;
			default:
				Pelvivio.Advertising.AdManager.instance = new Pelvivio.Advertising.Dummy.AdManager();
				break;
		}
	}
}
