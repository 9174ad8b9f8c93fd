/*
 * HUD panel showing money and a list of asset names from the current progress scope. It refreshes
 * whenever that scope reports a change. It also spawns notification prefabs by type; each one
 * removes itself through a callback. Awake subscribes, and OnDestroy unsubscribes from the scope
 * stored in Awake.
 */
using System.Linq;
using Agents.Misc;
using Agents.HeistEvents.Combat.Players.Avatars.Instance.HudNotification;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.UI.Components
{
    public class StatsPanelControl : Control
    {
        public TextMeshProUGUI moneyTMP;

        public TextMeshProUGUI assetsTooltipTMP;

        private Progress _scope;

        public HudNotificationList notificationPrefabs;
        public Transform notificationContainer;

        public override void Awake()
        {
            base.Awake();
            // Stored so OnDestroy can unsubscribe from the same scope. UpdateView also reads the
            // asset list from it.
            _scope = MainControl.CurrentProgressScope();
            MainControl.CurrentProgressScope().SubscribeProgressChange(UpdateView);
            UpdateView(_scope);
        }

        private void OnDestroy()
        {
            _scope.UnsubscribeProgressChange(UpdateView);
        }

        public void UpdateView(Progress progress)
        {
            // For example, 120 money becomes "120 <sprite=10>", a TextMeshPro inline sprite tag
            // after the number.
            moneyTMP.text = $"{progress.GetMoney()} <sprite=10>";
            // Each asset id becomes one "- name" line from the translation table, for example "-
            // A\n- B" for two assets; no assets gives an empty string.
            assetsTooltipTMP.text = string.Join("\n", _scope.GetAssets().Select(assetId => "- " + CALRIVAN.I18n.translation.lootAssets[assetId]));

            // Forces the tooltip's parent layout to resize for the new line count right away
            // instead of waiting for the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(assetsTooltipTMP.transform.parent as RectTransform);
        }

        public void DisplayNotification(string type, string value = null)
        {
            var notificationControl =
                Instantiate(notificationPrefabs.Get(type), notificationContainer);
            // The callback given to the instance destroys its game object when the notification is
            // done.
            notificationControl.InitNotification(RemoveNotification, value);
        }

        private void RemoveNotification(HudNotificationControl notificationControl)
        {
            Destroy(notificationControl.gameObject);
        }
    }
}
