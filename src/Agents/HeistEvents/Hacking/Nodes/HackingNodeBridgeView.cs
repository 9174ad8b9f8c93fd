/*
 * View for bridge nodes, reusing the shared node view unchanged.
 */
namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeBridgeView : HackingNodeView
    {
    }
}
