/*
 * AI card rule that allows a healing card only when the player has lost HP, on top of the base
 * checks.
 */
using System;
using Logic.Player;

namespace AlvoNia.Logic.AI
{
    public class AICCSimpleHealing: AICardControl
    {
        public override bool CheckPlayable(AIIntentsContext aiIntentsContext)
        {
            var damageSize = DamageSize(aiIntentsContext);
            
            return base.CheckPlayable(aiIntentsContext) && damageSize > 0;
        }

        private int DamageSize(AIIntentsContext aiIntentsContext)
        {
            // Clamped at zero, so HP above MaxHP counts as no damage.
            return Math.Max(0, aiIntentsContext.playerControl.Model.MaxHP - aiIntentsContext.playerControl.Model.HP);
        }
    }
}
