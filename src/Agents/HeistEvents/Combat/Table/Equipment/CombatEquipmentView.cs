/*
 * Combat equipment view with nothing beyond the shared view.
 */
using Agents.Common;
using Agents.Common.Cards;

namespace Agents.HeistEvents.Combat.Table.Equipment
{
    public class CombatEquipmentView : Agents.Common.Cards.EquipmentView
    {
    }
}
