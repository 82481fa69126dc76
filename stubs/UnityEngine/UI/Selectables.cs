// Stand-in for UnityEngine.UI (Unity UI): interactive widgets (Button, Toggle, ToggleGroup, Slider, InputField) that hold values and raise events. Not the real engine.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual void Select()
        {
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // Only the visual state would change here; nothing is drawn.
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;
        private ToggleGroup m_Group;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group?.Unregister(this); m_Group = value; m_Group?.Register(this); if (m_IsOn) m_Group?.NotifyToggleOn(this); }
        }

        public bool isOn { get => m_IsOn; set => Set(value); }

        private void Set(bool value)
        {
            // This stub has no allowSwitchOff, so a toggle in a group can always be turned off,
            // unlike Unity, where by default a group keeps its last toggle that is on from
            // switching off.
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (value) m_Group?.NotifyToggleOn(this);
            onValueChanged.Invoke(value);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        // Not readonly: Instantiate copies it, pointing at the cloned toggles.
        private List<Toggle> m_Toggles = new List<Toggle>();

        internal void Register(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }
        internal void Unregister(Toggle t) => m_Toggles.Remove(t);

        internal void NotifyToggleOn(Toggle on)
        {
            foreach (var t in m_Toggles.ToArray())
                if (t != on) t.isOn = false;
        }

        public void SetAllTogglesOff()
        {
            foreach (var t in m_Toggles.ToArray()) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        private float m_Min, m_Max = 1f, m_Value;
        private bool m_Whole;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public RectTransform fillRect { get; set; }

        public float minValue { get => m_Min; set { m_Min = value; Set(m_Value); } }
        public float maxValue { get => m_Max; set { m_Max = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_Whole; set { m_Whole = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        private void Set(float input)
        {
            float v = m_Min <= m_Max ? Mathf.Clamp(input, m_Min, m_Max) : Mathf.Clamp(input, m_Max, m_Min);
            if (m_Whole) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        public string text { get; set; } = "";
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
    }
}
