/// <summary>
/// The Amazon account login. No Amazon account can be connected in this build: never connected,
/// and no access token.
/// </summary>
public static class PelvivioAmazonLogin
{
	private static string ms_AccessToken = null;

	public static bool Connected { get { return ms_AccessToken != null; } }

	public static string AccessToken { get { return ms_AccessToken; } }

	/// <summary>
	/// Forgets the token after the server refused it.
	/// </summary>
	public static void ResetAccessToken()
	{
		ms_AccessToken = null;
	}
}
