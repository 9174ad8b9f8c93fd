/*
 * Plays a discard animation for a card, choosing the main-side or enemy-side variant by isMain,
 * with its own duration constant. When the animation ends the card is hidden and the callback is
 * invoked. The card isn't reparented or added to this view's list here. The display coroutines
 * wait one frame and then call back.
 */
using System.Collections;
using Agents.Common.Cards.CardInstance;
using Cards;

namespace Agents.Common.Cards
{
    public class GarbageView : CardView
    {
        public void DiscardCard(CardInstanceControl cardToDiscard, Animation.Callback callback)
        {
            var eventCallback = new Animation.Callback(() =>
            {
                cardToDiscard.ObtainView().Visibility(false);
                callback?.Invoke();
            });

            // The cast gives both branches of the conditional the common type CardAnimation.
            var animation = isMain
                ? new CardDiscardingMainAnimation(cardToDiscard, Constants.CardDiscardMainDuration, eventCallback)
                : (CardAnimation)new CardDiscardingEnemyAnimation(cardToDiscard, Constants.CardDiscardEnemyDuration,
                    eventCallback);

            cardToDiscard.AnimationStart(animation);
        }

        public override IEnumerator SetAsDisplayedCoroutine(Animation.Callback callback)
        {
            yield return null;
            callback?.Invoke();
        }

        public override IEnumerator UnsetAsDisplayedCoroutine(Animation.Callback callback)
        {
            yield return null;
            callback?.Invoke();
        }
    }
}
