/*
 * Adds a modifier to the card whose size is amountPerCard times the number of matching cards in
 * one of the owner's card zones. The zone is chosen by source. Matching can require a card id, a
 * card type or both, and the card itself is never counted. The modifier is rebuilt on every
 * modifier recalculation, so the count tracks the zone. Process does nothing beyond completing the
 * item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIVAN.Queue.CardItems.Combat;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Enemy
{
    public class AddModifierCardCount : Item<CombatState>
    {
        public string cardId;
        public CardInstanceStats.CardType cardType;
        public ICardsControl.CardTarget source;
        public int amountPerCard;
        public ModifierType modifierType;
        private CardStatsModifier _currentModifier;

        public override void Process(CombatState state)
        {
            state.QueueItemCompleted();
        }
        
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            var control = CardOwner<CombatPlayerControl>().CardsControl();
            // Each CardTarget value picks one zone; Any uses all of the owner's cards.
            var cards = source switch {
                ICardsControl.CardTarget.Any => control.AllCards(),
                ICardsControl.CardTarget.Hand => control.Hand().Cards(),
                ICardsControl.CardTarget.Garbage => control.Garbage().Cards(),
                ICardsControl.CardTarget.Deck => control.Deck().Cards(),
                ICardsControl.CardTarget.Equipment => control.Equipment().Cards(),
                ICardsControl.CardTarget.Grave => control.Grave().Cards(),
                _ => throw new ArgumentOutOfRangeException()
            };
            var count = cards
                .Where(card => {
                    // The card carrying this item is excluded, so it never counts toward its own
                    // bonus.
                    if (card == CardControl()) {
                        return false;
                    }
                    bool valid = true;
                    // The id filter applies only when cardId is set to a non-empty value;
                    // otherwise every id matches.
                    if (cardId != null && cardId.Length > 0) {
                        valid = card.cardId == cardId;
                    }
                    bool valid2 = true;
                    // CardType.Any disables the type filter.
                    if (cardType != CardInstanceStats.CardType.Any) {
                        valid2 = card.ObtainStats().type == cardType;
                    }
                    return valid && valid2;
                })
                .Count();
            
            // Example: three matching cards with amountPerCard 2 give +6 damage, +6 draw or an AP
            // change of 6, depending on modifierType.
            _currentModifier = modifierType switch {
                ModifierType.Damage => new ConstantDamageModifier() {
                    id = $"damage-modifier--{CardControl().cardId}", damage = count * amountPerCard
                },
                ModifierType.Draw => new ConstantDrawModifier() {
                    id = $"draw-modifier--{CardControl().cardId}", points = count * amountPerCard
                },
                ModifierType.APCost => new ConstantAPModifier() {
                    id = $"draw-modifier--{CardControl().cardId}", AP = count * amountPerCard
                },
                _ => throw new ArgumentOutOfRangeException(),
            };
            
            stats.AddModifier(_currentModifier);
            walker.Next();
        }
        
        public enum ModifierType
        {
            Damage = 1, 
            Draw = 2,
            APCost = 3,
            Toxic = 4
        }
    }
}
