/*
 * Equipment view for hacking, reusing the shared equipment view unchanged.
 */
using Agents.Common.Cards;

namespace Agents.HeistEvents.Hacking.Table.Equipment
{
    public class HackingEquipmentView : EquipmentView
    {
    }
}
