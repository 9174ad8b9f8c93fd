/*
 * Node type whose AddEffect discards whatever effect is passed in, so effects added that way never
 * attach.
 */
using Agents.HeistEvents.Hacking.Nodes.Effects;

namespace Agents.HeistEvents.Hacking.Nodes
{
  public class HackingNodeTrashControl : HackingNodeControl
  {
    public override void AddEffect(HackingNodeEffect effect)
    {
      // do nothing
    }
  }
}
