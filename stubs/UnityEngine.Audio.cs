// Stand-in for UnityEngine's audio: AudioClip, AudioSource and AudioListener. Not Unity's code:
// nothing is played; a one-shot that a player would hear is printed instead.
namespace UnityEngine
{
    /// <summary>A named placeholder for a sound.</summary>
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        float _volume = 1f;

        /// <summary>Kept within 0..1, as Unity keeps it.</summary>
        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        /// <summary>Not heard while the listener is paused.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (!AudioListener.pause) PlayerLoop.Print($"sound {clip.name}");
        }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }
}
