// Stand-in for UnityEngine's audio types (AudioSource, AudioClip, AudioListener, Microphone): nothing is heard; a source
// plays in game time for its clip's length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal int samples, frequency = 44100;
        public float length { get { return (float)samples / frequency; } }
        /// <summary>Unity's way to make a clip in code (the Player makes its clips with it); no sample data is kept.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        AudioClip clipValue;
        bool playing;
        float startedAt, pausedAt;
        public float volume = 1f;

        /// <summary>Setting a clip stops the source, as in Unity.</summary>
        public AudioClip clip { get { return clipValue; } set { clipValue = value; playing = false; pausedAt = 0f; } }
        /// <summary>True from Play until Pause, or until the clip's length has passed in game time.</summary>
        public bool isPlaying
        {
            get
            {
                if (playing && Time.time - startedAt >= clipValue.length) { playing = false; pausedAt = 0f; }
                return playing;
            }
        }
        float Position { get { return isPlaying ? Time.time - startedAt : pausedAt; } }
        public int timeSamples
        {
            get { return clipValue == null ? 0 : (int)(Position * clipValue.frequency); }
            set { float t = clipValue == null ? 0f : (float)value / clipValue.frequency; if (isPlaying) startedAt = Time.time - t; else pausedAt = t; }
        }
        /// <summary>Starts from the beginning; a paused source (or one given a timeSamples while stopped) goes on from there.</summary>
        public void Play()
        {
            if (clipValue == null) return;
            startedAt = Time.time - (isPlaying ? 0f : pausedAt);
            playing = true;
        }
        public void Pause() { if (isPlaying) { pausedAt = Position; playing = false; } }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public static class Microphone
    {
        /// <summary>No microphone here.</summary>
        public static string[] devices { get { return new string[0]; } }
    }
}
