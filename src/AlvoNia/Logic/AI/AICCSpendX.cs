/*
 * AI card rule for cards that consume all remaining AP: the reported cost is whatever AP is left,
 * and at least one AP must remain.
 */
using Logic.Player;

namespace AlvoNia.Logic.AI
{
    public class AICCSpendX: AICardControl
    {
        public override int CalculateAPCost(AIIntentsContext aiIntentsContext)
        {
            return aiIntentsContext.remainingAP;
        }

        public override bool CheckPlayable(AIIntentsContext aiIntentsContext)
        {
            var apCheck = aiIntentsContext.remainingAP > 0;
            return base.CheckPlayable(aiIntentsContext) && apCheck;
        }
    }
}
