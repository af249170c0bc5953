/*
 * Sets up player 0's input and the icons that show it, all through Rewired's registries. Register
 * binds keyboard keys and mouse buttons to the PlayerController actions. It then builds the icon
 * asset: a template icon map for any gamepad, and a separate map for the one pad whose Guid is
 * KnownPadGuid. Gamepad adds a joystick at run time and binds its elements to the same actions.
 * The known pad's element ids are offset by 100, in both its icon map and its bindings, so the two
 * stay in step. Set writes private fields by reflection.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Data.Mapping;
using UnityEngine;

/// <summary>
/// The player's input setup, as Rewired's input manager holds it: which keyboard, mouse and
/// gamepad element each action is bound to, and the icon maps that show those elements.
/// </summary>
public static class Controls
{
    /// <summary>The gamepad that has an icon map of its own.</summary>
    public static readonly Guid KnownPadGuid = new Guid("d74a350e-fe8b-4e9e-bbcd-efff16d34115");

    /// <summary>
    /// Null until Register runs, and replaced by a fresh instance on each call to Register.
    /// </summary>
    public static ControllerIconMapDefinition Icons;

    // Element ids on the devices, and the template's ids for a gamepad's stick, A, B and triggers.
    const int KeyA = 1, KeyD = 4, KeyW = 23, KeyS = 19, KeyF = 6, KeyQ = 17, KeyE = 5;
    const int MouseLeft = 3, MouseRight = 4, WheelUp = 20, WheelDown = 21;
    /// <summary>
    /// These are template ids. Gamepad gives a pad's own element the id offset + template id, so A
    /// on the known pad is 100 + 6 = 106.
    /// </summary>
    const int PadStickX = 0, PadStickY = 1, PadA = 6, PadB = 7, PadLB = 10, PadRB = 11;

    public static void Register()
    {
        Player player = ReInput.players.GetPlayer(0);
        Keyboard keyboard = ReInput.controllers.Keyboard;
        Mouse mouse = ReInput.controllers.Mouse;
        // Bind adds one element map per key on the same action, A and then D. Nothing here marks
        // either key as positive or negative.
        Bind(player, keyboard, PlayerController.Actions.CameraX, KeyA, KeyD);
        Bind(player, keyboard, PlayerController.Actions.CameraY, KeyS, KeyW);
        Bind(player, keyboard, PlayerController.Actions.CamFollow, KeyF);
        Bind(player, keyboard, PlayerController.Actions.ZoomIn, KeyQ);
        Bind(player, keyboard, PlayerController.Actions.ZoomOut, KeyE);
        Bind(player, mouse, PlayerController.Actions.Select, MouseLeft);
        Bind(player, mouse, PlayerController.Actions.DragPan, MouseRight);
        // The wheel drives the same ZoomIn and ZoomOut actions as Q and E, so either device works.
        Bind(player, mouse, PlayerController.Actions.ZoomIn, WheelUp);
        Bind(player, mouse, PlayerController.Actions.ZoomOut, WheelDown);

        Icons = ScriptableObject.CreateInstance<ControllerIconMapDefinition>();
        // The generic map is flagged as a template and keyed on template ids 0 to 11. The known
        // pad's map is not a template and is keyed on 100 and up. That matches the offset Gamepad
        // uses for KnownPadGuid, so A is 106 in both places.
        InputIconMapDefinition pad = IconMap(true, PadStickX, PadStickY, PadA, PadB, PadLB, PadRB);
        InputIconMapDefinition knownPad = IconMap(false, 100 + PadStickX, 100 + PadStickY, 100 + PadA, 100 + PadB, 100 + PadLB, 100 + PadRB);
        // This map carries only the Guid, which is what ties the gamepadMaps entry to that one
        // pad.
        HardwareJoystickMap known = ScriptableObject.CreateInstance<HardwareJoystickMap>();
        known.Guid = KnownPadGuid;
        // The definition's fields are non-public, so Set writes them by name. Each name must match
        // a private field exactly.
        Set(Icons, "gamepadMap", pad);
        Set(Icons, "keyboardMap", IconMap(false, KeyA, KeyD, KeyW, KeyS, KeyF, KeyQ, KeyE));
        Set(Icons, "mouseMap", IconMap(false, MouseLeft, MouseRight, WheelUp, WheelDown));
        Set(Icons, "gamepadMaps", new[] { new ControllerIconMapDefinition.MapEntry { joystick = known, definition = knownPad } });
        // Registered only after all four icon fields are filled.
        UnityHost.RegisterAsset("Input/ControllerIcons", Icons);
    }

    /// <summary>A gamepad: its elements are bound as the template's elements are.</summary>
    public static Joystick Gamepad(string name, Guid guid)
    {
        // The suffix counts joysticks before this one is added. The first pad is named "name-0"
        // and the next "name-1".
        Joystick pad = new Joystick(name, name + "-" + ReInput.controllers.Joysticks.Count, guid);
        ControllerTemplate template = new ControllerTemplate();
        // KnownPadGuid gives 100 and any other Guid gives 50. For an unknown pad, A becomes 50 + 6
        // = 56.
        int offset = guid == KnownPadGuid ? 100 : 50;
        // Maps each of the pad's own ids back to its template id, for example elementIds[56] = 6.
        foreach (int id in new[] { PadStickX, PadStickY, PadA, PadB, PadLB, PadRB }) template.elementIds[offset + id] = id;
        pad.Templates.Add(template);
        ReInput.controllers.Joysticks.Add(pad);

        Player player = ReInput.players.GetPlayer(0);
        // Binds the pad's own offset ids, not the template ids.
        Bind(player, pad, PlayerController.Actions.CameraX, offset + PadStickX);
        Bind(player, pad, PlayerController.Actions.CameraY, offset + PadStickY);
        Bind(player, pad, PlayerController.Actions.Select, offset + PadA);
        Bind(player, pad, PlayerController.Actions.CamFollow, offset + PadB);
        Bind(player, pad, PlayerController.Actions.ZoomIn, offset + PadLB);
        Bind(player, pad, PlayerController.Actions.ZoomOut, offset + PadRB);
        return pad;
    }

    /// <summary>
    /// Adds one element map per listed element, in order. An empty list adds nothing.
    /// </summary>
    static void Bind(Player player, Controller controller, PlayerController.Actions action, params int[] elements)
    {
        foreach (int element in elements) player.controllers.maps.AddElementMap(controller, (int)action, element);
    }

    /// <summary>
    /// Makes one icon per id, each with a new sprite named "icon-" + id. A repeated id yields a
    /// repeated icon.
    /// </summary>
    static InputIconMapDefinition IconMap(bool template, params int[] ids)
    {
        InputIconMapDefinition map = ScriptableObject.CreateInstance<InputIconMapDefinition>();
        map.isTemplate = template;
        List<InputIcon> icons = new List<InputIcon>();
        foreach (int id in ids) icons.Add(new InputIcon { InputId = id, sprite = new Sprite { name = "icon-" + id } });
        Set(map, "inputIcons", icons.ToArray());
        return map;
    }

    static void Set(object target, string field, object value)
    {
        // Looks for a non-public instance field on the target's runtime type. If no such field
        // exists, GetField returns null and SetValue throws a NullReferenceException.
        target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);
    }
}
