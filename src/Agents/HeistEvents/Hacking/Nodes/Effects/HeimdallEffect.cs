/*
 * Effect on a Heimdall node that keeps one linked effect per neighbouring node and gains strength
 * from each one still active. When its own node is captured, it deactivates itself. It then strips
 * each still-active neighbour effect, deals 1 damage to that neighbour and empties the map.
 */
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes.Effects
{
  public class HeimdallEffect : HackingNodeEffect
  {
    /// <summary>
    /// Base Clone is shallow, so a clone of this effect shares this same dictionary.
    /// </summary>
    public Dictionary<HackingNodeControl, HackingNodeEffect> surroundings = new Dictionary<HackingNodeControl, HackingNodeEffect>();

    public HeimdallEffect(HackingNodeControl node) : base(node)
    {
    }

    public override void OnTurnInit()
    {
      UpdateModifiers();
    }

    public override void OnNodeStateUpdate()
    {
      // After the first capture the effect stays inactive, so the teardown below runs only once.
      if (!active)
      {
        return;
      }

      var state = _node.CurrentStats(true).state;
      
      if (state != HackingNodeState.Captured)
      {
        return;
      }

      active = false;
      _node.CurrentStats(false).RemoveEffect(this);

      foreach (var kvp in surroundings)
      {
        if (kvp.Value.active)
        {
          kvp.Value.active = false;
          
          kvp.Key.RemoveEffect(kvp.Value);
          kvp.Key.TakeDamage(1);
        }
      }
      
      surroundings.Clear();

      UpdateModifiers();
    }

    public override bool Additional() => active;

    public void AddSurrounding(HackingNodeControl otherNode, HeimdallAdditionalEffect newEffect)
    {
      // Dictionary.Add throws if the same neighbour is registered twice.
      surroundings.Add(otherNode, newEffect);
    }

    public override void UpdateModifiers()
    {
      // For example, three neighbours with one of them captured give a modifier of 2.
      strengthModifier = surroundings.Values.Count(effect => effect.active);
    }
  }
}
