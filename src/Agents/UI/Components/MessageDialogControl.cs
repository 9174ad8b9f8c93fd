/*
 * Fills a DialogControl with a translated title, message and primary button label, and attaches a
 * caller-supplied click listener to the primary Button. OnDestroy removes that listener again.
 */
using Agents.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Agents.UI.Components
{
    public class MessageDialogControl : DialogControl
    {
        public Button closeBtn;

        public Nameplate titleNameplate;

        public Translate messageTranslate;

        public RectTransform content;

        private UnityAction _listener;

        public void SetMessage(string titleId
            , string messageId
            , string primaryBtnTextId
            , UnityAction onClickListener)
        {
            titleNameplate.SetTextId(titleId);
            messageTranslate.SetTextId(messageId);
            primaryBtn.SetTextId(primaryBtnTextId);
            // Only the most recent listener is stored, and it is the one removed in OnDestroy.
            _listener = onClickListener;
            primaryBtn.GetComponent<Button>().onClick.AddListener(_listener);
        }

        public void ExitToSystem()
        {
            MainControl.ExitToSystem();
        }

        void OnDestroy()
        {
            if (_listener != null)
            {
                primaryBtn.GetComponent<Button>().onClick.RemoveListener(_listener);
            }
        }
    }
}
