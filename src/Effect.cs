using UnityEngine;

/// <summary>
/// A line effect between two objects, such as the line from a unit to its move marker, drawn by
/// the LineRenderer on the same object yOffset above the ground.
/// </summary>
public class Effect : MonoBehaviour
{
    public GameObject lineStartObject;
    public GameObject lineEndObject;
    public float yOffset;

    [AutoGet] private LineRenderer line;

    private void LateUpdate()
    {
        if (line && lineStartObject && lineEndObject)
        {
            Vector3 offset = new Vector3(0f, yOffset, 0f);
            line.SetPosition(0, lineStartObject.transform.position + offset);
            line.SetPosition(1, lineEndObject.transform.position + offset);
        }
    }
}
