/// <summary>
/// Authenticates the local user with Unity's Social API when the component starts, and on success
/// keeps the user's id as AccessToken. Connected returns false regardless.
/// </summary>
public class UnitySocialServices : UnityEngine.MonoBehaviour
{
	private static string	ms_AccessToken;
	private static bool		_authenticated = false;

	public static bool Connected { get { return false; } }
	public static string AccessToken { get { return ms_AccessToken; } }
	
	void Start() 
	{
		UnityEngine.Social.localUser.Authenticate((bool success) => { AuthenticationDone(success); });
	}
	
	private void AuthenticationDone(bool success)
	{
		if(success) 
		{
			_authenticated = true;
			ms_AccessToken = UnityEngine.Social.localUser.id;
		}
		else
		{
			Pelvivio.Debug.Log("UnitySocialServices.AuthenticationDone: Authentication failed."); 
		}
	}
}
