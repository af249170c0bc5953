using UnityEngine;

public class MoveSoundController : MonoBehaviour {

	public string Sound;

	public FMODUnity.StudioEventEmitter emitter;

	[AutoGet]
	private HexGridAgent	agent;
	[AutoGet]
	private UnitSounds		sounds;
	[AutoGet]
	private Health			health;

	// Use this for initialization
	void Start () {
		if ( emitter ) {
			// The event path is resolved once. An empty result keeps the event already set on the
			// emitter.
			string sound = sounds.GetEffectPath(Sound);
			if ( !string.IsNullOrEmpty(sound) ) {
				emitter.Event = sound;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		if ( emitter ) {
			// Can't play move while we're dead!
			if ( health.IsDead ) {
				emitter.Stop();
				// With the emitter cleared, Update does nothing more, so the sound never restarts
				// after death.
				emitter = null;
			} else if ( agent.Moving != emitter.IsPlaying() ) {
				if ( agent.Moving ) {
					emitter.Play();
				} else {
					emitter.Stop();
				}
			}
		}
	}
}
