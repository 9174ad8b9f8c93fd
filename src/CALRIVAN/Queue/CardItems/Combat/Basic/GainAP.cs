/*
 * Card queue item that grants action points to the card owner or the latest chosen targets. It
 * applies any GainAP modifiers first and tracks the total gained by one specific character on the
 * combat state for an achievement.
 */
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Cards;
using Constants = Cards.Constants;

namespace CALRIVAN.Queue.CardItems.Combat.Basic {
    public class GainAP : Item<CombatState> {
        #region Serializables

        public bool self;
        public int gainedAP;

        #endregion

        public override void Process(CombatState state) {
            var gainAPModifiers = state.QueueHandler().CardModifiers<CardInstanceStats.GainAPModifier>();
            var newAp = gainedAP;
            // Modifiers are chained in list order, each taking the previous result. Example: 2 AP
            // through a +1 modifier and then a doubling one gives 6, while the reverse order gives
            // 5.
            foreach (var modifier in gainAPModifiers) {
                newAp = modifier.Apply(newAp);
            }

            // Same target rule as the other basic items: the owner alone, or the newest
            // CombatPlayersModifier, whose absence makes Last() throw.
            var players = this.self ? new() {this.CardOwner<CombatPlayerControl>()} : state.QueueHandler().CardModifiers<CardInstanceStats.CombatPlayersModifier>().Last().players;

            foreach (var player in players) {
                player.GainAP(newAp);
                if (player.characterDef.character != null && player.characterDef.character.characterId == Constants.AlexCharacterId) {
                    // The running total lives on the combat state, so it grows across every GainAP
                    // item in the same combat. The achievement is tracked on each gain once the
                    // limit is reached.
                    state.trackingAPGain += newAp;
                    if (state.trackingAPGain >= Cards.Constants.SteamAchievementNeonLotusAPLimit) {
                        player.TrackAchievement("neon_lotus");
                    }
                }
                    
            }

            state.QueueItemCompleted();
        }
    }
}
