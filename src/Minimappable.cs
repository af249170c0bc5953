/*
 * Registers with MinimapPanel while enabled and unregisters when disabled, carrying a color,
 * sprite and size.
 */
using System.Collections.Generic;
using UnityEngine;

public class Minimappable : MonoBehaviour
{
	public Color color = Color.white;
	public Sprite sprite;
	public int size = 16;

    void Start()
    {
    }

	private void OnEnable()
	{
		MinimapPanel.Add(this);
	}

	private void OnDisable()
	{
		MinimapPanel.Remove(this);
	}
}
