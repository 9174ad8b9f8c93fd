/*
 * View for barrier nodes, reusing the shared node view unchanged.
 */
using CALRIVAN.Serialization;

namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeBarrierView : HackingNodeView
    {
    }
}
