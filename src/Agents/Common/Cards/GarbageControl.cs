/*
 * Abstract control for the discard pile: DiscardCard turns off the card's interaction and hands
 * the card to the GarbageView, which animates it. The pile's world position follows a placeholder
 * transform set by SetPosition, and Update applies it again each frame when it moves. The pile
 * also keeps a visible counter, which it only stores and returns.
 */
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace Agents.Common.Cards
{
    public abstract class GarbageControl<TScreen, TScreenModel, TModel, TView> : CardControl<TScreen, TScreenModel, TModel, TView>, IGarbageControl
        where TScreen : CALRIVAN.Generics.ScreenControl
        where TScreenModel : CardsBaseState
        where TModel : CALRIVAN.Generics.Model
        where TView : GarbageView
    {
        int _visibleCounter = 0;
        public Transform positionTransform;

        public override ICardsControl.CardTarget Target()
        {
            return ICardsControl.CardTarget.Garbage;
        }

        /// <summary>
        /// Interaction is turned off before the animation starts, so the card can't be used while
        /// it travels to the pile.
        /// </summary>
        public virtual void DiscardCard(CardInstanceControl card, Animation.Callback callback)
        {
            card.SetInteractable(false);
            View.DiscardCard(card, callback);
        }

        public void SetPosition(Transform placeholderTransform)
        {
            positionTransform = placeholderTransform;
            transform.position = positionTransform.position;
        }

        public void SetVisibleCounter(int visibleCount)
        {
            _visibleCounter = visibleCount;
        }

        public int VisibleCounter()
        {
            return _visibleCounter;
        }

        private void Update()
        {
            if (positionTransform != null && positionTransform.position != transform.position)
            {
                transform.position = positionTransform.position;
            }
        }
    }
}
