/*
 * Abstract control for the grave: BuryCard passes the card to GraveView, which reparents it and
 * animates it in. The grave's world position follows a placeholder transform set by SetPosition,
 * and Update copies it again whenever the placeholder has moved.
 */
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace Agents.Common.Cards
{
    public abstract class GraveControl<TScreen, TScreenModel, TModel, TView> : CardControl<TScreen, TScreenModel, TModel, TView>, IGraveControl
        where TScreen : CALRIVAN.Generics.ScreenControl
        where TScreenModel : CardsBaseState
        where TModel : CALRIVAN.Generics.Model
        where TView : GraveView
    {
        public Transform positionTransform;

        public override ICardsControl.CardTarget Target()
        {
            return ICardsControl.CardTarget.Grave;
        }

        /// <summary>
        /// The card's interactable state is left as it is; only the view's burying sequence runs.
        /// </summary>
        public virtual void BuryCard(CardInstanceControl card, Animation.Callback callback)
        {
            View.BuryCard(card, callback);
        }

        public void SetPosition(Transform placeholderTransform)
        {
            positionTransform = placeholderTransform;
            transform.position = positionTransform.position;
        }

        /// <summary>
        /// Runs every frame; with a null placeholder the grave keeps its current position.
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
