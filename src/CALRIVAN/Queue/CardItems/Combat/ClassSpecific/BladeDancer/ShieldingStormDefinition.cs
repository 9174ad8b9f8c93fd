using Agents.Common.Cards.CardInstance;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Cards;
using CALRIVAN.Effects.Combat;
using CALRIVAN.Generics;
using Logic;
using Logic.Turn;

using System;
using System.Collections.Generic;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer {
    /// <summary> Effect used for the concept card Blade Dancer Wall </summary>
    [Serializable]
    public class ShieldingStormDefinition : EffectDefinition {
        // Serialized fields
        public CardInstanceStats.CardType cardType;
        private UpdateQueue<CombatPlayerControl, CardInstanceControl>.UpdateHook _applyHook;
        private UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _removeHook;
        /// <summary>
        /// Makes the first card-played call, which comes from this card itself, pass through
        /// without triggering.
        /// </summary>
        private bool _initialized;

        public int shieldPoints;
        public int hastePoints;

        public void Init(CombatPlayerControl owner) {
            base.Init(owner);
            _applyHook = new UpdateQueue<CombatPlayerControl, CardInstanceControl>.UpdateHook(
                CombatPlayerControl.CardPlayedShieldingStormId,
                CombatPlayerControl.CardPlayedShieldingStormPriority,
                ApplyShieldingStorm);

            _removeHook = new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                CombatPlayerControl.TurnEndShieldingStormId,
                CombatPlayerControl.TurnEndShieldingStormPriority,
                RemoveShieldingStorm);

            // Both hooks go on the owner's queues and are taken off in RemoveShieldingStorm at
            // turn end, so the effect lasts one turn.
            owner.cardPlayedQueue.AddHook(_applyHook);
            owner.turnEndQueue.AddHook(_removeHook);
        }

        // Common implementation of the effect. To use this effect for multiple items, follow this design pattern.
        // Update Queues let us add a special method to trigger based on a conditional, and hook it into the queue.
        // In this case, we trigger this effect when a card gets played. We check if the card is the proper card type, e.g. attack, to calc damage etc.
        // Then we pass the logic onto the next item in the queue, if that item is another effect, it'll proc. If it's another card, it'll be played, then this effect proc.

        private void ApplyShieldingStorm(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CardInstanceControl> queue, CardInstanceControl payload) {
            if (!_initialized) {
                _initialized = true; // Shielding storm card itself will still have this called.
                queue.Next(payload);
                return;
            }

            // Cards of other types pass through with no shield or haste.
            if (payload.ObtainStats().type != cardType) {
                queue.Next(payload);
                return;
            }

            // Custom logic to proc effect here. Define additional attributes if needed for cards.
            owner.GiveShield(shieldPoints);
            // Haste is only made when hastePoints is positive; each matching card played creates
            // and hooks its own HasteDefinition.
            if (hastePoints > 0) {
                HasteDefinition haste = new HasteDefinition {
                    points = hastePoints
                };

                haste.Init(owner);
            }

            queue.Next(payload);
        }

        // Removes the effect. As an effect instant, we need to make sure we remove the card play hook after it is used, otherwise it is still there in queue and will still proc. 
        private void RemoveShieldingStorm(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> queue, CombatState payload) {
            owner.cardPlayedQueue.RemoveHook(_applyHook);
            owner.turnEndQueue.RemoveHook(_removeHook);
            // Also drops the effect from the model, so it is fully gone after this turn.
            owner.Model.RemoveEffect(this);
            queue.Next(payload);
        }
    }
}
