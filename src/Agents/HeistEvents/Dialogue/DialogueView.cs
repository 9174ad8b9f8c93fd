/*
 * Builds the dialogue screen's visuals for DialogueControl: text bubbles placed by speaker side
 * and choice buttons kept in a list so they can be removed together when a choice is made. Each
 * creation forces an immediate layout rebuild so sizes are correct in the same frame.
 */
using System;
using System.Collections.Generic;
using Agents.HeistEvents.Choice.ChoicesList;
using Agents.HeistEvents.Dialogue.Actor;
using Agents.HeistEvents.Dialogue.Text;
using CALRIVAN.Generics;

using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistEvents.Dialogue
{
    public class DialogueView : View<DialogueControl>
    {
        private List<ChoiceListItemControl> choiceButtons = new List<ChoiceListItemControl>();
        public VerticalLayoutGroup textContent;
        public TextBubbleControl textBubbleLeftPrefab;
        public TextBubbleControl textBubbleRightPrefab;
        public VerticalLayoutGroup choicesContent;
        public ChoiceListItemControl choiceButtonPrefab;
        public ChoiceListItemControl specialButtonPrefab;

        public TextBubbleControl CreateTextBubble(ActorControl actorControl, string translationId)
        {
            TextBubbleControl textBubblePrefab;
            // Only Left and Right have bubble prefabs; an actor with side None throws
            // ArgumentOutOfRangeException.
            switch (actorControl.currentSide)
            {
                case ActorSide.Left:
                    textBubblePrefab = textBubbleLeftPrefab;
                    break;
                case ActorSide.Right:
                    textBubblePrefab = textBubbleRightPrefab;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            TextBubbleControl textBubble = Instantiate(textBubblePrefab, textContent.transform); 
            textBubble.SetProperties(actorControl.currentColor, actorControl.currentSide, translationId);
            LayoutRebuilder.ForceRebuildLayoutImmediate(textContent.transform as RectTransform);
            return textBubble;
        }

        public ChoiceListItemControl CreateChoiceButton(string choiceId, string choiceTranslationId)
        {
            // Choice ids ending in "_X" use the special button prefab.
            ChoiceListItemControl choiceButtonPrefabToUse = choiceId.EndsWith("_X") ? specialButtonPrefab: choiceButtonPrefab;
            ChoiceListItemControl choiceButton = Instantiate(choiceButtonPrefabToUse, choicesContent.transform);
            choiceButtons.Add(choiceButton);
            choiceButton.Init(choiceId, choiceTranslationId);
            LayoutRebuilder.ForceRebuildLayoutImmediate(choicesContent.transform as RectTransform);
            return choiceButton;
        }

        public void RemoveChoices()
        {
            // Destroys every tracked button and empties the list, leaving it ready for the next
            // decision.
            while (choiceButtons.Count > 0)
            {
                Destroy(choiceButtons[0].gameObject);
                choiceButtons.RemoveAt(0);
            }
        }
    }
}
