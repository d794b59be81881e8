// Stand-in for Unity's AudioClip and AudioSource: clips keep their samples and format, sources
// keep their play state. Nothing is heard.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels]
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples * channels + data.Length > this.data.Length)
                return false;
            Array.Copy(data, 0, this.data, offsetSamples * channels, data.Length);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0)
                return false;
            Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public bool loop;
        public float spatialBlend;
        public float volume = 1f;
        public float pitch = 1f;
        public float time;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            time = 0f;
            isPlaying = true;
        }

        public void Stop()
        {
            time = 0f;
            isPlaying = false;
        }

        public void Pause() => isPlaying = false;

        public void UnPause() => isPlaying = true;

        /// <summary>
        /// The body is empty here and changes nothing, not even isPlaying, whereas Unity plays the
        /// clip once on this source without replacing its clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
