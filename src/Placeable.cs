using UnityEngine;

public class Placeable : MonoBehaviour {

	public GameObject completePrefab;

	public bool IsPlaceComplete { get; set; }

	[AutoGet]
	private	Unit unit;

	[HideInInspector]
	public ActionData.Action build_action;

	private void Update() {
		
		if ( IsPlaceComplete ) {
			return;
		}

		// Destroy if we aren't placing anymore
		if ( !unit.IsTargetLocked ) {
			// Losing the target lock cancels placement: the cost is refunded and the placeholder
			// removed.
			PlayerController.Instance.RefundCostResources( build_action.cost );
			Destroy(gameObject);
		}
	}

	// We completed the placement!
	public void Complete() {

		// Set before Destroy, which is deferred to the end of the frame, so a later Update this
		// frame won't refund as well.
		IsPlaceComplete = true;

		// Create complete prefab; it starts unbuilt, and keeps the action it was built by.
		{
			GameObject building = Instantiate( completePrefab, transform.position, transform.rotation, DynamicParent.World );
			building.GetComponent<Constructable>().build_action = build_action;
			building.GetComponent<Health>().StartBuild();
			Destroy(gameObject);
		}
	}
}
