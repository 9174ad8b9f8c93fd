/*
 * Sets up the deck's cards: on InitCards each card is shown face up only when the current side is
 * the player, has its size set to none and gets no glow. The deck's world position follows a
 * placeholder transform given to SetPosition, and Update checks it again every frame. The deck
 * also keeps a visible counter, which it only stores and returns.
 */
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace Agents.Common.Cards
{
    public class DeckControl<TScreen, TScreenModel, TModel, TView> : CardControl<TScreen, TScreenModel, TModel, TView>, IDeckControl
        where TScreen : CALRIVAN.Generics.ScreenControl
        where TScreenModel : CardsBaseState
        where TModel : CALRIVAN.Generics.Model
        where TView : DeckView
    {
        int _visibleCounter = 0;
        public Transform positionTransform;

        public override ICardsControl.CardTarget Target()
        {
            return ICardsControl.CardTarget.Deck;
        }

        public override void InitCards()
        {
            base.InitCards();
            foreach (var card in cards)
            {
                card.ObtainStats().visibleFront = RootModel.CurrentSideIsPlayer();
                card.ObtainView().SetSizeNone();
                card.ObtainView().SetGlowColor(CardInstanceView.GlowColor.None);
            }
        }

        public void SetPosition(Transform placeholderTransform)
        {
            positionTransform = placeholderTransform;
            transform.position = positionTransform.position;
        }

        public Transform Transform()
        {
            return transform;
        }

        /// <summary>
        /// Resets the card's view and moves it back onto the deck's world position, so it starts
        /// again from the deck.
        /// </summary>
        public void ResetCardView(CardInstanceControl card)
        {
            var cardInstanceView = card.ObtainView();
            cardInstanceView.ResetCard();
            cardInstanceView.transform.position = transform.position;
        }

        public void SetVisibleCounter(int visibleCount)
        {
            _visibleCounter = visibleCount;
        }

        public int VisibleCounter()
        {
            return _visibleCounter;
        }

        /// <summary>
        /// Copies the placeholder position only when it differs, so moving the placeholder moves
        /// the deck on the next frame; with a null placeholder the deck stays where it is.
        /// </summary>
        private void Update()
        {
            if (positionTransform != null && positionTransform.position != transform.position)
            {
                transform.position = positionTransform.position;
            }
        }
    }
}
