/*
 * Extends the card container with placement from a placeholder transform and equipping a card with
 * a completion callback.
 */
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace AlvoNia.Agents.Common.Cards
{
    public interface IEquipmentControl : ICardControl
    {
        void SetPosition(Transform placeholderTransform);

        void EquipCard(CardInstanceControl card, Animation.Callback callback);
    }
}
