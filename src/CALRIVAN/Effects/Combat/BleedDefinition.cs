/*
 * Models a bleed effect on a combat player. Init registers it on the owner's model only when no
 * bleed is present yet, then adds a hook to the owner's turnEndQueue and shows a HUD notice. Apply
 * deals its damage through TakeHit, and the hook removes the effect when the turn-end queue
 * reaches it.
 */
using Agents.Common;
using Agents.Common.Cards;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Logic.Turn;
using UnityEngine;

namespace CALRIVAN.Effects
{
  namespace Combat
  {
    [System.Serializable]
    public class BleedDefinition : PlayerStatsModel.EffectDefinition
    {
      public UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook _hook;

      public void Init(CombatPlayerControl owner)
      {
        base.Init(owner);

        var existingBleed = _owner.Model.CurrentEffect<BleedDefinition>();
        // A second bleed on the same owner returns here without being added, hooked or announced.
        if (existingBleed is not null) return;

        _owner.Model.AddEffect(this);
        _hook = new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
          CombatPlayerControl.TurnInitBleedId, 
          CombatPlayerControl.TurnInitBleedPriority, 
          RemoveHook);
        
        _owner.turnEndQueue.AddHook(_hook);
     
        _owner
          .ObtainView()
          .viewHUD
          .DisplayNotification("Bleed",default);
      }

      public void Apply(int points)
      {
        _owner.TakeHit(null, points, true, true, false, false, true, false, false);
      }

      public override void Remove()
      {
        _owner.Model.RemoveEffect(this);
        _owner.turnEndQueue.RemoveHook(_hook);
      }

      private void RemoveHook(
        CombatPlayerControl owner,
        UpdateQueue<CombatPlayerControl, CombatState> queue,
        CombatState payload)
      {
        // Removes the effect and its own hook, then passes the payload to queue.Next so the queue
        // moves on.
        Remove();
        queue.Next(payload);
      }
    }
  }
}
