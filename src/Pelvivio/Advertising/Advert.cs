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
			if (m_Status != EStatus.Preload)
			{
				return;
			}
			m_Status = EStatus.Loading;
			// No ad network answers.
			m_Status = EStatus.Failure;
		}

		/// <summary>
		/// Shows the advert if it is Ready, which it never becomes here.
		/// </summary>
		public void Show()
		{
			if (m_Status != EStatus.Ready)
			{
				return;
			}
			m_Status = EStatus.Showing;
		}
	}

} // namespace Pelvivio.Advertising
