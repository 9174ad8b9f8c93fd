/*
 * Hand view for hacking, reusing the shared hand view unchanged.
 */
using Agents.Common.Cards;

namespace Agents.HeistEvents.Hacking.Table.Hand
{
    public class HackingHandView : HandView
    {
    }
}
