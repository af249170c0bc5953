// A skinnable model that can display modes
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes Update run in the editor too, and Update rebuilds the model every frame
/// while not playing.
/// </summary>
[ExecuteInEditMode]

public class ModeSkin : MonoBehaviour {
	public AgentController.Mode mode;

	[Header("YAML Data")]
	public ModeSkinData skinData;
	public RigData	rigData;
	public GearData	gearData;

	// Active model instance and prefab used
	private GameObject model;
	private GameObject prefabUsed;
	private AgentController.Mode modeUsed;
	private List<Transform> muzzles     = new List<Transform>();
	private Animator 		animator;
	private int 			active_muzzle;
	/// <summary>
	/// Indexes the muzzles gathered by the last RefreshModel, in the order of Skin.equip; it throws
	/// when no muzzle was found or active_muzzle is out of range.
	/// </summary>
	public Transform Muzzle {
		get {
			return muzzles[active_muzzle];
		}
	}

	// Internal access to skin and rig
	public ModeSkinData.Skin Skin {
		get {
			// The key is the mode name in lower case, so a mode named Foo reads the "foo" entry; a
			// missing entry throws.
			string modeKey = mode.ToString().ToLower();
			return skinData.Skins[modeKey];
		}
	}
	public RigData.Rig Rig {
		get {
			if ( rigData ) {
				// Always the "peep" rig; null until a rigData asset is assigned, which makes
				// RefreshModel return early.
				return rigData.Rigs["peep"];
			} else {
				return null;
			}
		}
	}

	/// <summary>
	/// Keyed by attach point name and cleared, with muzzles, by CleanupAttachments.
	/// </summary>
	private Dictionary<string, GameObject> attachments = new Dictionary<string, GameObject>();

	public int MuzzleCount {
		get {
			return muzzles.Count;
		}
	}
	
	private void Awake() {

	}

	private void Start() {
		RefreshModel();
	}
	
	private void Update() {
		if ( !Application.isPlaying ) {
			RefreshModel();
		}
	}

	private void OnEnable() {
		animator = GetComponent<Animator>();		
	}

	private void OnDisable() {
		Cleanup();
		CleanupAttachments();
	}
	
	
	private void RefreshModel() {

		// Rig might have loaded late, return early and we'll try again in Update
		if ( Rig == null ) {
			return;
		}

		GameObject prefab = Resources.Load<GameObject>("Characters/" + Rig.model);
		
		// If it changed early out
		if ( model && prefabUsed != prefab ) {
			Cleanup();
		}

		// If player has model active
		bool instantiate = prefab && !model;

		if ( instantiate ) {

			model = Instantiate(prefab, transform, false);
			model.hideFlags = Util.HideFlags;
			prefabUsed = prefab;
			if ( animator ) {
				// Rebind lets the Animator bind to the newly instantiated hierarchy.
				animator.Rebind();
			}
		}

		// Refresh stuff
		if ( model && ( ( Application.isPlaying || modeUsed != mode ) || instantiate )) {
			modeUsed = mode;
			RefreshModeParts();
			FixBodyMaterial();
		}

		// Setup attachments
		CleanupAttachments();
		for ( int i = 0; i < Skin.equip.Count; ++i ) {
			ModeSkinData.Equip equip = Skin.equip[i];
			GearData.Item gear = gearData.Items[equip.gear];

			// An attach point set on the equip entry overrides the gear's default.
			string attachPoint = equip.attach ?? gear.attach;
			RigData.AttachPoint attach = Rig.attachPoints[attachPoint];
			Transform attachParent = Util.FindRecursive(transform, attach.bone);

			GameObject attachModel = Instantiate(Resources.Load<GameObject>("Characters/" + gear.prefab), attachParent, false);
			attachModel.hideFlags = Util.HideFlags;

			attachments[attachPoint] = attachModel;

			if ( gear.muzzle != null && gear.muzzle.Length > 0 ) {
				Transform muzzle = Util.FindRecursive(attachModel.transform, gear.muzzle);
				if ( muzzle != null ) {
					muzzles.Add(muzzle);
				}
			}
		}
	}

	private void Cleanup() {
		Util.Destroy(model);
		model = null;
		prefabUsed = null;
	}
	
	private void CleanupAttachments() {
		foreach (KeyValuePair<string, GameObject> entry in attachments) {
			Util.Destroy(entry.Value);
		}
		attachments.Clear();
		muzzles.Clear();
	}
	
	private void RefreshModeParts() {
		
		// Parts of the current mode are activated and parts of every other mode deactivated; part
		// "arm" with mode Foo looks for child "arm_foo".
		foreach (AgentController.Mode test_mode in System.Enum.GetValues(typeof(AgentController.Mode))) {
			bool setActive = test_mode == mode;

			// Activate mode specific parts
			foreach (string part in Rig.modeParts) {
				string key = string.Format("{0}_{1}", part, test_mode.ToString()).ToLower();
				// Transform.Find with a plain name only checks direct children of the model root.
				Transform modePart = model.transform.Find(key);
				if ( modePart ) {
					modePart.gameObject.SetActive(setActive);
				}
			}
		}
	}

	private void FixBodyMaterial() {
		// Does nothing when the material isn't found; missing body parts are skipped.
		Material bodyMaterial = Resources.Load<Material>("Characters/Materials/" + Skin.bodyMaterial);
		if ( bodyMaterial ) {
			foreach (string part in Rig.bodyMaterialParts) {
				Transform bodyPart = model.transform.Find(part);
				if ( bodyPart) {
					bodyPart.GetComponent<Renderer>().material = bodyMaterial;
				}
			}
		}
	}

	public void SetMode( AgentController.Mode set_mode ) {
		mode = set_mode;
		RefreshModel();
	}

	public void SetActiveMuzzle(int active) {
		// Not range checked; Muzzle fails later on a bad index.
		active_muzzle = active;
	}
	
}
