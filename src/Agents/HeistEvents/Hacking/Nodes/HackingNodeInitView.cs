/*
 * Empty subtype of HackingNodeView; it draws exactly like the base view.
 */
namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeInitView : HackingNodeView
    {
    }
}
