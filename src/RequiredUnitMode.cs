using UnityEngine;

/// <summary>
/// The icon over an object that a unit mode is needed for.
/// </summary>
public class RequiredUnitMode : MonoBehaviour
{
    public void SetEnabledIcon(bool enabled)
    {
    }

    public void SetAlwaysShow(bool show)
    {
    }
}
