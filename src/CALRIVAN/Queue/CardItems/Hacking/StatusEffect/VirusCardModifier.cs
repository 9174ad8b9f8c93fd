/*
 * A card stats modifier that also carries a virusId string.
 */
using Agents.Common.Cards.CardInstance;

namespace CALRIVAN.Queue.CardItems.Hacking.StatusEffect
{
    public class VirusCardModifier : CardInstanceStats.CardStatsModifier
    {
        public string virusId;
    }
}
