/*
 * Plans an AI player's turn greedily. It repeatedly picks the highest-priority playable card that
 * is not yet planned, records it with an indicator, and charges its AP cost to the running budget.
 * This repeats until nothing more is playable.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using AlvoNia.Logic.AI;
using UnityEngine;
using UnityEngine.UI;

namespace Logic.Player
{
    public class AIIntentsContext
    {
        public CombatPlayerControl playerControl;
        public int remainingAP;
        public List<CardInstanceControl> currentHand;
        public List<AICardIntent> intents = new List<AICardIntent>();

        public List<AICardIntent> GenerateIntents(Transform indicatorsGroupTransform, Transform indicatorsTooltipsParent)
        {
            while (true)
            {
                var playable = currentHand
                    .Select(card => card.AICardControl)
                    .Where(aiCardControl =>
                    {
                        // A card already in the plan is filtered out, so each card is planned at
                        // most once, and the loop runs no more times than the hand has cards.
                        if (intents.Any(intent => intent.card == aiCardControl.card))
                        {
                            return false;
                        }

                        return aiCardControl.CheckPlayable(this);
                    })
                    .ToList();

                if (!playable.Any())
                {
                    break;
                }
            
                // Sorts by descending priority, so with priorities 5, 2 and 8 the card scoring 8
                // is planned first. Priority is recomputed on every comparison against the current
                // context, including its reduced AP.
                playable.Sort((a, b) => b.CalculatePriority(this).CompareTo(a.CalculatePriority(this)));

                var best = playable.First();

                var intent = new AICardIntent
                {
                    card = best.card,
                    indicator = best.card.GenerateIntent(indicatorsGroupTransform, indicatorsTooltipsParent)
                };
            
                LayoutRebuilder.ForceRebuildLayoutImmediate(playerControl.ObtainView().viewHUD.indicatorsTooltipsParent as RectTransform);
                remainingAP -= best.CalculateAPCost(this);
                intents.Add(intent);
            }

            return intents;
        }
    }
}
