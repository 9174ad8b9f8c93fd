/*
 * Attaches a ShieldingStormDefinition to the current player. It is built from the type selected in
 * the card type selector and this item's shield and haste values, and is initialized after it is
 * on the player model.
 */
using Agents.Common;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Effects.Combat;
using Logic.Turn;

namespace CALRIVAN.Queue.CardItems.Combat.ClassSpecific.BladeDancer
{
    public class ShieldingStorm : Item<CombatState>
    {
        public int shieldPoints;
        public int hastePoints;
        
        public override void Process(CombatState state)
        {
            var def = new ShieldingStormDefinition() {
                cardType = state.CardTypeSelector.selectedType,
                shieldPoints = shieldPoints,
                hastePoints = hastePoints
            };
            state.currentCombatPlayerControl.Model.AddEffect(def);
            def.Init(state.currentCombatPlayerControl);
            state.QueueItemCompleted();
        }
    }
}
