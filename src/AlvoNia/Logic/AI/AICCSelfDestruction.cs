/*
 * AI card rule that allows play only once the AI player's HP is at or below triggerHP, on top of
 * the base checks; with triggerHP 5, HP 5 passes and HP 6 does not.
 */
using Logic.Player;

namespace AlvoNia.Logic.AI
{
    public class AICCSelfDestruction: AICardControl
    {
        public int triggerHP;

        public override bool CheckPlayable(AIIntentsContext aiIntentsContext)
        {
            var hpAllowance = aiIntentsContext.playerControl.Model.HP <= triggerHP;
            
            return base.CheckPlayable(aiIntentsContext) && hpAllowance;
        }
    }
}
