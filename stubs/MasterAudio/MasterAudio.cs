// Stand-in for Dark Tonic's Master Audio: no sound device, so it plays nothing; buses, groups and playlists keep the volumes set on them, and a wait-until-finished ends at once.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    [AttributeUsage(AttributeTargets.Field)] public class SoundGroupAttribute : Attribute { }

    public class GroupBus
    {
        public string busName;
        public float volume = 1f;
    }

    public class PlaylistController : MonoBehaviour
    {
        public float _playlistVolume = 1f;
        public float PlaylistVolume { get => _playlistVolume; set => _playlistVolume = value; }
    }

    public class MasterAudio : MonoBehaviour
    {
        static readonly Dictionary<string, GroupBus> buses = new Dictionary<string, GroupBus>();
        /// <summary>The volume of each sound group the game set.</summary>
        public static readonly Dictionary<string, float> groupVolumes = new Dictionary<string, float>();
        /// <summary>The playlist the game started last, or null once stopped.</summary>
        public static string currentPlaylist;
        public static float MasterVolumeLevel = 1f;
        public static float PlaylistMasterVolume = 1f;

        public static bool PlaySoundAndForget(string sound, float volume = 1f, float? pitch = null, float delay = 0f, string variation = null) => true;
        public static object PlaySound3DAtTransform(string sound, Transform source, float volume = 1f, float? pitch = null, float delay = 0f, string variation = null) => null;
        public static bool PlaySound3DAtTransformAndForget(string sound, Transform source, float volume = 1f, float? pitch = null, float delay = 0f, string variation = null) => true;
        public static bool PlaySound3DAtVector3AndForget(string sound, Vector3 position, float volume = 1f, float? pitch = null, float delay = 0f, string variation = null) => true;
        public static bool PlaySound3DAndForget(string sound, Transform source, bool attach, float volume = 1f, float? pitch = null, float delay = 0f, string variation = null) => true;
        public static object PlaySound3DFollowTransform(string sound, Transform source, float volume = 1f, float? pitch = null, float delay = 0f, string variation = null, bool isChaining = false, bool isSingleSubscribedPlay = false) => null;
        public static IEnumerator PlaySound3DFollowTransformAndWaitUntilFinished(string sound, Transform source, float volume = 1f, float? pitch = null, float delay = 0f, string variation = null) { yield break; }
        public static bool PlaySound3DFollowTransformAndForget(string sound, Transform source, float volume = 1f, float? pitch = null, float delay = 0f, string variation = null) => true;
        public static IEnumerator PlaySoundAndWaitUntilFinished(string sound, float volume = 1f, float? pitch = null, float delay = 0f, string variation = null) { yield break; }

        public static void StopAllOfSound(string sound) { }
        public static void FadeOutAllOfSound(string sound, float fadeTime) { }
        public static void StopAllSoundsOfTransform(Transform source) { }
        public static void StopSoundGroupOfTransform(Transform source, string sound) { }
        /// <summary>An unset (empty) group name is a group Master Audio doesn't know: ignored.</summary>
        public static void SetGroupVolume(string sound, float volume)
        {
            if (!string.IsNullOrEmpty(sound)) groupVolumes[sound] = volume;
        }

        public static GroupBus GrabBusByName(string busName)
        {
            // Any name gets a bus here, made on first use with volume 1; Master Audio itself
            // returns null for a bus name it doesn't have.
            if (!buses.TryGetValue(busName, out var bus)) buses[busName] = bus = new GroupBus { busName = busName };
            return bus;
        }
        public static void SetBusVolumeByName(string busName, float volume) => GrabBusByName(busName).volume = volume;
        /// <summary>
        /// The fade time is ignored: the bus takes the new volume at once, where Master Audio moves
        /// it there over fadeTime seconds.
        /// </summary>
        public static void FadeBusToVolume(string busName, float volume, float fadeTime) => SetBusVolumeByName(busName, volume);

        public static void StartPlaylist(string playlist) => currentPlaylist = playlist;
        public static void StopAllPlaylists() => currentPlaylist = null;
        /// <summary>
        /// Both playlist fades ignore fadeTime and set PlaylistMasterVolume at once.
        /// </summary>
        public static void FadePlaylistToVolume(float volume, float fadeTime) => PlaylistMasterVolume = volume;
        public static void FadeAllPlaylistsToVolume(float volume, float fadeTime) => PlaylistMasterVolume = volume;
    }
}
