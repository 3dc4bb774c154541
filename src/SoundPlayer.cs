/*
 * Plays named audio clips through a fixed pool of 16 reusable channels, routing each clip to the
 * mixer group matching the Resources folder it was loaded from. Setup happens lazily in
 * CheckInitialized on first use, which builds the mixer group map, the clip table, the variant
 * table and channel objects that persist across scene loads. Play lowercases the name, may stop
 * earlier copies, takes the first free channel, resolves variants and returns the clip. Callers
 * then pass that clip to Stop, Pause, UnPause, AlterVolume or AlterPitch, which act on every
 * channel currently holding it.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

//-----------------------------------------------------------------------------
public class SoundPlayer
{
    /// <summary>
    /// Names are stored lowercased, so all lookups are case-insensitive.
    /// </summary>
    private class ClipLink { public string name; public AudioClip clip; public AudioMixerGroup group; public ClipLink(string name, AudioClip clip, AudioMixerGroup group) { this.name = name; this.clip = clip; this.group = group; } }
    
    public const int channels = 16;

	/// <summary>
	/// Null until CheckInitialized runs. Stop loops over it without initialising first, so it needs
	/// an earlier call to a method that does.
	/// </summary>
	private static SoundPlayerInstance[] sources;
	private static ClipLink[] clips;

    //--------------
    // variants
	private static  Dictionary<string, List<string>> variations ;

	public static string holderName = "SoundPlayer";
	public static bool initialized = false;
    public static GameObject holderObj = null;

    // Mixer groups to control channels of audio.
    private static Dictionary<string, AudioMixerGroup> m_MixerGroups = null;

    //-----------------------
    public static void CheckInitialized()
	{
		if (initialized) return;

        AudioMixer mixer = AudioController.ACInstance.MainMixer;
        // Each lookup takes the first match, so every path must exist in the main mixer or
        // indexing [0] throws.
        m_MixerGroups = new Dictionary<string, AudioMixerGroup>()
        {
            {"Master", mixer.FindMatchingGroups("Master")[0]},
            {"General", mixer.FindMatchingGroups("Master/General")[0]},
            {"Characters", mixer.FindMatchingGroups("Master/Character")[0]},
            {"GUI", mixer.FindMatchingGroups("Master/GUI")[0]},
            {"Music", mixer.FindMatchingGroups("Master/Music")[0]},
            {"Backgrounds", mixer.FindMatchingGroups("Master/Backgrounds")[0]}
        };

        AudioListener.volume = 0.75f;

        //------
        // init sound resources
        Dictionary<string, Object[]> objs = new Dictionary<string, Object[]>()
        {
            {"Music", Resources.LoadAll("sounds/music", typeof(AudioClip))},
            {"Backgrounds", Resources.LoadAll("sounds/backgrounds", typeof(AudioClip))},
			{"Characters", Resources.LoadAll("sounds/characters", typeof(AudioClip))},
			{"GUI", Resources.LoadAll("sounds/gui", typeof(AudioClip))},
			{"General", Resources.LoadAll("sounds/general", typeof(AudioClip))}
        };

        // Counts clips across all folders so that clips can be sized exactly once.
        int len = 0;
        foreach (Object[] list in objs.Values)
			len += list.Length;

        clips = new ClipLink[len];
        sources = new SoundPlayerInstance[channels];
		variations = new Dictionary<string, List<string>>();
			
        int index = 0;
        foreach (KeyValuePair<string, Object[]> kvp in objs)
        {
			foreach(AudioClip ac in kvp.Value)
            {
				string lower = ac.name.ToLower();
				// The folder key doubles as the mixer group key, so objs and m_MixerGroups must
				// use the same names.
				clips[index++] = new ClipLink(lower, ac, m_MixerGroups[kvp.Key]); 
				
				if(lower.Contains("_vari"))
				{
					// The base name is the text before the first "_vari". For example,
					// "jump_vari1" and "jump_vari2" yield variations["jump"] = {"jump",
					// "jump_vari1", "jump_vari2"}, with the base name added first.
					int split = lower.IndexOf("_vari");
					string baseName = lower.Substring(0, split);
					
					if(variations.ContainsKey(baseName))
						variations[baseName].Add(lower);
					else
					{
						List<string> lst = new List<string>();
						lst.Add(baseName);
						lst.Add(lower);
						variations.Add(baseName, lst);
					}
				}
			}
		}
        
        //---------
        // create audio sources
        holderObj = new GameObject("SoundPlayer");
		Transform holderTransform = holderObj.transform;
        // The holder and every channel object are marked to survive scene loads, so the pool is
        // built only once per run.
        MonoBehaviour.DontDestroyOnLoad(holderObj.gameObject);
		
        for (int t = 0; t < channels; t++)
        {
            GameObject go = new GameObject("SoundPlayerInstance");
            MonoBehaviour.DontDestroyOnLoad(go);
            sources[t] = go.AddComponent<SoundPlayerInstance>();
            sources[t].audioSource = go.AddComponent<AudioSource>();
            sources[t].transform.parent = holderTransform;
        }

		// Set only after everything is built, so an exception part way through leaves the next
		// call to run setup again.
		initialized = true;

    }
	
	//---------------------------------------------------
	public static void StopAll()
	{
		CheckInitialized();
		foreach(SoundPlayerInstance spi in sources)
			spi.Stop();
	}
    
    //---------------------------------------------------
    public static void StopAllByName(string name)
    {
        // GetClipLink handles an unset clip table itself, so this method needs no initialisation
        // check.
        ClipLink cl = GetClipLink(name);
        if (cl == null)
            return;
        foreach (SoundPlayerInstance spi in sources)
        {
            if (spi.audioSource != null && spi.audioSource.clip == cl.clip)
                spi.Stop();
        }
    }
	
	//---------------------------------------------------
	public static void Stop(AudioClip clip)
	{
		if(clip == null)
			Debug.LogWarning("SoundPlayer Stop called with no clip!");
		else
		{
			foreach(SoundPlayerInstance spi in sources)
			{
				if(spi.audioSource != null && spi.audioSource.clip == clip)
					spi.Stop();
			}
		}
	}
	
	//---------------------------------------------------
	public static AudioClip Play(string name, SoundLoopType type = SoundLoopType.Once, float volume = 1f, float pan = 0f, float pitch = 1f, float seekTime = 0f)
	{
		CheckInitialized();
		name = name.ToLower();
        // Unique types stop every channel holding this clip before a free one is chosen, so the
        // stopped channel can be reused at once.
        if (type == SoundLoopType.LoopedUnique || type == SoundLoopType.OnceUnique)
            StopAllByName(name);
		
		// Taken before the name is resolved. Null means all 16 channels are busy and nothing
		// plays.
		SoundPlayerInstance sourceInstance = GetFreeInstance();
		if(sourceInstance != null)
		{
			ClipLink chosenLink = null;
			if(variations.ContainsKey(name))
			{
				// Random.Range with ints excludes the upper bound, so every entry, the base name
				// included, is equally likely. If the base name has no clip of its own, that pick
				// logs an error and plays nothing.
				int variant = Random.Range(0, variations[name].Count);
				string targetVariant = variations[name][variant];
				chosenLink = GetClipLink(targetVariant);
			}
			else
                chosenLink = GetClipLink(name);

            if(chosenLink != null)
                sourceInstance.Play(chosenLink.clip, type, volume, pan, pitch, seekTime, chosenLink.group);
            return chosenLink != null ? chosenLink.clip : null;
		}
		return null;
	}

	//---------------------------------------------------
	public static bool IsPlaying(string name)
	{
		CheckInitialized();
		ClipLink cl = GetClipLink(name);
		if(cl == null)
			return false;
		foreach(SoundPlayerInstance spi in sources)
		{
			// Compares clip references on every channel, free or busy, rather than checking
			// isFree.
			if(spi.audioSource.clip == cl.clip)
			{
				Debug.Log("IsPlaying "+name);
				return true;
			}
		}
		return false;
	}
	
	//---------------------------------------------------
	public static void AlterVolume(AudioClip clip, float volume)
	{
		CheckInitialized();
		if(clip == null)
			Debug.LogWarning("SoundPlayer AlterVolume called with no clip!");
		else
		{
			foreach(SoundPlayerInstance spi in sources)
			{
				if(spi.audioSource.clip == clip)
					spi.audioSource.volume = volume;
			}
		}
	}

    //---------------------------------------------------
    public static void AlterAllVolume(float volume)
    {
        CheckInitialized();
        foreach (SoundPlayerInstance spi in sources)
            spi.audioSource.volume = volume;
    }

    //---------------------------------------------------
    public static void AlterPitch(AudioClip clip, float pitch)
	{
		CheckInitialized();
		if(clip == null)
			Debug.LogError("SoundPlayer AlterPitch called with no clip!");
		else
		{
			foreach(SoundPlayerInstance spi in sources)
			{
				if(spi.audioSource.clip == clip)
					spi.audioSource.pitch = pitch;
			}
		}
	}

	//---------------------------------------------------
	public static void Pause(AudioClip clip)
	{
		CheckInitialized();
		if(clip == null)
			Debug.LogError("SoundPlayer Pause called with no clip!");
		else
		{
			foreach(SoundPlayerInstance spi in sources)
			{
				if(spi.audioSource.clip == clip)
					spi.Pause();
			}
		}
	}

	//---------------------------------------------------
	public static void UnPause(AudioClip clip)
	{
		CheckInitialized();
		if(clip == null)
			Debug.LogError("SoundPlayer UnPause called with no clip!");
		else
		{
			foreach(SoundPlayerInstance spi in sources)
			{
				if(spi.audioSource.clip == clip)
					spi.UnPause();
			}
		}
	}

    //---------------------------------------------------
    public static bool ClipExists(string name)
    {
        name = name.ToLower();
        foreach (ClipLink link in clips)
        {
            if (name == link.name)
                return true;
        }
        return false;
    }
	
	//---------------------------------------------------
	public static AudioClip PlayRandom(SoundLoopType type, params string[] names)
	{
		// names must hold at least one entry. Each entry is equally likely and plays with default
		// volume, pan and pitch.
		return Play(names[Random.Range(0, names.Length)], type, 1f, 0f, 1f, 0f);
	}
	
	//---------------------------------------------------
	public static AudioClip PlayRandomSeekTimed(SoundLoopType type, float seekTime, params string[] names)
	{
		return Play(names[Random.Range(0, names.Length)], type, 1f, 0f, 1f, seekTime);
	}
	
	//---------------------------------------------------
	private static ClipLink GetClipLink(string name)
	{
		name = name.ToLower();
		if(clips != null)
		{
			foreach(ClipLink link in clips)
			{
				if(name == link.name)
					return link;
			}
		}
		Debug.LogError("Sound: "+name+" not found!");
		return null;
	}
	
	//---------------------------------------------------
	private static SoundPlayerInstance GetFreeInstance()
	{
		foreach(SoundPlayerInstance spi in sources)
		{
			// The first free channel in array order wins. Looped clips keep their channel busy
			// until stopped.
			if(spi.isFree)
				return spi;
		}
		Debug.LogWarning("Soundplayer Overflow!");
		return null;
	}
}
