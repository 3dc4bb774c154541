/*
 * Runs a tutorial step for the lifetime of this object. Awake starts the chosen pooch voice line,
 * presses an optional button, hides every UIHideable under "brawl_ui" and announces the tutorial
 * start. OnDestroy stops the audio, tracks the time spent, sends the end messages and shows the
 * widgets again. Only the latest pooch clip is tracked, and each new clip stops the previous one.
 */
using UnityEngine;
using UnityEngine.UI;


public class PoochTutorials : MonoBehaviour
{
	public enum PoochStartTalk
	{
		None,
		HappyLoop,
		SadLoop,
		HappyShort,
		SadShort,
	}

	public PoochStartTalk m_StartTalk;
	public Button m_button_to_click_on_start = null;
	private AudioClip m_CurrentPoochAudio;

	public string m_avametrics_tracking_name = string.Empty;
	private float m_StartShowingTime;


	void Awake()
	{
		// None plays no voice line.
		switch(m_StartTalk)
		{
		case PoochStartTalk.HappyLoop: OnAudioHappyPoochLoop(); break;
		case PoochStartTalk.SadLoop: OnAudioSadPoochLoop(); break;
		case PoochStartTalk.HappyShort: OnAudioHappyPoochShort(); break;
		case PoochStartTalk.SadShort: OnAudioSadPoochShort(); break;
		}

		if (m_button_to_click_on_start != null)
		{
			m_button_to_click_on_start.onClick.Invoke();
		}

		SetBrawlUiActive(false);

		TutorialStart();
	}

	private void SetBrawlUiActive(bool active)
	{
		GameObject brawl_gui = GameObject.Find("brawl_ui");
		if (brawl_gui != null)
		{
			// Passing true includes inactive widgets, so the ones hidden at start are found again
			// when they are re-shown.
			UIHideable[] widgets = brawl_gui.transform.GetComponentsInChildren<UIHideable>(true);
			foreach (UIHideable widget in widgets)
			{
				widget.gameObject.SetActive(active);
			}
		}
	}
	
	void OnDestroy()
	{
		TutorialEnd();
	}

	public void OnAudioHappyPoochLoop()
	{
		StopPoochAudio();
		m_CurrentPoochAudio = AudioController.PlaySound("pooch_tutorial_happy_loop", SoundLoopType.Looped);
	}

	public void OnAudioSadPoochLoop()
	{
		StopPoochAudio();
		m_CurrentPoochAudio = AudioController.PlaySound("pooch_tutorial_sad_loop", SoundLoopType.Looped);
	}

	public void OnAudioHappyPoochShort()
	{
		StopPoochAudio();
		m_CurrentPoochAudio = AudioController.PlaySound("pooch_tutorial_happy_short", SoundLoopType.Once);
	}

	public void OnAudioSadPoochShort()
	{
		StopPoochAudio();
		m_CurrentPoochAudio = AudioController.PlaySound("pooch_tutorial_sad_short", SoundLoopType.Once);
	}

	public void StopPoochAudio()
	{
		if (m_CurrentPoochAudio != null)
		{
			SoundPlayer.Stop(m_CurrentPoochAudio);
		}
	}

	public void TutorialStart()
	{
		Pelvivio.Messaging.SendMessage("PoochTutorialStart");
		Pelvivio.Messaging.SendMessage("DisableCrewSelection");

		// Real time is used, so the measured duration still counts while the time scale is 0.
		m_StartShowingTime = Time.realtimeSinceStartup;
	}

	public void TutorialEnd()
	{
		// Tracking needs a name and a recorded start time. Elapsed time is in milliseconds, so a
		// start at 12.5 s and an end at 15.25 s give 2750.
		if (m_avametrics_tracking_name != string.Empty && m_StartShowingTime > 0f)
		{
			int elapsed = (int) ((Time.realtimeSinceStartup - m_StartShowingTime) * 1000);
			PelvivioMetrics.TrackTutorialStep(m_avametrics_tracking_name, elapsed);
		}

		StopPoochAudio();

		Pelvivio.Messaging.SendMessage("PoochTutorialEnd");
		Pelvivio.Messaging.SendMessage("MapTutorialFinished");
		Pelvivio.Messaging.SendMessage("EnableCrewSelection");
		SetBrawlUiActive(true);

	}
}
