// Stand-in for the Unity engine's AudioClip and AudioSource (not the engine; plain, keeps the state and plays no sound: sound is a device).
namespace UnityEngine
{
    // A blank clip (missing art) lasts 0 seconds.
    public sealed class AudioClip : Object
    {
        internal float length = 0f;
    }

    public sealed class AudioSource : Behaviour
    {
        float m_Played;

        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;

        public void Play() {
            isPlaying = clip != null;
            m_Played = 0f;
        }

        public void Pause() { isPlaying = false; }

        public void Stop() {
            isPlaying = false;
            m_Played = 0f;
        }

        // A clip that does not loop ends after its length.
        internal void Advance(float step) {
            if (!isPlaying || loop) return;
            m_Played += step * (pitch > 0f ? pitch : 1f);
            if (clip == null || m_Played >= clip.length) Stop();
        }
    }
}
