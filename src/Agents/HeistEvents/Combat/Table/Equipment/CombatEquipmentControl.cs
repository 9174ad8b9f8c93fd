/*
 * Equipment control bound to the combat control, state, model and view types, adding no members.
 */
using Agents.HeistEvents.Combat;
using AlvoNia.Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace Agents.HeistEvents.Combat.Table.Equipment
{
    public class CombatEquipmentControl : AlvoNia.Agents.Common.Cards.EquipmentControl<CombatControl, CombatState, CALRIVAN.Generics.Model, CombatEquipmentView>
    {
        
    }
}
