// Stand-in for Rewired, the input library: players with actions, the keyboard, mouse and
// joysticks, the element maps that bind actions to controller elements, controller templates,
// and the ControlMapper screen. The host sets the input values and the maps. Not the library;
// see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }

    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();

        /// <summary>Forgets the players' input, maps and joysticks (the host's reset).</summary>
        public static void Reset()
        {
            players.all.Clear();
            controllers.Joysticks.Clear();
        }

        public class PlayerHelper
        {
            internal readonly Dictionary<int, Player> all = new Dictionary<int, Player>();

            /// <summary>
            /// Any id gets a player here, made on first use; Rewired itself returns null for an id
            /// it has no player for.
            /// </summary>
            public Player GetPlayer(int playerId)
            {
                Player p;
                if (!all.TryGetValue(playerId, out p)) all[playerId] = p = new Player(playerId);
                return p;
            }
        }

        public class ControllerHelper
        {
            public readonly Keyboard Keyboard = new Keyboard();
            public readonly Mouse Mouse = new Mouse();
            public readonly List<Joystick> Joysticks = new List<Joystick>();
        }
    }

    /// <summary>A player's actions, by action id. Press and SetAxis are the host's.</summary>
    public class Player
    {
        readonly Dictionary<int, int> pressFrame = new Dictionary<int, int>();
        readonly Dictionary<int, int> releaseFrame = new Dictionary<int, int>();
        readonly HashSet<int> held = new HashSet<int>();
        readonly Dictionary<int, KeyValuePair<float, int>> axes = new Dictionary<int, KeyValuePair<float, int>>();

        public readonly int id;
        public readonly ControllerHelper controllers = new ControllerHelper();

        public Player(int id) { this.id = id; }

        int NextFrame { get { return Time.frameCount + 1; } }

        public bool GetButton(int actionId) { return held.Contains(actionId) || GetButtonDown(actionId); }

        public bool GetButtonDown(int actionId)
        {
            int f;
            return pressFrame.TryGetValue(actionId, out f) && f == Time.frameCount;
        }

        public bool GetButtonUp(int actionId)
        {
            int f;
            return releaseFrame.TryGetValue(actionId, out f) && f == Time.frameCount;
        }

        public float GetAxis(int actionId)
        {
            KeyValuePair<float, int> v;
            if (!axes.TryGetValue(actionId, out v) || (v.Value >= 0 && v.Value != Time.frameCount)) return 0f;
            return v.Key;
        }

        /// <summary>Pressed in the next frame and released in the one after.</summary>
        public void Press(int actionId)
        {
            pressFrame[actionId] = NextFrame;
            releaseFrame[actionId] = NextFrame + 1;
        }

        /// <summary>Held from the next frame until released.</summary>
        public void Hold(int actionId, bool down)
        {
            if (down && held.Add(actionId)) pressFrame[actionId] = NextFrame;
            else if (!down && held.Remove(actionId)) releaseFrame[actionId] = NextFrame;
        }

        /// <summary>An axis value for the next frame only, or until changed.</summary>
        public void SetAxis(int actionId, float value, bool oneFrame)
        {
            axes[actionId] = new KeyValuePair<float, int>(value, oneFrame ? NextFrame : -1);
        }

        public class ControllerHelper
        {
            public readonly MapHelper maps = new MapHelper();
            public Controller lastActiveController;

            public PlayerMouse Mouse { get; } = new PlayerMouse();

            /// <summary>
            /// Gives whatever the host last stored in lastActiveController, null until then;
            /// Rewired tracks the last controller used on its own.
            /// </summary>
            public Controller GetLastActiveController() { return lastActiveController; }

            /// <summary>
            /// Every joystick known to ReInput, whether or not this player has it; in Rewired a
            /// player's list holds only the joysticks assigned to that player.
            /// </summary>
            public IList<Joystick> Joysticks { get { return ReInput.controllers.Joysticks; } }
        }

        public class PlayerMouse
        {
            public Vector2 screenPosition { get { return Input.mousePosition; } }
        }

        /// <summary>The element maps: which element of which controller each action is bound to.</summary>
        public class MapHelper
        {
            readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

            public ActionElementMap AddElementMap(Controller controller, int actionId, int elementIdentifierId)
            {
                ActionElementMap map = new ActionElementMap(controller, actionId, elementIdentifierId);
                elementMaps.Add(map);
                return map;
            }

            public IEnumerable<ActionElementMap> ElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps)
            {
                return elementMaps.Where(m => m.controller == controller && m.actionId == actionId && (m.enabled || !skipDisabledMaps)).ToArray();
            }
        }
    }

    public class ActionElementMap
    {
        internal readonly Controller controller;
        public readonly int actionId;
        public readonly int elementIdentifierId;
        public bool enabled = true;

        public ActionElementMap(Controller controller, int actionId, int elementIdentifierId)
        {
            this.controller = controller;
            this.actionId = actionId;
            this.elementIdentifierId = elementIdentifierId;
        }
    }

    public class Controller
    {
        public ControllerType type { get; protected set; }
        public string hardwareIdentifier = "";
        public string hardwareName = "";
        public readonly List<IControllerTemplate> Templates = new List<IControllerTemplate>();

        public int templateCount { get { return Templates.Count; } }
    }

    public class Keyboard : Controller
    {
        public Keyboard() { type = ControllerType.Keyboard; hardwareIdentifier = hardwareName = "Keyboard"; }
    }

    public class Mouse : Controller
    {
        public Mouse() { type = ControllerType.Mouse; hardwareIdentifier = hardwareName = "Mouse"; }
    }

    public class Joystick : Controller
    {
        public Guid hardwareTypeGuid;

        public Joystick(string name, string identifier, Guid hardwareTypeGuid)
        {
            type = ControllerType.Joystick;
            hardwareName = name;
            hardwareIdentifier = identifier;
            this.hardwareTypeGuid = hardwareTypeGuid;
        }
    }

    public interface IControllerTemplateElement
    {
        int id { get; }
    }

    public interface IControllerTemplate
    {
        int GetElementTargets(ActionElementMap map, IList<ControllerTemplateElementTarget> results);
    }

    public struct ControllerTemplateElementTarget
    {
        public IControllerTemplateElement element;
    }

    /// <summary>A template that names each device element by a template element id.</summary>
    public class ControllerTemplate : IControllerTemplate
    {
        class Element : IControllerTemplateElement
        {
            public int id { get; set; }
        }

        public readonly Dictionary<int, int> elementIds = new Dictionary<int, int>();

        public int GetElementTargets(ActionElementMap map, IList<ControllerTemplateElementTarget> results)
        {
            int templateId;
            if (!elementIds.TryGetValue(map.elementIdentifierId, out templateId)) return 0;
            results.Add(new ControllerTemplateElementTarget { element = new Element { id = templateId } });
            return 1;
        }
    }
}

namespace Rewired.Data.Mapping
{
    public class HardwareJoystickMap : ScriptableObject
    {
        public Guid Guid;
    }
}

namespace Rewired.UI.ControlMapper
{
    /// <summary>The key binding screen: open or closed; closing raises onScreenClosed.</summary>
    public class ControlMapper : MonoBehaviour
    {
        public event Action onScreenClosed;

        public bool isOpen { get; private set; }

        public void Open()
        {
            isOpen = true;
        }

        /// <summary>
        /// The save argument is ignored and nothing is shown or stored; Rewired's ControlMapper
        /// saves the user's bindings when save is true.
        /// </summary>
        public void Close(bool save)
        {
            if (!isOpen) return;
            isOpen = false;
            onScreenClosed?.Invoke();
        }
    }
}
