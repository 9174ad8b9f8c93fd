/*
 * In the deck view, an added card is hidden, placed on the deck's position and sized to none.
 * Marking the deck as displayed or not displayed only waits one frame and then invokes the
 * callback.
 */
using System.Collections;
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace Agents.Common.Cards
{
    public class DeckView : CardView
    {
        public override void AddCard(CardInstanceControl card)
        {
            base.AddCard(card);
            var cardView = card.ObtainView();
            cardView.Visibility(false);
            cardView.transform.position = transform.position;
            cardView.SetSizeNone();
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
