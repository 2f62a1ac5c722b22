// Stand-in for the Unity engine (UnityEngine.dll): audio, as plain data holders. AudioSource records what plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;

        public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
    }

    public class AudioSource : Behaviour
    {
        public struct Played
        {
            public AudioClip Clip;
        }

        /// Everything this source started, oldest first (clips and one-shots).
        public readonly List<Played> History = new List<Played>();

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool ignoreListenerPause;
        public bool ignoreListenerVolume;
        public float spread;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        float _startedAt = -1f;
        float _delay;

        /// <summary>
        /// Setting time on a stopped source also starts it here, because the setter sets the start
        /// time. In Unity, setting time only moves the playhead.
        /// </summary>
        public float time { get => _startedAt < 0 ? 0f : Now - _startedAt - _delay; set => _startedAt = Now - value; }

        float Now => ignoreListenerPause ? UnityEngine.Time.unscaledTime : UnityEngine.Time.time;

        public bool isPlaying =>
            clip != null && _startedAt >= 0 && (loop || Now - _startedAt - _delay < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            _startedAt = Now;
            _delay = delay;
            if (clip != null) History.Add(new Played { Clip = clip });
        }

        public void Stop() => _startedAt = -1f;

        public void PlayOneShot(AudioClip c, float volumeScale)
        {
            if (c != null) History.Add(new Played { Clip = c });
        }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
        public static float volume = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
