using UnityEngine;

/// <summary>
/// The on-screen reticle that a gamepad moves in place of the mouse. It starts in the middle of
/// the screen.
/// </summary>
public class ReticleController : MonoBehaviour
{
    public static ReticleController Instance { get; private set; }

    public Vector3 screenPosition;

    private void Awake()
    {
        Instance = this;
        screenPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
