/*
 * Abstract queue item for cards that equip something: subclasses process the equip and implement
 * OnUnequip, which gets a callback for completion. Card() exposes the owning card control.
 */
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Logic;

namespace CALRIVAN.Queue.CardItems.Combat.Basic {
    public abstract class EquipmentItem: Item<CombatState> {
        public string equipmentId;
        public CardInstanceControl Card() => CardControl();

        public abstract void OnUnequip(CombatState state, Animation.Callback callback);

    }
}
