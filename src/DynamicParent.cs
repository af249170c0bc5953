/*
 * Creates empty UI, World, Units, NPCs and FX containers under itself in Awake and exposes their
 * transforms statically, so spawned objects can be parented by category; HUD comes from a
 * serialized field instead.
 */
using UnityEngine;

public class DynamicParent : MonoBehaviour {
    public static Transform UI { get { return instance.ui.transform; } }
    public static Transform World { get { return instance.world.transform; } }
    public static Transform Units { get { return instance.units.transform; } }
    public static Transform NPCs { get { return instance.npcs.transform; } }
    public static Transform FX { get { return instance.fx.transform; } }
    public static Transform HUD { get { return instance.hud.transform; } }

    GameObject ui;
    GameObject world;
    GameObject units;
    GameObject npcs;
    GameObject fx;
    [SerializeField] GameObject hud;

    static DynamicParent instance;

    void Awake()
    {
        // The last instance to wake wins.
        instance = this;

        ui = new GameObject("UI");
        ui.transform.SetParent(this.transform, true);

        world = new GameObject("World");
        world.transform.SetParent(this.transform, true);

        units = new GameObject("Units");
        units.transform.SetParent(this.transform, true);

        npcs = new GameObject("NPCs");
        npcs.transform.SetParent(this.transform, true);

        fx = new GameObject("FX");
        fx.transform.SetParent(this.transform, true);
    }

	// Use this for initialization
	void Start () 
    {	
	}

    void OnDisable()
    {
        // Once disabled, every static property throws a NullReferenceException until another
        // instance wakes.
        instance = null;
    }

}
