// Stand-in for UnityEngine.AudioSource: plays an AudioClip on its object. Nothing is heard; a clip counts
// as playing from Play until Stop, or until its length has passed when it does not loop.
namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        private float m_StartTime;
        private bool m_Playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        public bool isPlaying
        {
            get { return m_Playing && clip != null && (loop || Time.time - m_StartTime < clip.length); }
        }

        public void Play()
        {
            m_StartTime = Time.time;
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
