/// <summary>
/// Platform constants for the game.
/// Use platform constants when saving data to a metrics server, not all platforms are the same in the way Unity does things
/// so we standardise on a platform definition that works for us.
/// </summary>


public class PelvivioPlatform 
{
	public const string Platform_Amazon = "AMAZON";
	public const string Platform_Android = "ANDROID";
	public const string Platform_IOS = "IOS";
	public const string Platform_Editor = "UNITY_EDITOR";
	// Autobuilder needs to generate different code so we go with that being a clone of the android
	private const string AUTOBUILDER_PLATFORM = "ANDROID";

	/// <summary>
	/// Gets the platform we are running on.
	/// </summary>
	public static string GetPlatform()
	{
		// Every build reports this value regardless of the device, so the other constants are
		// never returned here.
		return AUTOBUILDER_PLATFORM;
	}
}
