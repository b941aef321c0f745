/*
 * Puts the localized string for one key onto a legacy UI Text and/or a TextMeshPro label on the
 * same GameObject. Update polls until the loader's dictionary exists and TextLocalized is false,
 * and then SetText writes the value and sets the flag, so the text is applied once. A reload works
 * through the loader's static event: the handler starts a coroutine that clears the flag after a
 * second, so the next Update applies the text again. Disabling also clears the flag, so
 * re-enabling reapplies the text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace XSOverlay
{
    public class LocalizedText : MonoBehaviour
    {
        // ReSharper disable once InconsistentNaming
        [SerializeField] private string stringID; // Key to look for

        /// <summary>
        /// Both references are cached in Start, so an object carrying both component types gets
        /// both updated.
        /// </summary>
        private Text text;
        private TextMeshProUGUI TMPText;

        /// <summary>
        /// Acts as the "already applied" gate that Update checks; the event coroutine and OnDisable
        /// reset it.
        /// </summary>
        public bool TextLocalized;

        void Start()
        {
            if (GetComponent<Text>() != null)
            {
                text = GetComponent<Text>();
            }
            if (GetComponent<TextMeshProUGUI>() != null)
            {
                TMPText = GetComponent<TextMeshProUGUI>();
            }
        }

        void Update()
        {
            if (LocalizationLoader.Instance != null &&
                LocalizationLoader.Instance.LocalizedDictionary != null &&
                !TextLocalized)
            {
                SetText();
            }
        }

        void OnEnable()
        {
            if (LocalizationLoader.Instance != null)
            {
                LocalizationLoader.Instance.LocalizedTexts.Add(gameObject);
            }

            // The event is static, so this handler must be removed in OnDisable; otherwise the
            // event would keep calling into disabled or destroyed components.
            LocalizationLoader.TextNeedsToBeLocalized += ListenForSetTextEvent;

        }

        void OnDisable()
        {
            if (LocalizationLoader.Instance != null)
            {
                LocalizationLoader.Instance.LocalizedTexts.Remove(gameObject);
            }
            LocalizationLoader.TextNeedsToBeLocalized -= ListenForSetTextEvent;
            // Makes the text reapply the next time the object is enabled, in case the language
            // changed while it was off.
            TextLocalized = false;
        }

        void ListenForSetTextEvent()
        {
            // The coroutine runs on this component, and because the handler is subscribed only
            // while enabled, it is only started on an active object.
            StartCoroutine(WaitForSecondsToSetText());
        }

        IEnumerator WaitForSecondsToSetText()
        {
            //Give the loaders a few seconds to wind up 
            yield return new WaitForSeconds(1.0f);
            // Only clears the flag; the actual write happens in the next Update once the
            // dictionary is non-null.
            TextLocalized = false;
            yield return null;
        }

        // Change Text 
        void SetText()
        {
            if (TMPText != null)
            {
                // The lookup goes to the current language first and uses the English fallback only
                // for missing keys.
                if (LocalizationLoader.Instance.LocalizedDictionary.TryGetValue(stringID, out string value))
                { 
                    TMPText.text = value;
                }
                else
                {
                    // Falls back to English when the key is missing; keeps the current text if English
                    // lacks it too or no fallback was loaded.
                    TMPText.text = LocalizationLoader.Instance.LocalizedFallbackEnglish?.GetValueOrDefault(stringID) ?? TMPText.text;
                }
            }

            if (text != null)
            {
                if (LocalizationLoader.Instance.LocalizedDictionary.TryGetValue(stringID, out string value))
                {
                    text.text = value;
                }
                else
                {
                    text.text = LocalizationLoader.Instance.LocalizedFallbackEnglish?.GetValueOrDefault(stringID) ?? text.text;
                }
            }

            // Set even when neither text component exists, which stops Update from retrying every
            // frame.
            TextLocalized = true;
        }
    }
}
