// Stand-in for Unity's AudioClip and AudioSource: no sound is made; a playing source's time advances with
// the frame loop at its pitch and stops at the end of its clip, as Unity's does.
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
        public AudioClip clip { get; set; }

        public float pitch { get; set; } = 1f;

        public float time { get; set; }

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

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
            if (time >= clip.length)
            {
                Stop();
            }
        }
    }
}
