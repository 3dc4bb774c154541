namespace Pelvivio.Advertising
{
	/// <summary>
	/// One advert request. No ad network can be reached from this build, so loading fails: an
	/// advert goes from Preload to Failure when it starts loading, and is never Ready to show.
	/// </summary>
	public class Advert
	{
		private EStatus m_Status = EStatus.Preload;

		public EStatus Status
		{
			get { return m_Status; }
		}

		public void StartLoading()
		{
			// No ad network answers.
			m_Status = EStatus.Failure;
		}

		/// <summary>
		/// Does nothing: only a Ready advert is shown, and none becomes Ready here.
		/// </summary>
		public void Show()
		{
		}
	}

} // namespace Pelvivio.Advertising
