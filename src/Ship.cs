using UnityEngine;

/// <summary>
/// The crew's ship. While it is locked down the crew can neither evacuate nor launch.
/// </summary>
public class Ship : MonoBehaviour
{
    public bool IsLockedDown { get; set; }
}
