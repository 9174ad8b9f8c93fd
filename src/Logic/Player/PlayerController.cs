/*
 * Base MonoBehaviour for the turn and selection hooks that a combat player receives. Each default
 * only logs a message, except CardActivated, which does nothing. The combat player, combat control
 * and combat state fields are never assigned in this class, so they must be set from outside
 * before subclasses use them.
 */
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using UnityEngine;

namespace Logic.Player
{
    public class PlayerController : MonoBehaviour
    {
        public CombatPlayerControl playerControl;
        public CombatControl combatControl;
        public CombatState combatState;
        
        public virtual void TurnInit()
        {
            Debug.Log("turn init");
        }

        public virtual void TurnControl()
        {
            Debug.Log("turn control");
        }

        public virtual void QueueEnded()
        {
            Debug.Log("queue ended");
        }

        public virtual void TurnEnd()
        {
            Debug.Log("turn end");
        }

        public virtual void CardActivated(CardInstanceControl cardInstanceControl)
        {
        }

        public virtual void PlayerSelection()
        {
            Debug.Log("select player");
        }

        public virtual void DeckCardSelection()
        {
            Debug.Log("select card from deck");
        }

        public virtual void HandCardSelection()
        {
            Debug.Log("select card from hand");
        }
    }
}
