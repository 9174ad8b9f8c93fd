/*
 * AI card rule that spends all remaining AP and is playable only with at least one AP left and
 * some HP missing, on top of the base checks.
 */
using System;
using Logic.Player;

namespace AlvoNia.Logic.AI
{
    public class AICCTissueReconstruction: AICardControl
    {
        public override int CalculateAPCost(AIIntentsContext aiIntentsContext)
        {
            return aiIntentsContext.remainingAP;
        }

        public override bool CheckPlayable(AIIntentsContext aiIntentsContext)
        {
            var apCheck = aiIntentsContext.remainingAP > 0;
            var damageSize = DamageSize(aiIntentsContext);
            
            return base.CheckPlayable(aiIntentsContext) && apCheck && damageSize > 0;
        }

        private int DamageSize(AIIntentsContext aiIntentsContext)
        {
            // Missing HP, never negative: MaxHP 30 and HP 22 give 8.
            return Math.Max(0, aiIntentsContext.playerControl.Model.MaxHP - aiIntentsContext.playerControl.Model.HP);
        }
    }
}
