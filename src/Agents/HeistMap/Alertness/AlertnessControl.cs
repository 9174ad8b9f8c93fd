/*
 * Displays heist alertness as a radial fill with a "level/max" count, and switches to an alerted
 * look when the maximum is reached. With subscribeUpdates set, Awake caches the current progress
 * scope, subscribes to its changes and applies the current level. OnDestroy unsubscribes from that
 * same cached object. Without subscribeUpdates, callers drive SetAlertLevel or SetAlertOn
 * themselves.
 */
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistMap.Alertness
{
    public class AlertnessControl : Control
    {
        public Color alertColor;
        public Image[] coloring;
        public Image alertCircle;
        public Sprite alertCircleOnSprite;
        public Image alertIcon;
        public Sprite alertIconAlerted;
        public TextMeshProUGUI alertCount;
        public TextMeshProUGUI alertTextAlertness;
        public TextMeshProUGUI alertTextAlert;

        /// <summary>
        /// Cached so that OnDestroy unsubscribes from the same progress object Awake subscribed to,
        /// rather than querying the scope again.
        /// </summary>
        private Progress _progress;

        public VisualMockup.TooltipControl tooltipControl;

        public bool subscribeUpdates;

        public override void Awake()
        {
            base.Awake();

            if (subscribeUpdates)
            {
                _progress = MainControl.CurrentProgressScope();
                _progress.SubscribeProgressChange(SubscribeUpdate);
                SetAlertLevel(_progress.CurrentAlertness());
            }

            // The tooltip texts are assigned whether or not subscribeUpdates is set.
            tooltipControl.titleTranslationId = "ui.alertness_stats.labels.normal_title";
            tooltipControl.bodyTranslationId = "ui.alertness_stats.labels.normal_body";
            tooltipControl.DoTranslate();
        }

        private void OnDestroy()
        {
            if (subscribeUpdates)
            {
                _progress.UnsubscribeProgressChange(SubscribeUpdate);
            }
        }

        public void SubscribeUpdate(Progress progress)
        {
            SetAlertLevel(progress.CurrentAlertness());
        }

        public void SetAlertLevel(int level)
        {
            // Both operands are cast to float to avoid integer division; for example, with a
            // maximum of 6, level 3 gives a fill of 0.5 and the text "3/6".
            alertCircle.fillAmount = ((float)level / (float)HeistProgress.MaxAlertness);
            alertCount.text = string.Format("{0}/{1}", level, HeistProgress.MaxAlertness);
            alertCount.gameObject.SetActive(true);
            alertTextAlert.gameObject.SetActive(false);

            // Only exact equality triggers the alert. The lines above re-show the count and hide
            // the alert text on every call, but colors, sprites and tooltip texts set by
            // SetAlertOn are not reverted here.
            if (level == HeistProgress.MaxAlertness)
            {
                SetAlertOn();
            }
        }

        public void SetAlertOn()
        {
            foreach (var _color in coloring)
            {
                _color.color = alertColor;
            }
            // The circle is forced to full fill regardless of the level passed to SetAlertLevel.
            alertCircle.fillAmount = 1;
            alertCircle.sprite = alertCircleOnSprite;
            alertCount.gameObject.SetActive(false);
            alertTextAlertness.gameObject.SetActive(false);
            alertTextAlert.gameObject.SetActive(true);
            alertIcon.sprite = alertIconAlerted;

            tooltipControl.titleTranslationId = "ui.alertness_stats.labels.alerted_title";
            tooltipControl.bodyTranslationId = "ui.alertness_stats.labels.alerted_body";
            tooltipControl.DoTranslate();
        }
    }
}
