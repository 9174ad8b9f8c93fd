/*
 * Writes the translation of labelTextId into labelText on Start, on every enable and through
 * SetTextId. An empty id leaves the current text untouched.
 */
using TMPro;
using UnityEngine;

namespace Agents.UI.Components
{
    public class Label : CALRIVAN.Generics.Control
    {
        public TMP_Text labelText;

        public string labelTextId;

        void Start()
        {
            DoTranslate();
        }

        void OnEnable()
        {
            DoTranslate();
        }

        public void SetTextId(string id)
        {
            labelTextId = id;
            DoTranslate();
        }

        public void DoTranslate()
        {
            if (!string.IsNullOrEmpty(labelTextId))
            {
                labelText.text = CALRIVAN.I18n.translation.ById(labelTextId);
            }
        }
    }
}
