/*
 * Effect a Heimdall node places on a neighbouring node, pointing back at the Heimdall node. On
 * each turn start and state change it makes the Heimdall node refresh its modifiers. When the
 * neighbour is captured or destroyed, it deactivates and deals 1 damage to the Heimdall node
 * unless that node is already captured. It then detaches itself.
 */
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;

namespace Agents.HeistEvents.Hacking.Nodes.Effects
{
  public class HeimdallAdditionalEffect : HackingNodeEffect
  {
    private HackingNodeControl _heimdall;
    
    public HeimdallAdditionalEffect(HackingNodeControl node, HackingNodeControl heimdall) : base(node)
    {
      _heimdall = heimdall;
    }

    public override void OnTurnInit()
    {
      _heimdall.CurrentStats(true).UpdateModifiers();
    }

    public object Clone()
    {
      var result = base.Clone() as HeimdallAdditionalEffect;
      
      result._heimdall = _heimdall;
      
      return result;
    }

    public override void OnNodeStateUpdate()
    {
      var state = _node.CurrentStats().state;

      if (state == HackingNodeState.Captured ||
          state == HackingNodeState.Destroyed)
      {
        active = false;

        if (_heimdall.CurrentStats().state != HackingNodeState.Captured)
        {
          _heimdall.TakeDamage(1);
        }

        _node.RemoveEffect(this);
      }

      _heimdall.CurrentStats(true).UpdateModifiers();
      UpdateModifiers();
    }

    public override bool Additional() => active;
    
    public override void UpdateModifiers()
    {
      // Adds 1 while active and 0 after deactivation.
      strengthModifier = active ? 1 : 0;
    }
  }
}
