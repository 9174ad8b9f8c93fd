/*
 * Empty subtype of HackingNodeControl; it behaves exactly like the base node.
 */
namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeEndControl : HackingNodeControl
    {
    }
}
