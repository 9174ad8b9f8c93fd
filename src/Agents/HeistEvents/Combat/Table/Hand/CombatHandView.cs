/*
 * Combat hand view with nothing beyond the shared hand view.
 */
using Agents.Common.Cards;

namespace Agents.HeistEvents.Combat.Table.Hand
{
    public class CombatHandView : HandView
    {
    }
}
