using UnityEngine;

/// <summary>
/// A beam from a muzzle to a target unit, drawn by the LineRenderer on the same object.
/// </summary>
public class Beam : MonoBehaviour
{
    public Transform shootMuzzle;

    public Unit Target { get; set; }

    [AutoGet] private LineRenderer line;

    private void LateUpdate()
    {
        if (line && shootMuzzle && Target)
        {
            line.SetPosition(0, shootMuzzle.position);
            line.SetPosition(1, Target.transform.position);
        }
    }
}
