/*
 * Paints cells with the mouse: while the left button is held off the UI, a ray from the player
 * camera hits the scene, and HexGrid.ColorCell tints the cell there with the color SelectColor
 * chose.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HexMapEditor : MonoBehaviour 
{
	public Color[] colors;

	public HexGrid hexGrid;

	private Color activeColor;

	void Awake () 
	{
		SelectColor(0);
	}

	void Update () 
	{
		if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject())
		{
			HandleInput();
		}
	}

	void HandleInput () 
	{

        if (Physics.Raycast(PlayerController.Instance.Camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
        {
            hexGrid.ColorCell(hit.point, activeColor);
        }
    }

	public void SelectColor (int index) 
	{
		activeColor = colors[index];
	}
}
