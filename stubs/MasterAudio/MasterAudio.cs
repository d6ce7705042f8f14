// Stand-in for Dark Tonic's MasterAudio (DarkTonic.MasterAudio): the audio device. A played sound
// group prints `sound <group>` through the host unless the mixer is muted.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        public static bool MixerMuted { get; set; }

        public static void PlaySound(string group)
        {
            if (!MixerMuted) Host.Print("sound " + group);
        }

        public static void StopAllOfSound(string group) { }
    }
}
