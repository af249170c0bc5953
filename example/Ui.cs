/*
 * Creates UI objects the way the scene files would hold them, for Scenes to assemble. Object makes
 * every one, and the other helpers add a Canvas, Text, Button, Slider, Dropdown or Toggle to it
 * and return that component.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the UI objects of the scenes: what the scene files would hold.
/// </summary>
public static class Ui
{
    public static GameObject Object(Transform parent, string name, bool active = true)
    {
        GameObject go = new GameObject(name);
        // Adding a RectTransform replaces the plain Transform, so the object is laid out as UI.
        go.AddComponent<RectTransform>();
        // The false keeps the new object's local position, rotation and scale instead of its world
        // ones.
        if (parent) go.transform.SetParent(parent, false);
        // Active state is set after parenting, so an inactive object is still placed under its
        // parent.
        go.SetActive(active);
        return go;
    }

    public static GameObject Canvas(string name)
    {
        GameObject go = Object(null, name);
        go.AddComponent<Canvas>();
        return go;
    }

    public static Text Text(Transform parent, string name, string text = "")
    {
        Text t = Object(parent, name).AddComponent<Text>();
        t.text = text;
        return t;
    }

    public static Button Button(Transform parent, string name, UnityAction onClick)
    {
        Button b = Object(parent, name).AddComponent<Button>();
        // Every button gets a "Label" child text that shows its name in upper case.
        Text(b.transform, "Label", name.ToUpper());
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    public static Slider Slider(Transform parent, string name, UnityAction<float> onChange)
    {
        Slider s = Object(parent, name).AddComponent<Slider>();
        if (onChange != null) s.onValueChanged.AddListener(onChange);
        return s;
    }

    public static Dropdown Dropdown(Transform parent, string name)
    {
        return Object(parent, name).AddComponent<Dropdown>();
    }

    public static Toggle Toggle(Transform parent, string name, ToggleGroup group)
    {
        Toggle t = Object(parent, name).AddComponent<Toggle>();
        t.group = group;
        return t;
    }
}
