/*
 * Draws beam effects from the unit's muzzles to its current Target. While the component is
 * enabled, has a target and beams are switched on, Update builds the beam objects from Prefab when
 * none exist and keeps a target effect at the target's position. Otherwise Stop tears down all
 * beams and effects and forgets the target.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AutoGet))]
[RequireComponent(typeof(Unit))]
public class Beamer : MonoBehaviour {
	private List<Beam> beams = new List<Beam>();						// simplify by making this a list always
	private bool beamEnabled = true;

	[SerializeField] public Transform[] muzzles;						// fixed muzzle points. Beams might look better if parented
	[AutoGet] private Unit unit;
	[AutoGet] private AgentController agent;

	private Unit target;
	private GameObject targetFX;
	private GameObject prefab;
	private GameObject targetFXPrefab;

	public Unit Target {
		get {
			return target;
		}
		set {
			target = value;
		}
	}

	public GameObject TargetFXPrefab {
		get {
			return targetFXPrefab;
		}
		set {
			// A different prefab discards the live effect, so the next Update spawns the new one.
			if (value != targetFXPrefab) {
				if (targetFX) {
					Destroy(targetFX);
					targetFX = null;
				}
				targetFXPrefab = value;
			}
		}
	}

	public GameObject Prefab {
		get {
			return prefab;
		}
		set {
			// Existing beams are destroyed and rebuilt from the new prefab on the next Update.
			if (value != prefab) {
				ClearBeams();
				prefab = value;
			}
		}
	}

	private void ClearBeams() {
		if (beams != null) {
			foreach (Beam b in beams) {
				if (b) {
					Destroy(b.gameObject);
				}
			}
			beams.Clear();
		}
	}

	private void Update() {
		if (enabled && target && beamEnabled) {

			// Beams are built only when the list is empty. The skin's current muzzle takes
			// priority, giving one beam, and otherwise there is one beam per fixed muzzle.
			if (beams.Count == 0 && prefab) {
				if (agent && agent.Skin && agent.Skin.Muzzle) {
					AddBeam(agent.Skin.Muzzle);
				} 
				else if (muzzles.Length > 0) {
					// add separate beams for each shooting point
					foreach (Transform muzzle in muzzles) {
						AddBeam(muzzle);
					}
				}
			}

			if (!targetFX && targetFXPrefab) {
				targetFX = Instantiate(targetFXPrefab, DynamicParent.FX, false);
			}

			foreach (Beam b in beams) {
				b.Target = target;
			}

			if (targetFX) {
				targetFX.transform.position = target.transform.position;
			}
		} else {
			// Stop also clears target, so disabling the beam or losing the target means a new
			// Target must be set before beams return.
			Stop();
		}
	}

	private void AddBeam (Transform muzzle) {
		GameObject newbeam = Instantiate(prefab, DynamicParent.FX, false);
		Beam b = newbeam.GetComponent<Beam>();
		b.shootMuzzle = muzzle;
		beams.Add(b);
	}

	private void OnDisable() {
		Stop();
	}

	private void Stop () {
		ClearBeams();
		if (targetFX) {
			Destroy(targetFX);
		}
		targetFX = null;
		target = null;
	}

	public void EnableBeam(int enable) {
		// Zero disables the beam and any other value enables it.
		beamEnabled = (enable != 0);
	}
	
}
