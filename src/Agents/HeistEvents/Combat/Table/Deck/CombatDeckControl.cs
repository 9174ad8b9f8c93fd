/*
 * Deck control bound to the combat control, state, model and view types.
 */
using FMODUnity;
using UnityEngine;

namespace Agents.HeistEvents.Combat.Table.Deck
{
    public class CombatDeckControl : Agents.Common.Cards.DeckControl<Combat.CombatControl, CombatState,
                                         CALRIVAN.Generics.Model, CombatDeckView>
    {
    }
}
