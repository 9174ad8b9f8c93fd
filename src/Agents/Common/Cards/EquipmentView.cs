/*
 * Equipping puts the card under this view while keeping its world position, adds it to the view's
 * list and plays the equip animation. When the animation ends the card is hidden and the caller's
 * callback runs. Unequipping only invokes the callback.
 */
using Agents.Common.Cards.CardInstance;
using Cards;

namespace Agents.Common.Cards
{
    public class EquipmentView : CardView
    {
        public const float DrawDuration = 0.33f;
        public const float TargetScale = 0.0f;

        public void EquipCard(CardInstanceControl cardToEquip, Animation.Callback callback)
        {
            cardToEquip.transform.SetParent(transform, true);
            cards.Add(cardToEquip);

            var eventCallback = new Animation.Callback(() =>
            {
                cardToEquip.ObtainView().Visibility(false);
                callback?.Invoke();
            });

            cardToEquip.AnimationStart(new CardEquippingAnimation(cardToEquip, Constants.CardEquipDuration, eventCallback));
        }

        public void UnequipCard(CardInstanceControl card, Animation.Callback callback)
        {
            callback?.Invoke();
        }
    }
}
