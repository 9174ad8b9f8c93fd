/*
 * Base AI view of one card: a fixed priority, the card's own AP cost, and a playability check that
 * subclasses extend.
 */
using Agents.Common.Cards.CardInstance;
using Logic.Player;
using UnityEngine;

namespace AlvoNia.Logic.AI
{
    public class AICardControl: MonoBehaviour
    {
        public CardInstanceControl card;
        public int priority;

        public virtual int CalculatePriority(AIIntentsContext aiIntentsContext)
        {
            return priority;
        }
        
        public virtual int CalculateAPCost(AIIntentsContext aiIntentsContext)
        {
            return card.ObtainStats().APCost();
        }

        /// <summary>
        /// Playable when the card is user-activable and its stats AP cost fits in the remaining AP.
        /// This check reads the stats cost directly, not CalculateAPCost.
        /// </summary>
        public virtual bool CheckPlayable(AIIntentsContext aiIntentsContext)
        {
            var isUserActivable = card.ObtainStats().userActivable;
            var apRequirements = card.ObtainStats().APCost() <= aiIntentsContext.remainingAP;
            
            return isUserActivable && apRequirements;
        }
    }
}
