/*
 * Grants the current player an effect that sets the AP cost of chosen card types to zero until
 * their turn ends. Process picks the types, either the single type from the card type selector or
 * the configured list. It attaches the definition to the player model and then calls Init. Init
 * wires three hooks. One re-adds the zero-cost modifier whenever a card's modifiers are
 * recalculated, one does the same for cards inserted later, and one fires at turn end to run
 * Destroy, which unhooks everything.
 */
using System.Collections.Generic;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Animation;
using Logic.Turn;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    public class AdrenalineSurge : Item<CombatState>
    {
        /// <summary>
        /// When true, the card types come from the combat state's card type selector at play time
        /// and the cardTypes list is ignored.
        /// </summary>
        public bool fromSelector;
        public List<CardInstanceStats.CardType> cardTypes;

        [System.Serializable]
        public class AdrenalineSurgeDefinition : PlayerStatsModel.EffectDefinition
        {
            private UpdateQueue<CardInstanceControl, object>.UpdateHook _updateHook;
            private UpdateQueue<ICardsControl, CardInstanceControl>.UpdateHook _insertHook;
            private UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _removeHook;
            /// <summary>
            /// Types whose AP cost is zeroed; CreateModifier skips any card whose type is not in
            /// this list.
            /// </summary>
            public List<CardInstanceStats.CardType> cardTypes;

            public void Init(CombatPlayerControl owner)
            {
                base.Init(owner);
                // The hook delegates are kept in fields so Destroy can remove exactly the same
                // instances that Init added.
                _updateHook = new UpdateQueue<CardInstanceControl, object>.UpdateHook(CardInstanceControl.UpdateModifiersAdrenalineSurgeId, CardInstanceControl.UpdateModifiersAdrenalineSurgePriority, UpdateModifiersQueueHook);
                _insertHook = new UpdateQueue<ICardsControl, CardInstanceControl>.UpdateHook(ICardsControl.InsertCardAdrenalineSurgeId, ICardsControl.InsertCardAdrenalineSurgePriority, InsertCardQueueHook);
                _removeHook = new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(CombatPlayerControl.TurnEndAdrenalineSurgeId, CombatPlayerControl.TurnEndAdrenalineSurgePriority, Destroy);
                // Only cards that exist now get the update hook; cards created later are covered
                // by the insert hook.
                foreach (var card in owner.combatCardsControl.AllCards()) {
                    card.updateModifiersQueue.AddHook(_updateHook);
                }
                owner.combatCardsControl.InsertCardQueue().AddHook(_insertHook);
                owner.turnEndQueue.AddHook(_removeHook);
            }

            public override void Remove()
            {
            }

            /// <summary>
            /// Runs inside a card's modifier recalculation, so the zero-cost modifier is re-added
            /// on each pass. Calling Next lets the remaining hooks in that queue run.
            /// </summary>
            private void UpdateModifiersQueueHook(CardInstanceControl cardControl, UpdateQueue<CardInstanceControl, object> updateQueue, object payload)
            {
                CreateModifier(cardControl);
                updateQueue.Next(payload);
            }
			
            /// <summary>
            /// A card inserted after Init gets the update hook for later recalculations and its
            /// modifier right away. The card is then passed on so insertion can continue.
            /// </summary>
            private void InsertCardQueueHook(ICardsControl cardsControl, UpdateQueue<ICardsControl, CardInstanceControl> updateQueue, CardInstanceControl newCard)
            {
                newCard.updateModifiersQueue.AddHook(_updateHook);
                CreateModifier(newCard);
                updateQueue.Next(newCard);
            }
			
            /// <summary>
            /// Runs at turn end and undoes every hook that Init and InsertCardQueueHook added. It
            /// then continues the turn-end queue with the same payload.
            /// </summary>
            public void Destroy(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, CombatState> updateQueue, CombatState payload)
            {
                owner.combatCardsControl.InsertCardQueue().RemoveHook(_insertHook);
                owner.turnEndQueue.RemoveHook(_removeHook);
                foreach (var card in owner.combatCardsControl.AllCards()) {
                    card.updateModifiersQueue.RemoveHook(_updateHook);
                }
                updateQueue.Next(payload);
            }
            
            private void CreateModifier(CardInstanceControl cardInstanceControl)
            {
                var stats = cardInstanceControl.ObtainStats();
                if (!cardTypes.Contains(stats.type)) {
                    return;
                }
                // The modifier is built from the card's stats, so a card whose type does not match
                // is never touched.
                stats.AddModifier(new AdrenalineSurgeAPModifier() {id = "adrenaline_surge"});
            }
            
            private class AdrenalineSurgeAPModifier : APModifier
            {
                /// <summary>
                /// Ignores the incoming AP value and always returns 0, so for example a card
                /// costing 3 AP is played for 0.
                /// </summary>
                public override int Apply(int currentAP)
                {
                    return 0;
                }
            }
        }

        public override void Process(CombatState state)
        {
            var def = new AdrenalineSurgeDefinition();
            if (fromSelector) {
                def.cardTypes = new List<CardInstanceStats.CardType>() { state.CardTypeSelector.selectedType };
            } else {
                def.cardTypes = cardTypes;
            }
            state.currentCombatPlayerControl.Model.AddEffect(def);
            // Init runs after AddEffect, so the effect is already on the model when its hooks are
            // registered.
            def.Init(state.currentCombatPlayerControl);
            state.QueueItemCompleted();
        }
    }
}
