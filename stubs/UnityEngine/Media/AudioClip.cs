// Stand-in for UnityEngine.AudioClip: a sound's samples kept in memory (nothing is played).
using System;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        float[] m_Data = new float[0];

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
            if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0.");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        /// <summary>
        /// Fixed at true, and the two load calls below only return true without loading or freeing
        /// anything; in Unity this flag follows the clip's import setting, and the calls load or
        /// release the sample data.
        /// </summary>
        public bool preloadAudioData { get { return true; } }
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = m_Data.Length == 0 ? 0f : m_Data[(start + i) % m_Data.Length];
            return true;
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length && m_Data.Length > 0; i++) m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }
    }
}
