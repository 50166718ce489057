// Stand-in for Unity's InputField (UnityEngine.UI): text with onValueChanged, focus by ActivateInputField until
// deselected. No typing reaches it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool focused;

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isFocused => focused;

        /// <summary>
        /// Focuses at once and selects nothing, and an inactive field loses focus; Unity focuses at
        /// the next LateUpdate, selects the field, and leaves focus alone when the field is
        /// inactive.
        /// </summary>
        public void ActivateInputField() => focused = IsActive() && IsInteractable();

        public override void OnDeselect(BaseEventData eventData)
        {
            focused = false;
            base.OnDeselect(eventData);
        }
    }
}
