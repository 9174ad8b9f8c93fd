/*
 * Contract for a container of card instances. It covers adding a card with an optional completion
 * callback, removing, listing, counting and shuffling cards. It also sets the displayed, main and
 * current flags and exposes the container's scene object.
 */
using System.Collections.Generic;
using Agents.Common.Cards.CardInstance;
using UnityEngine;

namespace Agents.Common.Cards
{
    public interface ICardControl
    {
        void AddCard(CardInstanceControl card, Animation.Callback callback = null);

        void RemoveCard(CardInstanceControl card);

        List<CardInstanceControl> Cards();

        int CardsCount();

        void Shuffle();

        bool IsDisplayed();

        void SetMain(bool main);

        void SetCurrent(bool current);

        void SetDisplayed(bool displayed, Animation.Callback callback);

        GameObject GameObject();
    }
}
