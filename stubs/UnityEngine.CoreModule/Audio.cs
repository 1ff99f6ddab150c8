// Stand-in for Unity's AudioClip and AudioSource: no sound is made; a playing source's time advances with
// the frame loop at its pitch and stops at the end of its clip, or starts it again when looping, as Unity's does.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length => samples / (float)frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        private float _volume = 1f;

        public AudioClip clip { get; set; }

        public float pitch { get; set; } = 1f;

        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        /// <summary>The stand-in's own: the volume the last one-shot was heard at (the source's volume times its scale).</summary>
        public float oneShotVolume { get; private set; }

        public float time { get; set; }

        public bool loop { get; set; }

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

        public void PlayOneShot(AudioClip clip, float volumeScale) => oneShotVolume = volume * volumeScale;

        public void Pause() => isPlaying = false;

        public void UnPause() => Play();

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        internal void Advance(float deltaTime)
        {
            if (!isPlaying || !isActiveAndEnabled)
            {
                return;
            }
            time += deltaTime * pitch;
            if (time >= clip.length && loop)
            {
                time %= clip.length;
            }
            else if (time >= clip.length)
            {
                Stop();
            }
        }
    }
}
