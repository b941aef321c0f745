// Stand-in for TextMesh Pro's dropdown: options and a value that raises onValueChanged. A click opens a
// list built from the template, with a Toggle per option; clicking an option's Toggle picks it and closes the list.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        private int m_Value;
        private GameObject m_List;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        // The caption shows the chosen option's text.
        public TMP_Text captionText { get; set; }

        // An inactive child holding the list: its first Toggle is the item, copied once per option, with
        // the option's text in the TMP_Text below it.
        public RectTransform template { get; set; }

        // Setting a new value clamps it to the options and raises onValueChanged; with no options nothing changes.
        public int value
        {
            get { return m_Value; }
            set { SetValue(value); }
        }

        private void SetValue(int input)
        {
            if (input == m_Value || options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text ?? "" : "";
            }
        }

        public bool IsExpanded
        {
            get { return m_List != null; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                Show();
            }
        }

        // Builds the list under this dropdown: a copy of the template with one item per option, each
        // placed one item height below the last, the current one on.
        public void Show()
        {
            if (IsExpanded || template == null || options.Count == 0)
            {
                return;
            }
            m_List = Instantiate(template.gameObject, transform);
            m_List.name = "Dropdown List";
            Toggle[] toggles = m_List.GetComponentsInChildren<Toggle>(true);
            if (toggles.Length == 0)
            {
                Hide();
                return;
            }
            Toggle prototype = toggles[0];
            Vector3 start = prototype.transform.localPosition;
            float step = prototype.transform is RectTransform rt ? rt.rect.height : 0f;
            for (int i = 0; i < options.Count; i++)
            {
                GameObject item = Instantiate(prototype.gameObject, prototype.transform.parent);
                item.name = "Item " + i + ": " + options[i].text;
                item.transform.localPosition = start - new Vector3(0f, step * i, 0f);
                TMP_Text label = item.GetComponentInChildren<TMP_Text>(true);
                if (label != null)
                {
                    label.text = options[i].text ?? "";
                }
                Toggle toggle = item.GetComponent<Toggle>();
                toggle.onValueChanged = new Toggle.ToggleEvent();
                toggle.isOn = i == m_Value;
                int index = i;
                toggle.onValueChanged.AddListener(on => OnSelectItem(index));
                item.SetActive(true);
            }
            prototype.gameObject.SetActive(false);
            m_List.SetActive(true);
        }

        public void Hide()
        {
            if (m_List != null)
            {
                Destroy(m_List);
                m_List = null;
            }
        }

        private void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        protected override void OnDisable()
        {
            Hide();
            base.OnDisable();
        }
    }
}
