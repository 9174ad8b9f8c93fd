/*
 * Virus that deals a fixed 2 damage to its node at every turn start with no turn limit. It
 * detaches only once the node is captured or destroyed.
 */
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes.Effects
{
  public class Upyr : VirusEffect
  {
    public Upyr(HackingNodeControl node) : base(node)
    {
      virusId = "upyr";
    }

    public override void OnTurnInit()
    {
      _node.TakeDamage(2);
    }

    public new object Clone()
    {
      // Uses the base shallow copy, since there is no extra state to carry.
      return base.Clone();
    }

    public override void OnNodeStateUpdate()
    {
      var state = _node.CurrentStats().state;

      if (state is HackingNodeState.Captured or HackingNodeState.Destroyed)
      {
        active = false;

        _node.RemoveEffect(this);
      }
    }
  }
}
