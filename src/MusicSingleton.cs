/*
 * Keeps a single music player alive across scene loads. The first instance to Start plays and
 * persists, and later duplicates destroy themselves. Stop ends playback, destroys the player and
 * clears Instance, so the next instance that starts becomes the new player.
 */
using UnityEngine;

[RequireComponent(typeof(AutoGet))]
[RequireComponent(typeof(FMODUnity.StudioEventEmitter))]
public class MusicSingleton : MonoBehaviour
{
    public static MusicSingleton Instance;

    [AutoGet]
    FMODUnity.StudioEventEmitter music;

    public static void Stop()
    {
        if (Instance)
        {
            Instance.music.Stop();
            Destroy(Instance.gameObject);
            Instance = null;
        }
    }

    void Start()
    {
        if (!Instance)
        {
            Instance = this;
            this.music.Play();
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            // Don't play music when there is another instance
            Destroy(this.gameObject);
        }
    }
}
