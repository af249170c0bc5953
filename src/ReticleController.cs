using UnityEngine;

/// <summary>
/// The on-screen reticle that a gamepad moves in place of the mouse.
/// </summary>
public class ReticleController : MonoBehaviour
{
    public static ReticleController Instance { get; private set; }

    public Vector3 screenPosition;
}
