using UnityEngine;

/// <summary>
/// Scene singleton giving access to the ground and fog-of-war grids.
/// </summary>
public class MapController : MonoBehaviour
{
    [Header("Scene References")]
    [SerializeField]
    private HexGrid groundGrid;

    [SerializeField]
    private HexGrid fowGrid;

    public HexGrid GroundGrid
    {
        get
        {
            return groundGrid;
        }
    }

    public HexGrid FoWGrid
    {
        get
        {
            return fowGrid;
        }
    }

	// instance...
	private static MapController instance;
	public static MapController Instance
	{
		get
		{
			return instance;
		}
	}

    private void Awake()
    {
        // The last one to wake wins; Instance is null before Awake and after the current one is
        // destroyed.
        instance = this;
    }

    void Start()
    {
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
