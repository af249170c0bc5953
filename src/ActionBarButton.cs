using UnityEngine;

/// <summary>
/// A button of the HUD's action bar: it does its action when the action is available, and
/// otherwise tells why not.
/// </summary>
public class ActionBarButton : MonoBehaviour
{
    public IActionBarAction action;

    public void OnClick()
    {
        if (action.IsEnabled())
        {
            action.Do();
        }
        else
        {
            Debug.LogFormat("{0} is not available: {1}", name, action.GetDescription());
        }
    }
}
