/*
 * Empty class with no members, state or behaviour.
 */
namespace Agents.HeistEvents.Combat
{
    public class CombatEffect
    {
    }
}
