namespace Pelvivio.Advertising
{
	/// <summary>
	/// Values are numbered explicitly, so they stay fixed even if members are reordered.
	/// </summary>
	public enum EStatus
	{
		Preload = 0,
		Loading = 1,
		Ready = 2,
		Showing = 3,
		Dismissed = 4, // Terminating state
		Failure = 5, // Terminating state
	}

	public enum EAdEntryPoint
	{
		Startup,
		StartScreen,
	}

	public interface AdManagerInterface
	{
		Advert CreateAd(EAdEntryPoint entry_point); // Should handle ad stacking, etc
		void Enable();
		void Disable(); // Should not kill any outstanding ad requests
	}

} // namespace Pelvivio.Advertising
