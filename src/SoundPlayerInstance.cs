/*
 * One pooled audio channel: an AudioSource plus an isFree flag that SoundPlayer reads when picking
 * a channel. Play marks it busy and, for one-shot clips, starts a timer that frees it when the
 * clip should end. Stop cancels any such timer and frees the channel at once.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

//-------------------------------------------
public class SoundPlayerInstance : MonoBehaviour
{
	public static string defName = "SoundPlayerInstance", busyNameOnce = "SoundPlayerInstance (Playing)", busyNameLooped = "SoundPlayerInstance (Looping)";
	
	public AudioSource audioSource;
	public bool isFree = true;
	
	//---------------------------------------------------
	public void Play(AudioClip clip, SoundLoopType type = SoundLoopType.Once, float volume = 1f, float pan = 0f, float pitch = 1f, float seekTime = 0f, AudioMixerGroup group = null)
	{
		SetFree(false, type);
		
        audioSource.loop = type == SoundLoopType.Looped || type == SoundLoopType.LoopedUnique;
		audioSource.clip = clip;
		audioSource.time = seekTime;
		audioSource.volume = volume;
		audioSource.panStereo = pan;
		audioSource.pitch = pitch;
        if (group != null)
            audioSource.outputAudioMixerGroup = group;
		audioSource.Play();
		if(!audioSource.loop)
			WaitAndFree((clip.length - seekTime) / pitch);
	}
	
	//---------------------------------------------------
	public void Stop()
	{
		audioSource.Stop();
		// Cancels a pending timer so it can't free this channel later while it is playing a newer
		// clip.
		StopAllCoroutines();
		SetFree(true);
	}
	
	//---------------------------------------------------
	public void Pause()
	{
		audioSource.Pause();
	}
	
	//---------------------------------------------------
	public void UnPause()
	{
		audioSource.UnPause();
	}
	
	//---------------------------------------------------
	private void WaitAndFree(float time)
	{
		StartCoroutine(WaitAndFreeCor(time));
	}

	//---------------------------------------------------
	private IEnumerator WaitAndFreeCor(float time)
	{
		yield return new WaitForSeconds(time);
		SetFree(true);
	}
	
	//---------------------------------------------------
	private void SetFree(bool bVal, SoundLoopType type = SoundLoopType.Once)
	{
		isFree = bVal;
	}
}
