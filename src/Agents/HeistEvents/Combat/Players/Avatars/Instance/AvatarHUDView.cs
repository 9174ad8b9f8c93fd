/*
 * Shows a combatant's HUD, including HP and shield bars, card pile counts, status effect icons
 * with their tooltips, AI intent indicators and short notifications. Awake subscribes to card
 * moves so the pile counts refresh on each move, and OnDestroy unsubscribes. UpdateStats redraws
 * bars and effect icons from a stats model, then sets intent visibility from the stun state and
 * forces layout rebuilds. Selecting the HUD through the event system forwards the selection to the
 * player control and opens every active tooltip, and deselecting closes them. Notifications sit in
 * a list whose indexes match the children of notificationParent, with freed slots held as nulls
 * until they can be trimmed from the end.
 */
using Agents.Common;
using Agents.HeistEvents.Combat.Players;
using Agents.HeistEvents.Combat.Players.Avatars.Instance.HudNotification;
using Agents.Misc;
using CALRIVAN.Effects;
using CALRIVAN.Effects.Combat;
using Logic.Player;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VisualMockup;

namespace Agents.HeistEvents.Combat.Players.Avatars.Instance
{
    public class AvatarHUDView : CALRIVAN.Generics.View,
        ISelectHandler, IDeselectHandler, ISubmitHandler

