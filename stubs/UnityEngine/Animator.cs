// Stand-in for Unity's engine (UnityEngine): Animator and AnimatorStateInfo, keeping the parameters set and the state played (nothing is animated).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public bool loop { get { return m_Loop; } }
    }

    public class Animator : Behaviour
    {
        private const string BaseLayer = "Base Layer.";

        [SerializeField] private float m_Speed = 1f;
        private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private HashSet<int> m_Triggers = new HashSet<int>();
        private Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();

        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        private static readonly uint[] s_CrcTable = BuildCrcTable();

        private static uint[] BuildCrcTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        // The CRC-32 of the name, as Unity hashes state and parameter names.
        public static int StringToHash(string name)
        {
            if (name == null) return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        /// <summary>
        /// A name that is not a parameter of the controller is simply stored here; Unity ignores it
        /// and logs a warning that the parameter does not exist.
        /// </summary>
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        /// <summary>
        /// An unknown id gives 0 here without the warning Unity logs.
        /// </summary>
        public float GetFloat(int id)
        {
            float value;
            return m_Floats.TryGetValue(id, out value) ? value : 0f;
        }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id)
        {
            int value;
            return m_Ints.TryGetValue(id, out value) ? value : 0;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id)
        {
            bool value;
            if (m_Bools.TryGetValue(id, out value)) return value;
            return m_Triggers.Contains(id);
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// A trigger stays set here until ResetTrigger; in Unity a transition that uses the trigger
        /// also clears it.
        /// </summary>
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            string shortName = stateName;
            string fullPath = stateName;
            int dot = stateName.LastIndexOf('.');
            if (dot >= 0) shortName = stateName.Substring(dot + 1);
            else fullPath = BaseLayer + stateName;
            PlayState(layer, StringToHash(fullPath), StringToHash(shortName), normalizedTime);
        }

        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            AnimatorStateInfo current = GetCurrentAnimatorStateInfo(layer);
            int shortHash = current.m_FullPath == stateNameHash ? current.m_Name : stateNameHash;
            PlayState(layer, stateNameHash, shortHash, normalizedTime);
        }

        private void PlayState(int layer, int fullPathHash, int shortNameHash, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.m_FullPath = fullPathHash;
            info.m_Name = shortNameHash;
            info.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            info.m_Length = 1f;
            info.m_Speed = 1f;
            // The state changes at once in this stub; in Unity Play takes effect at the next
            // animator update, so GetCurrentAnimatorStateInfo still shows the old state until
            // then.
            m_States[layer] = info;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex < 0) layerIndex = 0;
            AnimatorStateInfo info;
            if (m_States.TryGetValue(layerIndex, out info)) return info;
            return new AnimatorStateInfo();
        }

        // Advances the played states' normalized time (states are one second long here).
        public void Update(float deltaTime)
        {
            foreach (int layer in new List<int>(m_States.Keys))
            {
                AnimatorStateInfo info = m_States[layer];
                info.m_NormalizedTime += deltaTime * m_Speed * info.m_Speed / (info.m_Length > 0f ? info.m_Length : 1f);
                m_States[layer] = info;
            }
        }
    }
}
