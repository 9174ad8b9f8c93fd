/*
 * Discard view for hacking, reusing the shared garbage view unchanged.
 */
using Agents.Common.Cards;

namespace Agents.HeistEvents.Hacking.Table.Garbage
{
    public class HackingGarbageView : GarbageView
    {
    }
}
