using UnityEngine;

/// <summary>
/// Keeps this object at the position of another, such as a gauge over its unit.
/// </summary>
public class CopyPosition : MonoBehaviour
{
    public GameObject copyFrom;

    private void LateUpdate()
    {
        if (copyFrom)
        {
            transform.position = copyFrom.transform.position;
        }
    }
}
