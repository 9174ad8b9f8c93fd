/*
 * Base for effects attached to a hacking node. It holds the node, an active flag, a strength
 * modifier and a virus id. Subclasses override hooks for turn start, node state changes and
 * modifier refresh.
 */
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using System;
using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes.Effects
{
  public abstract class HackingNodeEffect : ICloneable
  {
    [NonSerialized]
    public bool active;

    [NonSerialized]
    public int strengthModifier;

    [NonSerialized]
    public string virusId;
    
    protected HackingNodeControl _node;
    
    public HackingNodeEffect(HackingNodeControl node)
    {
      active = true;
      _node = node;
    }

    public virtual void OnNodeStateUpdate()
    {
    }

    public virtual void OnTurnInit()
    {
    }

    public object Clone()
    {
      // MemberwiseClone is shallow, so reference fields such as the node stay shared with the
      // original.
      var result = (HackingNodeEffect) MemberwiseClone();
      
      result.active = active;
      result._node = _node;
      
      return result;
    }
    
    public virtual bool Additional() => false;
    
    public virtual void UpdateModifiers()
    {
    }
  }
}
