/*
 * Replaces the text of a TextMeshPro label with the translation for its id and fills in {name}
 * placeholders from variables. It runs on Awake, on each enable, when the id is set, and on
 * DoTranslate, and ExecuteAlways makes it run in the editor as well.
 */
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine;

namespace Agents.UI.Components {
    [ExecuteAlways]
    public class Translate :MonoBehaviour {
        private string _lastId;
        public string id;
        public GenericDictionary<string, string> variables = new GenericDictionary<string, string>();
        private TextMeshProUGUI _textTmp;

        private void Awake() {
            _textTmp = gameObject.GetComponent<TextMeshProUGUI>();
            ReplaceWithTranslated();
        }

        private void OnEnable() {
            ReplaceWithTranslated();
        }

        public void SetTextId(string id) {
            this.id = id;
            ReplaceWithTranslated();
        }

        private bool ReplaceWithTranslated() {
            // A null or empty id leaves the text untouched and still counts as success.
            if (id == null || id.Length == 0) {
                return true;
            }

            try {
                var translated = CALRIVAN.I18n.translation.ById(id);
                if(variables != null) foreach(var pair in variables) {
                    // Each {key} is replaced with its value: with count set to "3", "You have
                    // {count} items" becomes "You have 3 items".
                    translated = translated.Replace("{" + pair.Key + "}", pair.Value);
                }
                // Without a TextMeshProUGUI, the translation is still looked up but is not shown
                // anywhere.
                if (_textTmp != null)
                    _textTmp.text = translated;
            } catch(System.Exception e) {
                // A failed lookup or replacement is logged and leaves the previous text in place,
                // returning false.
                Debug.LogError(e);
                Debug.LogWarning("Translation missing for: " + id);
                return false;
            }

            return true;
        }

        public void DoTranslate() {
            ReplaceWithTranslated();
        }
    }
}
