/*
 * Queue item that scales card stats by how many cards the owner has played this turn. Each
 * ModifierTransform turns that count into a modifier added to the stats, in array order, and
 * Process completes at once.
 */
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Queue;
using CALRIVAN.Queue.CardItems.Combat.Misc;

namespace AlvoNia.HG.Queue.CardItems.Combat.Misc
{
    public class AddCardsPlayedModifiers: Item<CombatState>
    {
        public ModifierTransform[] modifiers;
        
        public override void Process(CombatState state)
        {
            state.QueueItemCompleted();
        }

        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
        {
            // The count is read once per walk, so every transform sees the same value.
            var cardsPlayedCount = CardOwner<CombatPlayerControl>().CardsControl().CardsPlayedThisTurn().Count;
            foreach (var modifierTransform in modifiers)
            {
                stats.AddModifier(modifierTransform.Process(cardsPlayedCount));
            }

            walker.Next();
        }
    }
}
