/*
 * One UI row for a cyberware item. SetRow stores the character state and id, points the title and
 * description texts at keys built from the id, and takes the icon from the cyberware registry. It
 * then toggles the install and uninstall buttons. Submit, select and deselect UI events are
 * forwarded to the row's own UnityEvents for listeners. UpdateIndicators reads the stored
 * character state, so it works only after SetRow, and it must be called again whenever the
 * installed list changes.
 */
using Agents.UI.Components;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlvoNia.Agents.CharacterScreen
{
    public class CyberwareRowControl : Control, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        public string cyberwareId;
        public Button installBtn;
        public Button uninstallBtn;
        public Translate titleTranslate;
        public Translate descriptionTranslate;
        public Image itemImage;

        public UnityEvent OnSubmitted = new UnityEvent();
        public UnityEvent OnSelected = new UnityEvent();
        public UnityEvent OnDeselected = new UnityEvent();

        private CharacterState _characterState;

        public void SetRow(CharacterState characterState, string cyberwareId)
        {
            _characterState = characterState;
            this.cyberwareId = cyberwareId;

            // For an id "x" the keys are "cyberware.x" and "cyberware.x__description".
            titleTranslate.SetTextId($"cyberware.{cyberwareId}");
            descriptionTranslate.SetTextId($"cyberware.{cyberwareId}__description");
            itemImage.sprite = MainControl.cyberwareRegistry.ById(cyberwareId).icon;

            UpdateIndicators();
        }

        public void UpdateIndicators()
        {
            // Exactly one button is shown: install when the id is absent from the installed list,
            // uninstall when it is present.
            var installed = _characterState.cyberwareInstalled.Contains(cyberwareId);
            installBtn.gameObject.SetActive(!installed);
            uninstallBtn.gameObject.SetActive(installed);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            OnSubmitted.Invoke();
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnSelected.Invoke();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnDeselected.Invoke();
        }
    }
}
