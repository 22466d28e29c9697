// Stand-in for the Unity engine, written for this project: a mixer with named float parameters and named groups.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        // Host API: the scene builds its mixers.
        public AudioMixer(string name)
        {
            this.name = name;
        }

        // Host API: adds a group under the master group.
        public AudioMixerGroup AddGroup(string name)
        {
            var group = new AudioMixerGroup(this, name);
            _groups.Add(group);
            return group;
        }

        // The groups whose path ("Master/<name>") contains the text, in the order they were added.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in _groups)
            {
                if (("Master/" + group.name).IndexOf(subPath ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found.Add(group);
                }
            }
            return found.ToArray();
        }

        public bool SetFloat(string name, float value)
        {
            _floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return _floats.TryGetValue(name, out value);
        }    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; }
    }
}
