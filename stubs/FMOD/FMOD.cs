// Stand-in for FMOD, the audio library (FMOD.Studio and FMODUnity): buses, VCAs, one-shots and
// event emitters. It plays nothing; it keeps the volumes, the events played and the emitters'
// state, so a run can read them. Not the library; see README.md.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD.Studio
{
    public class Bus
    {
        public float volume = 1f;

        public void setVolume(float v)
        {
            volume = v;
        }
    }

    public class VCA
    {
        public float volume = 1f;

        public void setVolume(float v)
        {
            volume = v;
        }
    }
}

namespace FMODUnity
{
    public static class RuntimeManager
    {
        static readonly Dictionary<string, FMOD.Studio.Bus> buses = new Dictionary<string, FMOD.Studio.Bus>();
        static readonly Dictionary<string, FMOD.Studio.VCA> vcas = new Dictionary<string, FMOD.Studio.VCA>();

        /// <summary>Every event started, in order: one-shots and emitters alike.</summary>
        public static readonly List<string> Played = new List<string>();

        public static FMOD.Studio.Bus GetBus(string path)
        {
            FMOD.Studio.Bus b;
            if (!buses.TryGetValue(path, out b)) buses[path] = b = new FMOD.Studio.Bus();
            return b;
        }

        public static FMOD.Studio.VCA GetVCA(string path)
        {
            FMOD.Studio.VCA v;
            if (!vcas.TryGetValue(path, out v)) vcas[path] = v = new FMOD.Studio.VCA();
            return v;
        }

        public static void PlayOneShot(string path) { Played.Add(path); }
        public static void PlayOneShot(string path, Vector3 position) { Played.Add(path); }
        public static void PlayOneShotAttached(string path, GameObject gameObject) { Played.Add(path); }

        public static void Reset()
        {
            buses.Clear();
            vcas.Clear();
            Played.Clear();
        }
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public string Event = "";
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        bool playing;

        public void Play()
        {
            playing = true;
            RuntimeManager.Played.Add(Event);
        }

        public void Stop() { playing = false; }

        public bool IsPlaying() { return playing; }

        public void SetParameter(string name, float value) { parameters[name] = value; }

        void OnDestroy() { playing = false; }
    }
}
