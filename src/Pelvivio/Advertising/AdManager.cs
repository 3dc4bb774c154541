namespace Pelvivio.Advertising
{
	/// <summary>
	/// The ad manager for the platform, chosen by Startup. It starts as the Dummy manager, so that it
	/// is never null, also on platforms where Startup leaves it unchanged.
	/// </summary>
	public static class AdManager
	{
		public static AdManagerInterface instance = new Dummy.AdManager();
	}

} // namespace Pelvivio.Advertising
