/*
 * Notification entry with a text value and an animator. InitNotification sets the text and stores
 * a removal callback. RemoveNotification stops the animator, destroys the content object and
 * passes this control to that callback.
 */
using System;
using TMPro;
using UnityEngine;

namespace Agents.HeistEvents.Combat.Players.Avatars.Instance.HudNotification
{
    public class HudNotificationControl : CALRIVAN.Generics.Control
    {
        public TMP_Text valueText;
        private Action<HudNotificationControl> removeNotificationAction;
        public GameObject content;
        public Animator animator;

        public void InitNotification(Action<HudNotificationControl> removeNotification, string value)
        {
            SetValue(value);
            removeNotificationAction = removeNotification;
        }

        private void SetValue(string value)
        {
            // A null value or an unassigned text component leaves the current text unchanged.
            if (value == null || valueText == null)
            {
                return;
            }

            valueText.text = value;
        }

        public void RemoveNotification()
        {
            animator.enabled = false;
            Destroy(content);
            removeNotificationAction?.Invoke(this);
        }
    }
}
