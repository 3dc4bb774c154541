namespace Pelvivio.Advertising.NativeX
{
	/// <summary>
	/// The NativeX ad manager. The NativeX SDK is not part of this build (PELVIVIO_NATIVEX_ENABLED is
	/// not defined), so initialisation fails whenever the manager is enabled, and the adverts it
	/// creates fail to load.
	/// </summary>
	public class AdManager : AdManagerInterface
	{
		public Advert CreateAd(EAdEntryPoint entry_point)
		{
			return new Advert();
		}

		public void Enable()
		{
			// No SDK to initialise.
			Debug.Log("NativeX: initialisation failed, no SDK in this build");
		}

		// Outstanding ad requests are left alone.
		public void Disable()
		{
		}
	}
}
