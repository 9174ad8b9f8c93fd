/*
 * Burying puts the card under the grave, records it in the view's list and plays the bury
 * animation. After the animation the card is hidden and the callback runs. The display and
 * undisplay coroutines wait one frame, then call back.
 */
using System.Collections;
using Agents.Common.Cards.CardInstance;
using Cards;

namespace Agents.Common.Cards
{
    public class GraveView : CardView
    {
        public const float DrawDuration = 0.33f;
        public const float TargetScale = 0.0f;

        public void BuryCard(CardInstanceControl cardToBury, Animation.Callback callback)
        {
            // Passing true keeps the card's world position, so the bury animation starts from
            // where the card already was.
            cardToBury.transform.SetParent(transform, true);
            cards.Add(cardToBury);

            var eventCallback = new Animation.Callback(() =>
            {
                cardToBury.ObtainView().Visibility(false);
                callback?.Invoke();
            });

            cardToBury.AnimationStart(new CardBuryingAnimation(cardToBury, Constants.CardBuryingDuration, eventCallback));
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
