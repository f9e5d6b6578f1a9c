// Stand-in for UnityEngine.UI.Toggle: an on/off control that raises onValueChanged when isOn
// changes and keeps to its ToggleGroup (switching one on switches the others off; the last one
// on stays on unless the group allows switching off). The host program clicks it through
// OnPointerClick, as Unity's input would.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup joined;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && m_Group.isActiveAndEnabled && IsActive()
                    && (m_IsOn || !m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (IsActive()) JoinGroup(m_Group);
            }
        }

        void JoinGroup(ToggleGroup newGroup)
        {
            if (!ReferenceEquals(joined, null)) joined.toggles.Remove(this);
            joined = null;
            if (newGroup == null || !IsActive()) return;
            joined = newGroup;
            newGroup.toggles.Add(this);
            if (m_IsOn) newGroup.NotifyToggleOn(this);
        }

        void OnEnable() { JoinGroup(m_Group); }
        void OnDisable() { JoinGroup(null); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }
    }
}
