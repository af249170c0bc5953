// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems): the widgets keep their values and raise their events as the
// engine's do; they draw nothing. Not the engine; see README.md.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners in the order they were added; a scene's wiring is added the same way.</summary>
    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable()
        {
            if (current == null) current = this;
        }

        void OnDisable()
        {
            // When the current EventSystem is disabled, current becomes null here. Unity instead
            // falls back to another enabled EventSystem if one exists.
            if (current == this) current = null;
        }

        /// <summary>Whether the pointer is over a UI element; the host sets it.</summary>
        public bool pointerOverGameObject;

        /// <summary>
        /// Only stores the object. Unity's EventSystem also sends deselect and select events to the
        /// old and new selections, which this stub never raises.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        /// <summary>
        /// Returns the flag the host sets. Unity answers by testing the pointer against the UI it
        /// hits.
        /// </summary>
        public bool IsPointerOverGameObject() { return pointerOverGameObject; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;

        public bool IsInteractable() { return interactable && enabled; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>What a click does: nothing on a button that is inactive or not interactable.</summary>
        public void Press()
        {
            if (IsInteractable() && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        float min;
        float max = 1f;
        float current;

        public float minValue { get { return min; } set { min = value; this.value = current; } }
        public float maxValue { get { return max; } set { max = value; this.value = current; } }

        /// <summary>Kept between minValue and maxValue; a change raises onValueChanged.</summary>
        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(value, min, max);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ToggleGroup : Behaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();

        internal void NotifyOn(Toggle on)
        {
            foreach (Toggle t in toggles.ToArray())
            {
                if (t != on && t.isOn) t.isOn = false;
            }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] ToggleGroup m_Group;
        bool on;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group) m_Group.toggles.Remove(this);
                m_Group = value;
                if (m_Group) m_Group.toggles.Add(this);
                if (on && m_Group) m_Group.NotifyOn(this);
            }
        }

        void Awake()
        {
            if (m_Group && !m_Group.toggles.Contains(this)) m_Group.toggles.Add(this);
        }

        /// <summary>Turning one on in a group turns the others off.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (value == on) return;
                if (!value && m_Group && !m_Group.allowSwitchOff && !m_Group.toggles.Exists(t => t != this && t.on)) return;
                on = value;
                if (on && m_Group) m_Group.NotifyOn(this);
                onValueChanged.Invoke(on);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        List<OptionData> optionList = new List<OptionData>();
        int current;

        public List<OptionData> options
        {
            get { return optionList; }
            set { optionList = value; }
        }

        public int value
        {
            get { return current; }
            set
            {
                int v = Mathf.Clamp(value, 0, Mathf.Max(0, optionList.Count - 1));
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
