// Stand-in for the Unity engine (UnityEngine.AudioClip, AudioSource, AudioListener and UnityEngine.Audio.AudioMixer,
// AudioMixerGroup): state only, nothing is heard. A source holds its settings and play state; a mixer holds its
// group tree (given when it is made, as a mixer asset would) and its exposed float parameters.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // A placeholder clip has no samples, so its length is 0.
        public AudioClip()
        {
        }

        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_Clip;

        [SerializeField]
        private bool m_Loop;

        [SerializeField]
        private float m_Volume = 1f;

        [SerializeField]
        private float m_Pitch = 1f;

        [SerializeField]
        private float m_PanStereo;

        [SerializeField]
        private AudioMixerGroup m_OutputAudioMixerGroup;

        private float m_Time;
        private bool m_Playing;
        private bool m_Paused;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }

        public float panStereo { get { return m_PanStereo; } set { m_PanStereo = Mathf.Clamp(value, -1f, 1f); } }

        // The playback position in seconds, as set (it does not advance: nothing plays).
        public float time { get { return m_Time; } set { m_Time = value; } }

        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }

        // True from Play (with a clip) until Stop or Pause.
        public bool isPlaying { get { return m_Playing && !m_Paused; } }

        public void Play()
        {
            m_Playing = m_Clip != null;
            m_Paused = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
        }

        public void Pause()
        {
            m_Paused = true;
        }

        public void UnPause()
        {
            m_Paused = false;
        }
    }

    public class AudioListener : Behaviour
    {
        private static float ms_Volume = 1f;

        public static float volume
        {
            get { return ms_Volume; }
            set { ms_Volume = value; }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(string path)
        {
            this.path = path;
            int slash = path.LastIndexOf('/');
            name = slash < 0 ? path : path.Substring(slash + 1);
        }

        // "Master/Music": the group's place in its mixer's tree.
        internal string path { get; private set; }
    }

    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        // A mixer asset made in code: groupPaths name its groups by path, e.g. "Master", "Master/Music" (a
        // missing parent is added before its child).
        public AudioMixer(params string[] groupPaths)
        {
            foreach (string path in groupPaths)
                AddGroup(path);
        }

        private void AddGroup(string path)
        {
            if (m_Groups.Exists(g => g.path == path))
                return;
            int slash = path.LastIndexOf('/');
            if (slash > 0)
                AddGroup(path.Substring(0, slash));
            m_Groups.Add(new AudioMixerGroup(path));
        }

        // The groups whose path is subPath or lies under it, parents first; empty when none match.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return m_Groups.FindAll(g => g.path == subPath || g.path.StartsWith(subPath + "/", StringComparison.Ordinal)).ToArray();
        }

        public bool SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            return true;
        }

        // False (and 0) for a parameter never set.
        public bool GetFloat(string name, out float value)
        {
            return m_Floats.TryGetValue(name, out value);
        }
    }
}
