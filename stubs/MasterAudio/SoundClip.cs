// Stand-in for Master Audio's SoundClip inspector attribute ([SoundClip] on a sound-name field): it marks the field and does nothing else.
using System;

namespace DarkTonic.MasterAudio
{
    [AttributeUsage(AttributeTargets.Field)] public class SoundClipAttribute : Attribute { }
}
