/*
 * Starts the emitter on the sound path for Sound when one exists, then each frame sets
 * MoveParameter to 1 while the agent moves and 0 otherwise. On death it stops the emitter and
 * drops it.
 */
using UnityEngine;

public class BeeMoveSounds : MonoBehaviour {

	public string Sound;
	public string MoveParameter;
	public FMODUnity.StudioEventEmitter emitter;

	[AutoGet] private HexGridAgent agent;
	[AutoGet] private UnitSounds sounds;
	[AutoGet] private Health health;

	private void Start() {
		if (emitter) {
			string path = sounds.GetEffectPath(Sound);
			if (!string.IsNullOrEmpty(path)) {
				emitter.Event = path;
				emitter.Play();
			}
		}
	}

	private void Update() {
		if (emitter) {
			if (health.IsDead) {
				emitter.Stop();
				emitter = null;
				return;
			}
			emitter.SetParameter(MoveParameter, agent.Moving ? 1f : 0f);
		}
	}
}
