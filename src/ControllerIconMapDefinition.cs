/*
 * Chooses the icons to show for a Rewired action, based on the controller the player last used.
 * GetIconsForAction picks an icon map: a gamepad-specific map matched by hardware type GUID, the
 * generic gamepad map, or the keyboard and mouse maps. FillInputIcons then turns each element
 * bound to the action into one icon from that map. The gamepad choice is cached per hardware
 * identifier for the life of the asset instance.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Rewired.Data.Mapping;

[CreateAssetMenu(fileName = "new-controller-icon-mapping", menuName = "Controller Icon Mapping")]
public class ControllerIconMapDefinition : ScriptableObject {
    [SerializeField] private InputIconMapDefinition gamepadMap;
    [SerializeField] private InputIconMapDefinition keyboardMap;
    [SerializeField] private InputIconMapDefinition mouseMap;
    /// <summary>
    /// Gamepad-specific overrides; the first entry whose joystick GUID equals the controller's
    /// hardware type GUID wins.
    /// </summary>
    [SerializeField] private MapEntry[] gamepadMaps;

    /// <summary>
    /// Reused buffer for template lookups, cleared before each use so no allocation happens per
    /// binding.
    /// </summary>
    private List<ControllerTemplateElementTarget> _elementTargets = new List<ControllerTemplateElementTarget>();

    /// <summary>
    /// Keyed by hardware identifier; once an entry exists gamepadMaps is not searched again for it,
    /// so later changes to gamepadMaps don't reach controllers already cached.
    /// </summary>
    private Dictionary<string, InputIconMapDefinition> guidCache = new Dictionary<string, InputIconMapDefinition>();

    [System.Serializable]
    public struct MapEntry {
        public HardwareJoystickMap joystick;
        public InputIconMapDefinition definition;
    }
    // if no controller, will use keyboard/mouse
    public bool GetIconsForAction(int actionId, Player player, List<InputIcon> inputIcons) {
        // The caller's list is emptied first so it holds only this call's icons; the result is
        // true when at least one binding produced an icon.
        inputIcons.Clear();
        var controller = Util.GetLastControllerForKeyHints(player);
        if (controller != null && controller.type == ControllerType.Joystick) {
            InputIconMapDefinition iconMap;
            if (!guidCache.TryGetValue(controller.hardwareIdentifier, out iconMap)) {
                var joystick = controller as Joystick;
                if (joystick != null) {
                    foreach (var map in gamepadMaps) {
                        if (map.joystick.Guid == joystick.hardwareTypeGuid) {
                            Debug.LogFormat("Found gamepad specific icon map: {0}, {1}, {2}", joystick.hardwareName, joystick.hardwareIdentifier, joystick.hardwareTypeGuid);
                            iconMap = map.definition;
                            break;
                        }
                    }
                }
                if (iconMap == null) { // no map found, use generic
                    Debug.LogFormat("Using generic gamepad template for: {0}, {1}", controller.hardwareName, controller.hardwareIdentifier);
                    iconMap = gamepadMap;
                }
                // The generic fallback is cached too, so the log lines above appear once per
                // identifier.
                guidCache.Add(controller.hardwareIdentifier, iconMap);
            }
            FillInputIcons(inputIcons, iconMap, player, controller, actionId);
            return inputIcons.Count > 0;
        }
        else {
            // no controller, use keyboard/mouse
            FillInputIcons(inputIcons, keyboardMap, player, ReInput.controllers.Keyboard, actionId);
            // Keyboard icons come first in the list, then mouse icons.
            FillInputIcons(inputIcons, mouseMap, player, ReInput.controllers.Mouse, actionId);
            return inputIcons.Count > 0;
        }
    }

    private void FillInputIcons(List<InputIcon> inputIcons, InputIconMapDefinition iconMap, Player player, Controller controller, int actionId) {
        // get input ids, and then remap them if using a template
        foreach (var map in player.controllers.maps.ElementMapsWithAction(controller, actionId, false)) {
            int elementId = map.elementIdentifierId;
            if (iconMap.isTemplate && controller.templateCount > 0) {
                _elementTargets.Clear();
                // Only the first template is consulted; when a binding has no target in it, the
                // raw element id is kept.
                controller.Templates[0].GetElementTargets(map, _elementTargets);
                if (_elementTargets.Count > 0) {
                    elementId = _elementTargets[0].element.id;
                }
            }
            // An element with no entry in the map still adds an icon, the default value
            // GetInputIcon returns.
            var icon = iconMap.GetInputIcon(elementId);
            inputIcons.Add(icon);
        }
    }
}
