/*
 * Equipment control for the hacking table, using the shared equipment logic.
 */
using Agents.Common.Cards;

namespace Agents.HeistEvents.Hacking.Table.Equipment
{
    public class HackingEquipmentControl : global::AlvoNia.Agents.Common.Cards.EquipmentControl<HackingControl, HackingState, CALRIVAN.Generics.Model, HackingEquipmentView>
    {
    }
}
