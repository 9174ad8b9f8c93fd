/*
 * Puts an injury on each selected player and holds the queue until every expected Drawn callback
 * has come back. It completes the item only when the callback count reaches players × points.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;

namespace CALRIVAN.Queue.CardItems.Combat.StatusEffect
{
    public class GiveInjury : Item<CombatState>
    {
        /// <summary>
        /// Kept so that Drawn, which runs later as an animation callback, can complete the item on
        /// the right state.
        /// </summary>
        public CombatState _state = null!;
        public int points;
        private int _cardsToDraw;
        private int _cardsDrawn;

        public override void Process(CombatState state)
        {
            _state = state;
            var modifier = state.QueueHandler().CardModifiers<CombatPlayersModifier>().Last();
            // Expected number of callbacks, for example 2 players with 3 points gives 6 calls to
            // Drawn before the item completes.
            _cardsToDraw = modifier.players.Count * points;
            _cardsDrawn = 0;
            foreach (var target in modifier.players)
            {
                new InjuryDefinition
                {
                    points = points
                }.Init(target, state, new Animation.Callback(Drawn));
            }
            // With no players or zero points no callback is expected, so the item must complete
            // here or the queue would wait forever.
            if (_cardsToDraw == 0)
                state.QueueItemCompleted();
        }

        public void Drawn()
        {
            // The counter is checked and incremented under a lock on this item, so completion
            // fires once, when the count is exactly reached.
            lock( this )
            {
                _cardsDrawn++;
                if (_cardsDrawn == _cardsToDraw)
                    _state.QueueItemCompleted();
            }
        }
    }
}
