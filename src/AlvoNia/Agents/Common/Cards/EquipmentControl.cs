/*
 * Base for card controls in the equipment target. Equip and unequip are passed to the view along
 * with the caller's animation callback, and the control follows a placeholder transform.
 */
using Agents.Common;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using CALRIVAN.Generics;
using UnityEngine;

namespace AlvoNia.Agents.Common.Cards
{
    public abstract class EquipmentControl<TScreen, TScreenModel, TModel, TView> : CardControl<TScreen, TScreenModel, TModel, TView>, IEquipmentControl
        where TScreen : ScreenControl
        where TScreenModel : CardsBaseState
        where TModel : Model
        where TView : EquipmentView
    {
        public Transform positionTransform;

        /// <summary>
        /// Reports Equipment as the target for every subclass that does not override this.
        /// </summary>
        public override ICardsControl.CardTarget Target()
        {
            return ICardsControl.CardTarget.Equipment;
        }

        public virtual void EquipCard(CardInstanceControl card, Animation.Callback callback)
        {
            View.EquipCard(card, callback);
        }

        public virtual void UnequipCard(CardInstanceControl card, Animation.Callback callback)
        {
            View.UnequipCard(card, callback);
        }

        /// <summary>
        /// Snaps to the placeholder at once. Update then keeps following it each frame for as long
        /// as it is set.
        /// </summary>
        public void SetPosition(Transform placeholderTransform)
        {
            positionTransform = placeholderTransform;
            transform.position = positionTransform.position;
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
