/*
 * Node item subtype that adds nothing to NodeItemControl's behaviour.
 */
namespace Agents.HeistMap.Nodes
{
    public class LockItemControl : NodeItemControl
    {
        
    }
}
