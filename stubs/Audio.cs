// Stands in for the Unity engine (not Unity itself): clips, sources that play for their clip's length, and mixer parameters. It makes no sound.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays until its clip's length has passed at its pitch; with no clip it plays on, feeding its filters.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        public float time;
        private bool _playing;
        private readonly List<float> _oneShotsLeft = new List<float>();

        public bool isPlaying => _playing || _oneShotsLeft.Count > 0;

        public void Play()
        {
            time = 0;
            _playing = true;
        }

        public void Stop() => _playing = false;

        public void PlayOneShot(AudioClip oneShot) => _oneShotsLeft.Add(oneShot == null ? 0 : oneShot.length);

        internal void Advance(float deltaTime)
        {
            float played = deltaTime * System.Math.Abs(pitch);
            for (int i = _oneShotsLeft.Count - 1; i >= 0; i--)
            {
                _oneShotsLeft[i] -= played;
                if (_oneShotsLeft[i] <= 0) _oneShotsLeft.RemoveAt(i);
            }
            if (!_playing || clip == null) return;
            time += played;
            if (time >= clip.length)
            {
                time = 0;
                _playing = false;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        /// <summary>False, with 0, for a parameter never set.</summary>
        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
    }
}
