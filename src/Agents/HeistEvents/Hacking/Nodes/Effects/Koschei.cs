/*
 * Virus that damages its node at each turn start by an amount that rises each turn, then removes
 * itself. It also removes itself early once the node is captured or destroyed.
 */
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes.Effects
{
  public class Koschei : VirusEffect
  {
    public int turnsRemaining;

    public Koschei(HackingNodeControl node) : base(node)
    {
      turnsRemaining = 2;
      
      virusId = "koschei";
    }

    public override void OnTurnInit()
    {
      // With 2 turns left this deals 4-2=2, then 4-1=3, which is 5 in all, and then the effect is
      // removed.
      _node.TakeDamage(4 - turnsRemaining);
      turnsRemaining--;

      if (turnsRemaining == 0)
      {
        _node.RemoveEffect(this);
      }
    }

    public object Clone()
    {
      var result = base.Clone() as Koschei;
      
      result.turnsRemaining = turnsRemaining;
      
      return result;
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
