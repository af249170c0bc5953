using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The minimap: it keeps the Minimappables and shows each as an icon of its colour, sprite and
/// size, placed on the panel as the object is placed in the world.
/// </summary>
public class MinimapPanel : MonoBehaviour
{
    private static List<Minimappable> items = new List<Minimappable>();

    /// <summary>The width and depth of the world that the panel shows, centred on the origin.</summary>
    public float worldSize = 350f;

    private RectTransform panel;
    private Dictionary<Minimappable, Image> icons = new Dictionary<Minimappable, Image>();

    public static void Add(Minimappable item)
    {
        items.Add(item);
    }

    public static void Remove(Minimappable item)
    {
        items.Remove(item);
    }

    private void Awake()
    {
        panel = GetComponent<RectTransform>();
    }

    private void LateUpdate()
    {
        // Icons of objects that are gone are removed.
        foreach (Minimappable item in new List<Minimappable>(icons.Keys))
        {
            if (!items.Contains(item))
            {
                Destroy(icons[item].gameObject);
                icons.Remove(item);
            }
        }

        foreach (Minimappable item in items)
        {
            Image icon;
            if (!icons.TryGetValue(item, out icon))
            {
                GameObject go = new GameObject("Icon");
                go.AddComponent<RectTransform>();
                go.transform.SetParent(transform, false);
                icon = go.AddComponent<Image>();
                icons[item] = icon;
            }

            Vector3 pos = item.transform.position;
            icon.color = item.color;
            icon.sprite = item.sprite;
            icon.rectTransform.sizeDelta = new Vector2(item.size, item.size);
            icon.rectTransform.anchoredPosition = new Vector2(pos.x / worldSize * panel.sizeDelta.x, pos.z / worldSize * panel.sizeDelta.y);
        }
    }
}
