/*
 * Holds a list of icons and returns the first whose InputId matches.
 */
using UnityEngine;
using Rewired;

[CreateAssetMenu(fileName = "new-input-icon-mapping", menuName = "Input Icon Mapping")]
public class InputIconMapDefinition : ScriptableObject {
    public bool isTemplate;
    [SerializeField] private InputIcon[] inputIcons;

    public InputIcon GetInputIcon(int inputId) {
        foreach (var icon in inputIcons) {
            if (icon.InputId == inputId) {
                return icon;
            }
        }
        // No match yields a default-valued icon rather than null or an error.
        return default(InputIcon);
    }
}
