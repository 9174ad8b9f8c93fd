/*
 * Shows a tab label and fills its text from the translation table whenever the object wakes or is
 * enabled. ExecuteAlways makes these run in the editor too, so the translated label appears in
 * edit mode.
 */
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoNia.Agents.UI.Components.Tabs
{
    [ExecuteAlways]
    public class TabControl: Control
    {
        public TMP_Text text;
        public Image image;
        public string translationId;

        void Awake()
        {
            DoTranslate();
        }

        void OnEnable()
        {
            DoTranslate();
        }

        public void SetText(string text)
        {
            this.text.text = text;
        }

        public void DoTranslate()
        {
            // An empty or null id leaves the current text untouched.
            if (!string.IsNullOrEmpty(translationId))
            {
                SetText(CALRIVAN.I18n.translation.ById(translationId));
            }
        }
    }
}
