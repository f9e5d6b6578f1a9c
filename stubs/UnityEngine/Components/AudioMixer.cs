// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup: a mixer asset keeps the values of
// its exposed parameters as state; groups are what sources send their sound to. Nothing is
// mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object { }
}
