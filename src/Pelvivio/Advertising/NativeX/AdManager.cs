namespace Pelvivio.Advertising.NativeX
{
	/// <summary>
	/// The NativeX ad manager. The NativeX SDK is not part of this build (PELVIVIO_NATIVEX_ENABLED is
	/// not defined), so initialisation fails when the manager is first enabled, and the adverts it
	/// creates fail to load.
	/// </summary>
	public class AdManager : AdManagerInterface
	{
		private NativeXStatus m_Status = NativeXStatus.Uninitialized;

		public Advert CreateAd(EAdEntryPoint entry_point)
		{
			return new Advert();
		}

		public void Enable()
		{
			if (m_Status == NativeXStatus.Uninitialized)
			{
				m_Status = NativeXStatus.PendingInitialization;
				// No SDK to initialise.
				m_Status = NativeXStatus.InitializeFailed;
				Debug.Log("NativeX: initialisation failed, no SDK in this build");
			}
		}

		// Outstanding ad requests are left alone.
		public void Disable()
		{
		}
	}
}
