/// <summary>
/// Amazon GameCircle achievements.
/// </summary>
public static class PelvivioAmazonGameCircle
{
	public static void SynchroniseAchievements()
	{
		// Achievements go to the connected Amazon account; none is ever connected in this build
		// (PelvivioAmazonLogin), so there is nothing to send.
	}
}
