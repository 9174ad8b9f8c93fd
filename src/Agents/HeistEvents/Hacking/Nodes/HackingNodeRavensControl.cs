/*
 * Guardian node that alternates between two ravens and edits the player's hand. ToggleRaven flips
 * currentRaven: from Muninn it adds a freshly built noise card if the hand has room, and from
 * Huginn it sends the first hand card to garbage. The view is updated after each flip and
 * re-synced each turn. Blow routes to Capture, and a non-preview capture bumps the
 * defeated-guardians statistic and sends generated noise cards still in hand to the grave.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeRavensControl : HackingNodeControl
    {
        public enum RavenState
        {
            Muninn = 1, Huginn
        }

        public CardInstanceControl noiseCardPrefab;
        public List<CardInstanceControl> noiseCards = new List<CardInstanceControl>();

        //persist raven state
        public RavenState currentRaven = RavenState.Muninn;

        public override void Capture()
        {
            base.Capture();

            if (!preview)
            {
                TrackStat("hacking_defeated_guardians_count", true, 1, true);
            }

            // Only noise cards sitting in the hand are moved; those still in the deck or elsewhere
            // stay where they are.
            if (!preview)
            {
                foreach (CardInstanceControl round in noiseCards)
                {
                    if (round.ObtainStats().currentTarget == ICardsControl.CardTarget.Hand)
                    {
                        RootControl.cardsControl.EvtMoveCardToGrave(round);
                    }
                }
            }
        }

        public override void Blow()
        {
            Capture();
        }

        public override void OnTurnInit(int currentTurn, int round)
        {
            base.OnTurnInit(currentTurn, round);



            ((HackingNodeRavensView)View).SetRaven(currentRaven);
        }

        public void ToggleRaven(HackingControl hackingControl)
        {
            // The raven flips even when the hand doesn't change. With hand size 5 and 5 cards
            // held, no card is added; with an empty hand, no card is removed.
            if (currentRaven == RavenState.Muninn)
            {
                //add a card
                if (hackingControl.cardsControl.hand.CardsCount() < hackingControl.playerModel.handSize)
                {
                    CardInstanceControl noiseCard = GenerateNoiseCard(hackingControl);
                    hackingControl.cardsControl.EvtMoveCardToHand(noiseCard);
                }

                currentRaven = RavenState.Huginn;
            }
            else
            {
                // pop a card from hand
                CardInstanceControl firstHandCard = hackingControl.cardsControl.hand.Cards().FirstOrDefault();

                if (firstHandCard != null)
                {
                    hackingControl.cardsControl.EvtMoveCardToGarbage(firstHandCard);
                }

                currentRaven = RavenState.Muninn;
            }

            //update
            ((HackingNodeRavensView)View).SetRaven(currentRaven);
        }

        /// <summary>
        /// Creates the card under the deck's transform and registers it in the deck before
        /// ToggleRaven moves it to the hand. The card is face up, marked as the player's, has zero
        /// usage and is not interactable. Its name uses the count before adding, so the first card
        /// is "Injury Card 0".
        /// </summary>
        private CardInstanceControl GenerateNoiseCard(HackingControl hackingControl)
        {
            CardInstanceControl instance = Instantiate(noiseCardPrefab, hackingControl.cardsControl.deck.Transform(),
                worldPositionStays: false);
            instance.AfterInstantiate(noiseCardPrefab);
            instance.name = $"Injury Card {noiseCards.Count}";

            instance.SetOwner(hackingControl);
            hackingControl.cardsControl.deck.AddCard(instance);

            instance.ObtainStats().visibleFront = true;
            instance.ObtainStats().playersCard = true;

            instance.ObtainStats().cardUsage = 0;
            instance.SetInteractable(false);

            noiseCards.Add(instance);
            
            return instance;
        }
    }
}
