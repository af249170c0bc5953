/*
 * Detonates as an area attack: it damages every targetable unit in range that carries the required
 * tag, spawns a short-lived detonation effect and then destroys its own object.
 */
using UnityEngine;

public class AOEBomb : MonoBehaviour {
	[AutoGet] private Unit unit;
	[AutoGet] private Targeter targeter;
	[AutoGet] private UnitSounds sounds;

	public int attackDmg;
	public float attackRange;
	[Header("Targeter")]
	// note: also make sure the targeter has the right tags.
	public string requireTag;
	public GameObject detonationPrefab;

	private Targeter.TargetFilter filter;

	private void Awake() {
		filter = new Targeter.TargetFilter(TargetFilter);
	}

	public void Detonate() {
		sounds.PlaySound("detonate");
		// Candidates come from the targeter within attackRange and with requireTag, and
		// TargetFilter drops any without a targetable Health, so the health check below only
		// guards against units lost in between.
		foreach (Unit target in targeter.GetAllTargets(attackRange, requireTag, filter)) {
			if (target.health) {
				target.health.TakeDamage(attackDmg);
			}
		}
		if (detonationPrefab) {
			// The effect is parented under the shared FX root, not under this object, so it
			// outlives the Destroy below and is removed on its own two seconds later.
			Destroy(Instantiate(detonationPrefab, transform.position, transform.rotation, DynamicParent.FX), 2.0f);
		}
		Destroy(gameObject);
	}

	private void OnDrawGizmosSelected() {
		if (unit) {
			// The circle adds the unit's own radius to attackRange, so it shows reach measured
			// from the unit's edge.
			DebugExtension.DrawCircle(transform.position, Color.red, unit.radius + attackRange);
		}
	}

	private bool TargetFilter(Unit target) {
		return target.health && target.health.IsTargetable;
	}
}
