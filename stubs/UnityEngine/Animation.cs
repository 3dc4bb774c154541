// Stand-in for the Unity engine (UnityEngine.Animator, AnimatorStateInfo, AnimatorControllerParameter,
// AnimationEvent, AnimationCurve): no controller and no clips. Play records the current state, whose normalized
// time runs with game time (Time.time x speed) over a clip length of one second; the state changes only on Play
// (there are no transitions). Parameters hold the values set.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    public struct AnimatorStateInfo
    {
        private int m_FullPath;
        private int m_Name;
        private float m_NormalizedTime;
        private float m_Length;

        internal AnimatorStateInfo(int fullPath, int shortName, float normalizedTime, float length)
        {
            m_FullPath = fullPath;
            m_Name = shortName;
            m_NormalizedTime = normalizedTime;
            m_Length = length;
        }

        // StringToHash("Base Layer.<state>").
        public int fullPathHash { get { return m_FullPath; } }

        // Whole part: loops done; fraction: progress in the current loop.
        public float normalizedTime { get { return m_NormalizedTime; } }

        public float length { get { return m_Length; } }

        // True for the state's short name or its full path ("Base Layer.<state>").
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_Name;
        }
    }

    public class Animator : Behaviour
    {
        // The length that every state's clip is taken to have: the stand-in has no clips.
        private const float StateLength = 1f;
        private const string BaseLayer = "Base Layer";

        private readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();

        private float m_Speed = 1f;
        private string m_FullPath = String.Empty;
        private string m_ShortName = String.Empty;
        private float m_StateTime;
        private float m_LastTime = Time.time;

        public float speed
        {
            get { return m_Speed; }
            set { Advance(); m_Speed = value; }
        }

        // The parameters set so far (the stand-in has no controller to declare them).
        public AnimatorControllerParameter[] parameters
        {
            get { return m_Parameters.ToArray(); }
        }

        // CRC-32 of the UTF-8 bytes, as Unity's.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? String.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        // "state" or "Base Layer.state". Starts the state from its beginning unless it is already playing, as
        // Play without a normalized time does in Unity.
        public void Play(string stateName)
        {
            string fullPath = stateName.Contains(".") ? stateName : BaseLayer + "." + stateName;
            Advance();
            if (fullPath == m_FullPath)
                return;
            m_FullPath = fullPath;
            m_ShortName = fullPath.Substring(fullPath.LastIndexOf('.') + 1);
            m_StateTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            int fullPath = m_FullPath.Length == 0 ? 0 : StringToHash(m_FullPath);
            int shortName = m_ShortName.Length == 0 ? 0 : StringToHash(m_ShortName);
            return new AnimatorStateInfo(fullPath, shortName, m_StateTime / StateLength, StateLength);
        }

        public void SetBool(string name, bool value) { Declare(name); m_Bools[name] = value; }

        public bool GetBool(string name) { bool value; m_Bools.TryGetValue(name, out value); return value; }

        public void SetFloat(string name, float value) { Declare(name); m_Floats[name] = value; }

        public void SetInteger(string name, int value) { Declare(name); m_Ints[name] = value; }

        public int GetInteger(string name) { int value; m_Ints.TryGetValue(name, out value); return value; }

        // A trigger stays set until ResetTrigger (no transition consumes it). GetBool reads it.
        public void SetTrigger(string name) { Declare(name); m_Bools[name] = true; }

        public void ResetTrigger(string name) { Declare(name); m_Bools[name] = false; }

        private void Declare(string name)
        {
            if (!m_Parameters.Exists(p => p.name == name))
                m_Parameters.Add(new AnimatorControllerParameter { name = name });
        }

        // Moves the current state on by the game time since the last look, at the current speed.
        private void Advance()
        {
            float now = Time.time;
            if (now > m_LastTime)
                m_StateTime += (now - m_LastTime) * m_Speed;
            m_LastTime = now;
        }
    }

    // The argument of an animation event (a clip calls a method of the animated object's scripts with it).
    public class AnimationEvent
    {
        public string stringParameter { get; set; }

        public int intParameter { get; set; }
    }

    // A curve set in the inspector; the scripts only declare it.
    [Serializable]
    public class AnimationCurve
    {
    }
}
