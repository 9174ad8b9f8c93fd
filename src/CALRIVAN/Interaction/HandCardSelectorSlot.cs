/*
 * Exposes the CardSlotControl whose card, pointer and click event HandCardSelector uses.
 */
using AlvoNia.Agents.Common;
using CALRIVAN.Generics;

namespace CALRIVAN.Interaction
{
    public class HandCardSelectorSlot : Control
    {
        public CardSlotControl slot;
    }
}
