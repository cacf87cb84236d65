// Stands in for the Unity engine: audio clips, sources and the listener. Nothing is heard; a
// played source counts as playing for its clip's length of scaled time.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, playOnAwake = true;
        double startedAt;
        bool playing;

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startedAt = Scene.time;
        }
        public void Stop() { playing = false; }

        public bool isPlaying =>
            playing && clip != null && (loop || Scene.time < startedAt + clip.length - 1e-5);

        // Seconds into the clip.
        public float time
        {
            get
            {
                if (!playing || clip == null || clip.length <= 0) return 0;
                float t = (float)(Scene.time - startedAt);
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set => startedAt = Scene.time - value;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }
}
