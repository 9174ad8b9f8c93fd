/*
 * Combat garbage view with nothing beyond the shared view.
 */
namespace Agents.HeistEvents.Combat.Table.Garbage
{
    public class CombatGarbageView : Agents.Common.Cards.GarbageView
    {
    }
}
