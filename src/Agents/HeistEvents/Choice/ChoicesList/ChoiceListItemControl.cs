/*
 * Drives one button in the choice list. It sets the button's translated text and can show a badge
 * for the kind of event the choice leads to, plus a prerequisite badge with an icon and a label or
 * value. It can also switch whether the button is clickable. ChoiceControl.AddChoices creates each
 * item through the view, shows the outcome and prerequisite badges when the graph has them, and
 * always sets interactability.
 */
using System;
using Agents.UI.Components;
using CALRIVAN.Serialization;
using CALRIVAN.Generics;
using Logic.Graph.Nodes.Choice;
using Logic.Graph.Nodes.Common;
using Logic.Graph.Points;
using static Logic.Loot;
using TMPro;
using UnityEngine.UI;

namespace Agents.HeistEvents.Choice.ChoicesList
{
	using System;
	using UnityEngine;
	using Logic;

    public class ChoiceListItemControl : Control
    {
        private string choiceId;

        public Translate choiceTextTranslate;

        public GameObject prerequisiteGO;
        public TMP_Text prerequisiteValueText;
        public Nameplate prerequisiteNameplate;
        public Image prerequisiteIconImg;
        public Sprite prerequisiteMoneyIcon;
        public Sprite prerequisiteAlertnessIcon;
        public Sprite prerequisiteAssetIcon;
        public Sprite prerequisiteHPIcon;

        public GameObject outcomeEventGO;
        public Nameplate outcomeEventNameplate;
        public Image outcomeEventIconImg;
        public Sprite eventCombatSprite;
        public Sprite eventHackingSprite;
        public Sprite eventDialogueSprite;
        
        public Button button;

        public void Init(string choiceId, string choiceTextId)
        {
            this.choiceId = choiceId;
            
            choiceTextTranslate.SetTextId(choiceTextId);
        }

        /// <summary>
        /// Each supported outcome type gets its own label key and sprite; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void ShowOutcomeEvent(OutcomeEventType type)
        {
            outcomeEventGO.SetActive(true);
            switch (type)
            {
                case OutcomeEventType.Combat:
                    outcomeEventNameplate.SetTextId("ui.choice.labels.outcome_event_combat");
                    outcomeEventIconImg.sprite = eventCombatSprite;
                    break;
                case OutcomeEventType.Hacking:
                    outcomeEventNameplate.SetTextId("ui.choice.labels.outcome_event_hacking");
                    outcomeEventIconImg.sprite = eventHackingSprite;
                    break;
                case OutcomeEventType.Dialogue:
                    outcomeEventNameplate.SetTextId("ui.choice.labels.outcome_event_dialogue");
                    outcomeEventIconImg.sprite = eventDialogueSprite;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Alertness shows a translated on/off label for the values is_triggered and
        /// is_not_triggered, and the raw value text otherwise. Asset shows the label
        /// lootAssets.&lt;value&gt;. Money and HP clear the label and show the value as plain text.
        /// Card and any other type throw.
        /// </summary>
        public void ShowPrerequisite(LootType type, string value)
        {
            prerequisiteGO.SetActive(true);
            switch (type)
            {
                case LootType.Alertness:
                    prerequisiteIconImg.sprite = prerequisiteAlertnessIcon;
                    if (value == "is_not_triggered")
                        prerequisiteNameplate.SetTextId("ui.choice.labels.alert_off");
                    else if (value == "is_triggered")
                        prerequisiteNameplate.SetTextId("ui.choice.labels.alert_on");
                    else prerequisiteValueText.text = value ?? "";
                    break;
                case LootType.Asset:
                    prerequisiteIconImg.sprite = prerequisiteAssetIcon;
                    prerequisiteNameplate.SetTextId($"lootAssets.{value}");
                    break;
                case LootType.Money:
                    prerequisiteIconImg.sprite = prerequisiteMoneyIcon;
                    prerequisiteNameplate.SetTextId(null);
                    prerequisiteValueText.text = value ?? "";
                    break;
                case LootType.HP:
                    prerequisiteIconImg.sprite = prerequisiteHPIcon;
                    prerequisiteNameplate.SetTextId(null);
                    prerequisiteValueText.text = value ?? "";
                    break;
                default:
                    throw new Exception("Not implemented");
            }
        }

        /// <summary>
        /// Only toggles Button.interactable, so the item stays visible. ChoiceControl's gamepad
        /// focus picks the first button where this is true.
        /// </summary>
        public void SetInteractible(bool interactible)
        {
            button.interactable = interactible;
        }
    }
}
