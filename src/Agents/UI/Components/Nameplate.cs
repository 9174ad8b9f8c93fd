/*
 * Sets its TextMeshPro text to the translation of translationId on Awake, on each enable and
 * through SetTextId. ExecuteAlways lets Awake and OnEnable run in edit mode, so the translated
 * name also appears in the editor. An empty id leaves the text unchanged.
 */
using TMPro;
using UnityEngine;

namespace Agents.UI.Components
{
    [ExecuteAlways]
    public class Nameplate : MonoBehaviour
    {
        public TextMeshProUGUI text;

        public string translationId;

        void Awake()
        {
            DoTranslate();
        }

        void OnEnable()
        {
            DoTranslate();
        }

        public void SetTextId(string textId)
        {
            translationId = textId;
            DoTranslate();
        }

        private void SetText(string text)
        {
            this.text.text = text;
        }

        public void DoTranslate()
        {
            if (!string.IsNullOrEmpty(translationId))
            {
                SetText(CALRIVAN.I18n.translation.ById(translationId));
            }
        }
    }
}
