/*
 * Pairs a card the AI plans to play with its on-screen intent indicator.
 */
using Agents.Common.Cards.CardInstance;
using AlvoNia.Agents.Common.Cards;

namespace Logic.Player
{
    public class AICardIntent
    {
        public CardInstanceControl card;
        public IntentControl indicator;
    }
}
