using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The icon over an object that a crew mode must work on, such as an engineer for a crashed pod.
/// The icon shows while the object is hovered, or always when set to; it is greyed out while the
/// work can't be done.
/// </summary>
public class RequiredUnitMode : MonoBehaviour
{
    public GameObject icon;

    [AutoGet] private Unit unit;

    private bool alwaysShow;

    public void SetEnabledIcon(bool enabled)
    {
        icon.GetComponent<Image>().color = enabled ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    public void SetAlwaysShow(bool show)
    {
        alwaysShow = show;
    }

    private void Update()
    {
        icon.SetActive(alwaysShow || (unit && unit.Hovered));
    }
}
