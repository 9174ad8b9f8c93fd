/*
 * Combat hand that lays out dealt cards and decides which can be played and how they glow.
 * InitCards marks every card docked, computes docked positions, then places each card hidden and
 * small at its docked position and starts an attaching animation. UpdateActivable recomputes each
 * card's activability from state, AP, cost modifiers and whether this hand is current, then picks
 * a glow colour.
 */
using System.Linq;
using Agents.Common;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using UnityEngine;

namespace Agents.HeistEvents.Combat.Table.Hand
{
    public class CombatHandControl: HandControl<CombatControl, CombatState, CALRIVAN.Generics.Model, CombatHandView>
    {
        public override void InitCards()
        {
            base.InitCards();

            // Card fronts are visible only while the player side is acting.
            foreach (var i in cards)
                i.ObtainStats().visibleFront = RootModel.CurrentSideIsPlayer();
            
            foreach (var card in cards)
            {
                card.ObtainStats().docked = true;
            }
            // Runs after all cards are marked docked and before any card is moved to its
            // DockedPosition.
            UpdateDockedPositions();

            foreach (var card in cards)
            {
                var cardView = card.ObtainView();
                cardView.Visibility(false);
                cardView.SetSizeSmall();
                cardView.targetWidth = cardView.initialWidth;
                cardView.transform.SetParent(this.transform);
                cardView.transform.position = cardView.DockedPosition();
                card.AnimationStart(new
                    CardAttachingAnimation(card, 100));
            }
        }
        
        public override void UpdateActivable()
        {
            var stats = _owner.PlayerStats<CombatPlayerStats>();
            var cards = Cards();
            var state = RootModel.CurrentState();
            // A card is playable only in TurnControl or CardSelector, with enough AP, every cost
            // modifier passing and this hand current; e.g. cost 2 with 3 AP passes the AP check.
            var cardsInState = state == Agents.Common.CardsBaseState.State.TurnControl || state == Agents.Common.CardsBaseState.State.CardSelector;
            var isMain = IsMain();
            foreach (var card in cards)
            {
                var apActivable = card.ObtainStats().APCost() <= stats.AP;
                var modifierActivable = card.ObtainStats().ModifiersOfType<CardInstanceStats.CostModifier>()
                    .All(modifier => modifier.Apply(RootModel, card));
                card.SetActivable(cardsInState && apActivable && modifierActivable && IsCurrent());
                
                var cardStats = card.ObtainStats();
                var cardView = card.ObtainView();

                // Activated cards keep their glow. Otherwise it is none for a hand that is not
                // current, green or red by activability for a non-main hand, and for the main hand
                // yellow with an active ability, cyan without one, and none if unplayable.
                if (!cardStats.activated)
                {
                    if (!IsCurrent())
                        cardView.SetGlowColor(CardInstanceView.GlowColor.None);
                    else if (!isMain)
                        cardView.SetGlowColor(cardStats.activable ? CardInstanceView.GlowColor.Green : CardInstanceView.GlowColor.Red);
                    else if (cardStats.activable && card.HasActiveAbility())
                        cardView.SetGlowColor(CardInstanceView.GlowColor.Yellow);
                    else if (cardStats.activable)
                        cardView.SetGlowColor(CardInstanceView.GlowColor.Cyan);
                    else
                        cardView.SetGlowColor(CardInstanceView.GlowColor.None);
                }
            }
        }
    }
}
