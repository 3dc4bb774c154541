/*
 * Runs the start screen sequence. Start shows the intro and plays its opening sound. After a short
 * delay, a touch or the intro-done callback switches to the start scene. StartMusic sends
 * "OnEnterStartScreen" at most once, guarded by m_musicStarted.
 */
using UnityEngine;
using Pelvivio;

public class PelvivioScreenSounds : MonoBehaviour 
{
    public GameObject m_PelvivioIntro = null;
    public GameObject m_StartScene = null;

    private bool	m_musicStarted = false;
    /// <summary>
    /// Seconds counted down in Update before touches are accepted, so a touch right at launch does
    /// not skip the intro.
    /// </summary>
    private float	m_startTouchDelay = 0.2f;
	// Use this for initialization
	void Start () {
		m_musicStarted = false;
        SoundPlayer.CheckInitialized();
		m_StartScene.SetActive(false);
        m_PelvivioIntro.SetActive(true);
        AudioController.PlaySound("start_screen_p1", SoundLoopType.Once,1.0f);
	}
	
	// Update is called once per frame
	void Update () {
		if( m_startTouchDelay > 0.0f ) {
			m_startTouchDelay -= Time.deltaTime;
		}
		else if( BrawlTouch.IsTouching() )
		{
            EnableSplash();
			// Disabling the component stops Update, so a touch triggers the switch only once.
			enabled = false;
		}	
	}
	void Destroy() {
	}

    private void _OnStartIntroMusic()
    {
        StartMusic();
    }
    private void _OnPelvivioIntroDone()
    {
        EnableSplash();
    }

	private void EnableSplash()
	{
		StartMusic();
		m_PelvivioIntro.SetActive(false);
		m_StartScene.SetActive(true);
	}
	private void StartMusic()
	{
		if(!m_musicStarted)
		{
			Messaging.SendMessage("OnEnterStartScreen", null);
			m_musicStarted = true;
		}
	}
}
