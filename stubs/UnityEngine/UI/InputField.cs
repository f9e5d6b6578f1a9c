// Stand-in for UnityEngine.UI.InputField: the text a person types; onEndEdit is raised by whoever
// ends the edit. A click (OnPointerClick) would focus the field for the keyboard; here it has no
// effect. The host program types by setting text and ends the edit with onEndEdit.Invoke(text),
// as Unity's input would.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
