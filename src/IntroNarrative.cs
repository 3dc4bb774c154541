/*
 * OnNarrativeStart plays the intro narrative once; OnNarrativeEnd stops that clip only if one was
 * returned.
 */
using UnityEngine;

public class IntroNarrative : MonoBehaviour
{
	AudioClip m_AudioNarrative;
	
	public void OnNarrativeStart()
	{
		m_AudioNarrative = AudioController.PlaySound("intro_narrative", SoundLoopType.Once, 1.0f);
	}

	public void OnNarrativeEnd()
	{
		if (m_AudioNarrative != null)
		{
			SoundPlayer.Stop(m_AudioNarrative);
		}
	}
}
