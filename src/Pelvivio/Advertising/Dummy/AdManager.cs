namespace Pelvivio.Advertising.Dummy
{
	/// <summary>
	/// The ad manager for platforms without adverts: it creates none (callers handle a null
	/// advert as a failure).
	/// </summary>
	public class AdManager : AdManagerInterface
	{
		public Advert CreateAd(EAdEntryPoint entry_point)
		{
			return null;
		}

		public void Enable()
		{
		}

		public void Disable()
		{
		}
	}
}
