/*
 * View contract, generic over a stats model type, for animating turn start and end with a
 * completion callback and showing deck and garbage counts.
 */
namespace Agents.Common
{
    public interface ITableManipulatorView<TPlayerStatsModel>
    {
        void AnimateTurnInit(Animation.Callback callback, CardsBaseState cardsBaseState);

        void AnimateTurnEnd(Animation.Callback callback, CardsBaseState cardsBaseState);

        void UpdateCardsCount(int deckCount, int garbageCount);
    }
}
