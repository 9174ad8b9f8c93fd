/*
 * Card queue item that heals by a modified amount. HealModifiers are chained in list order before
 * any target is healed. All targets get the same amount and the item completes at once.
 */
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;

namespace CALRIVAN.Queue.CardItems.Combat.Basic {
    public class HealHp : Item<CombatState> {
        #region Serializables

        public bool self;
        public int healedHp;

        #endregion

        public override void Process(CombatState state) {
            var newHp = healedHp;
            foreach (var modifier in state.QueueHandler().CardModifiers<CardInstanceStats.HealModifier>()) {
                newHp = modifier.Apply(newHp);
            }

            // The self case heals the current combat player, not the card's owner as GainAP does,
            // so the two only match when the current player played the card.
            if (self) {
                state.currentCombatPlayerControl.HealHP(newHp);
            } else {
                var players = state.QueueHandler().CardModifiers<CardInstanceStats.CombatPlayersModifier>().Last().players;
                foreach (var player in players) {
                    player.HealHP(newHp);
                }
            }
            state.QueueItemCompleted();
        }
    }
}