    {
        public CombatPlayerControl playerControl;
        public CombatPlayerView playerView;
        public GameObject targetting;

        public TextMeshProUGUI HPText;
        public TextMeshProUGUI ShieldText;
        public TooltipControl shieldTooltip;
        public Animator statAnimator;
        public Image healthImage;
        public Image shieldImage;

        public TextMeshProUGUI statusHandText;
        public TextMeshProUGUI statusDeckText;
        public TextMeshProUGUI statusGarbageText;

        public GameObject effectHaste;
        public TooltipControl effectHasteTooltip;
        public GameObject effectInjury;
        public TooltipControl effectInjuryTooltip;
        public GameObject effectToxic;
        public TooltipControl effectToxicTooltip;
        public GameObject effectSlow;
        public TooltipControl effectSlowTooltip;
        public GameObject effectStealth;
        public TooltipControl effectStealthTooltip;
        public GameObject effectStun;
        public TooltipControl effectStunTooltip;
        public GameObject effectPayback;
        public TooltipControl effectPaybackTooltip;
        public GameObject effectBurn;
        public TooltipControl effectBurnTooltip;
        public GameObject effectBleed;
        public TooltipControl effectBleedTooltip;
        public GameObject effectMark;
        public TooltipControl effectMarkTooltip;
        public Transform StatusEffectsTransform;
        public Transform statusEffectsTooltipsParent;

        public GameObject activeIndicator;
        public HorizontalLayoutGroup indicatorsGroup;
        public Transform indicatorsTooltipsParent;
        public bool allowTooltips = true;
        public bool cursorHover = false;

        public List<HudNotification.HudNotificationControl> notificationsList = new List<HudNotification.HudNotificationControl>();
        public HudNotificationList notificationPrefabs;
        public Transform notificationParent;

        public void Awake()
        {
            // The handler lives on the player's card control, so OnDestroy must remove it with the
            // same method.
            playerControl.combatCardsControl.CardManipulationSubscribe(CardManipulated);
            // Indicator tooltips stay hidden until the HUD is selected.
            indicatorsTooltipsParent.gameObject.SetActive(false);
        }

        public void OnDestroy()
        {
            playerControl.combatCardsControl.CardManipulationUnsubscribe(CardManipulated);
        }

        private void Update()
        {
            
            Vector3 parentScale = transform.parent.localScale;
            // Dividing by the parent's scale keeps the HUD's combined scale fixed however the
            // scene avatar is scaled.
            transform.localScale = new Vector3(1f / 54f / parentScale.x, 1f / 54f / parentScale.y, 1);
        }

        public void CardManipulated(ICardsControl cardsControl, Agents.Common.Cards.CardInstance.CardInstanceControl card, ICardsControl.CardTarget from, ICardsControl.CardTarget to, Animation.Callback callback)
        {
            // A HUD without all three pile labels skips the count refresh entirely.
            if(statusDeckText == null || statusGarbageText == null || statusHandText == null) { return; }
            statusDeckText.text = playerControl.combatCardsControl.Deck().CardsCount().ToString();
            statusGarbageText.text = playerControl.combatCardsControl.Garbage().CardsCount().ToString();
            statusHandText.text = playerControl.combatCardsControl.Hand().CardsCount().ToString();
        }
        public void UpdateStats(CombatPlayerStats stats)
        {
            HPText.text = stats.HP + "/" + stats.MaxHP;
            ShieldText.text = stats.Shield.ToString();
            shieldTooltip.bodyTranslate.variables["shield"] = ShieldText.text;
            shieldTooltip.DoTranslate();
            // Both bars share the denominator MaxHP + Shield, so they split one bar: HP 30, MaxHP
            // 40 and Shield 10 give fills of 0.6 and 0.2.
            healthImage.fillAmount = (float)stats.HP / (stats.MaxHP + stats.Shield);
            shieldImage.fillAmount = (float)stats.Shield / (stats.MaxHP + stats.Shield);
            ToggleEffectTooltip(shieldTooltip, stats.Shield > 0);

            // Only the first effect of each type is read; haste, payback, slow and toxic show
            // their points as a level, and the others only show whether they are present.
            HasteDefinition effectHasteControl = stats.CurrentEffect<HasteDefinition>();
            StatusEffectVisibility(effectHaste, effectHasteTooltip, effectHasteControl != null ? effectHasteControl.points : 0);

            PaybackDefinition effectPaybackControl = stats.CurrentEffect<PaybackDefinition>();
            StatusEffectVisibility(effectPayback, effectPaybackTooltip, effectPaybackControl != null ? effectPaybackControl.points : 0);

            StunDefinition effectStunControl = stats.CurrentEffect<StunDefinition>();
            StatusEffectVisibility(effectStun, effectStunTooltip, effectStunControl != null);

            SlowDefinition effectSlowControl = stats.CurrentEffect<SlowDefinition>();
            StatusEffectVisibility(effectSlow, effectSlowTooltip, effectSlowControl != null ? effectSlowControl.points : 0);

            ToxicDefinition effectToxicControl = stats.CurrentEffect<ToxicDefinition>();
            StatusEffectVisibility(effectToxic, effectToxicTooltip, effectToxicControl != null ? effectToxicControl.points : 0);

            StealthDefinition effectStealthControl = stats.CurrentEffect<StealthDefinition>();
            StatusEffectVisibility(effectStealth, effectStealthTooltip, effectStealthControl != null );

            BleedDefinition effectBleedControl = stats.CurrentEffect<BleedDefinition>();
            StatusEffectVisibility(effectBleed, effectBleedTooltip, effectBleedControl != null);

            BurnDefinition effectBurnControl = stats.CurrentEffect<BurnDefinition>();
            StatusEffectVisibility(effectBurn, effectBurnTooltip, effectBurnControl != null);

            InjuryDefinition effectInjuryControl = stats.CurrentEffect<InjuryDefinition>();
            StatusEffectVisibility(effectInjury, effectInjuryTooltip, effectInjuryControl != null);

            MarkDefinition effectMarkControl = stats.CurrentEffect<MarkDefinition>();
            StatusEffectVisibility(effectMark, effectMarkTooltip, effectMarkControl != null);

            UpdateIntentsVisibility();

            // Forcing the rebuild now re-lays out the icon rows in the same frame after icons were
            // toggled.
            LayoutRebuilder.ForceRebuildLayoutImmediate(statusEffectsTooltipsParent as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(StatusEffectsTransform as RectTransform);
        }

        public void UpdateView(CombatPlayerStats stats)
        {
            targetting.SetActive(false);
            // Targetting is cleared on each refresh; the active marker shows only for the
            // combatant whose stats have Current set.
            activeIndicator.SetActive(stats.Current);
        }

        void StatusEffectVisibility(GameObject instance, TooltipControl tooltipControl, bool visible)
        {
            instance.SetActive(visible);
            ToggleEffectTooltip(tooltipControl, visible);
        }
        /// <summary>
        /// The level label is written even when the icon ends up hidden; the icon object must have
        /// a child named PositiveLvl with a text component.
        /// </summary>
        void StatusEffectVisibility(GameObject instance, TooltipControl tooltipControl, int value)
        {
            instance.transform.Find("PositiveLvl").GetComponent<TextMeshProUGUI>().text = value.ToString();
            instance.SetActive(value > 0);
            ToggleEffectTooltip(tooltipControl, value > 0);
        }

        void ToggleEffectTooltip(TooltipControl control, bool visible)
        {
            control.gameObject.SetActive(visible);
        }

       
        public void OnSelect(BaseEventData eventData)
        {
            playerControl.OnSelectionChanged(true, eventData);
            // The indicator tooltip parent only opens when tooltips are allowed.
            indicatorsTooltipsParent.gameObject.SetActive(allowTooltips);

            // Layouts are rebuilt before forcing hover so tooltips open at their current
            // positions.
            LayoutRebuilder.ForceRebuildLayoutImmediate(statusEffectsTooltipsParent as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(indicatorsTooltipsParent as RectTransform);
            if (allowTooltips)
            {
                // The default GetComponentsInChildren skips inactive objects, so only tooltips of
                // effects that UpdateStats left on are opened.
                foreach(TooltipControl tooltip in statusEffectsTooltipsParent.GetComponentsInChildren<TooltipControl>())
                {
                    tooltip.OnHover(true, true);
                }
                foreach(TooltipControl tooltip in indicatorsTooltipsParent.GetComponentsInChildren<TooltipControl>())
                {
                    tooltip.OnHover(true, true);
                }
                if(inspectTooltip != null)
                {
                    inspectTooltip.SetActive(true);
                }
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // Deselecting undoes everything OnSelect opened, whether or not tooltips were allowed.
            cursorHover = false;
            playerControl.OnSelectionChanged(false, eventData);
            foreach (TooltipControl tooltip in statusEffectsTooltipsParent.GetComponentsInChildren<TooltipControl>())
            {
                tooltip.OnHover(false);
            }
            foreach (TooltipControl tooltip in indicatorsTooltipsParent.GetComponentsInChildren<TooltipControl>())
            {
                tooltip.OnHover(false);
            }
            if (inspectTooltip != null)
            {
                inspectTooltip.SetActive(false);
            }
            indicatorsTooltipsParent.gameObject.SetActive(false);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            playerControl.OnSubmit(eventData);
        }
        /// <summary>
        /// Creates a notification from the prefab for the given type and puts it in the first free
        /// slot, or at the end.
        /// </summary>
        public void DisplayNotification(string type, string value = null)
        {
            lock (notificationsList) {
                HudNotificationControl notificationInstance = Instantiate(notificationPrefabs.Get(type), notificationParent);

                int index = notificationsList.IndexOf(null);
                if (index == -1)
                {
                    notificationsList.Add(notificationInstance);
                }
                else
                {
                    // A null slot still holds the finished notification's object, so that child is
                    // destroyed and the new one takes its sibling index, keeping list and child
                    // indexes aligned.
                    GameObject.Destroy(notificationParent.GetChild(index).gameObject);
                    notificationInstance.transform.SetSiblingIndex(index);
                    notificationsList[index] = notificationInstance;
                }

                // The notification calls RemoveNotification back when it ends.
                notificationInstance.InitNotification(RemoveNotification, value);
            }
        }

        /// <summary>
        /// Frees the notification's slot but leaves its object in place, so later notifications
        /// keep their positions.
        /// </summary>
        void RemoveNotification(HudNotificationControl notificationControl)
        {
            lock (notificationsList)
            {
                int index = notificationsList.IndexOf(notificationControl);
                notificationsList[index] = null;

                // Trims nulls from the end only: with [A, null, C], removing C leaves [A] and
                // destroys children 2 and 1; Destroy takes effect after the frame, so GetChild(i)
                // still matches i inside the loop.
                for (int i = notificationsList.Count - 1; i >= 0; i--)
                {
                    if (notificationsList[i] == null)
                    {
                        notificationsList.RemoveAt(i);
                        GameObject.Destroy(notificationParent.GetChild(i).gameObject);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stored by SetIntents and read on the next UpdateStats; a null or empty list only updates
        /// the stun indicator.
        /// </summary>
        List<AICardIntent> _intents = null;
        public AlvoNia.Agents.Common.Cards.IntentControl stunIndicator;
        public GameObject inspectTooltip;

        public void SetIntents(List<AICardIntent>intents)
        {
            // Keeps the list without redrawing; visibility changes on the next UpdateStats.
            _intents = intents;
        }

        void UpdateIntentsVisibility()
        {
            // stunned?
            bool stunned = playerControl.Model.CurrentEffect<StunDefinition>() != null;
            // The stun state comes from the player control's model, not from the stats passed to
            // UpdateStats.
            stunIndicator.gameObject.SetActive(stunned);

            if (_intents == null || _intents.Count == 0) { return; }

            foreach(AICardIntent intent in _intents)
            {
                if (intent.indicator == null) continue;

                // While stunned, each intent indicator and its tooltip are hidden; intents without
                // an indicator are skipped.
                intent.indicator.gameObject.SetActive(!stunned);
                intent.indicator.tooltip.gameObject.SetActive(!stunned);
            }
        }
    }
}
