/*
 * Represents one card zone as a control and view pair. The control keeps the card list and the
 * main, current and displayed flags, and passes each change on to its CardView, which keeps its
 * own copy of the list and flags. Adding a card moves the card and its view under this zone and
 * writes the zone's Target into the card's stats. Showing or hiding a zone is put on the view's
 * action queue as a coroutine. Only a main zone runs these coroutines; any other zone calls back
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using Agents.Common.Cards.CardInstance;
using AlvoNia.Utilities.Misc;
using CALRIVAN;
using CALRIVAN.Generics;
using UnityEngine;

namespace Agents.Common.Cards
{
    public abstract class CardControl<TScreen, TScreenModel, TModel, TView> :
        ChildControl<TScreen, TScreenModel, TModel, TView>, ICardControl
        where TScreen : ScreenControl
        where TModel : Model
        where TView : CardView
        where TScreenModel : CardsBaseState
    {
        /// <summary>
        /// Found in Awake on the parent transform, so a zone must sit directly under an object that
        /// carries an ICardsControl component. If there is none, this field stays null.
        /// </summary>
        protected ICardsControl _owner;
        private bool _isMain;
        private bool _isCurrent;
        private bool _isDisplayed = false;

        public List<CardInstanceControl> cards = new();

        public abstract ICardsControl.CardTarget Target();

        public override void Awake()
        {
            base.Awake();
            _owner = transform.parent.GetComponent<ICardsControl>();
        }

        /// <summary>
        /// The card is first listed here and in the view, and only then reparented. Its view object
        /// is reparented under the card, keeping its world position, so the view follows the card.
        /// The callback runs synchronously once this bookkeeping is done.
        /// </summary>
        public virtual void AddCard(CardInstanceControl card, Animation.Callback callback)
        {
            cards.Add(card);
            View.AddCard(card);
            card.transform.SetParent(transform, true);
            card.ObtainView().transform.SetParent(card.transform, true);
            card.ObtainStats().currentTarget = Target();
            callback?.Invoke();
        }

        public virtual void RemoveCard(CardInstanceControl card)
        {
            cards.Remove(card);
            View.RemoveCard(card);
        }

        public bool IsMain()
        {
            return _isMain;
        }
        
        public void SetMain(bool main)
        {
            _isMain = main;
            View.SetMain(main);
        }

        public bool IsCurrent()
        {
            return _isCurrent;
        }

        public bool IsDisplayed()
        {
            return _isDisplayed;
        }

        public void SetCurrent(bool current)
        {
            _isCurrent = current;
            View.SetCurrent(current);
        }

        public void SetDisplayed(bool displayed, Animation.Callback callback)
        {
            _isDisplayed = displayed;
            View.SetDisplayed(displayed, callback);
        }

        public List<CardInstanceControl> Cards() => cards;

        public int CardsCount() => cards.Count;

        public virtual void Shuffle() => cards.Shuffle();

        public CardsBaseState CardsBaseState() => RootModel;

        public virtual void InitCards()
        {
        }

        /// <summary>
        /// Each pass removes index 0 through the virtual RemoveCard, so overrides and the view stay
        /// in step with the list. An override of RemoveCard must take the card out of the list, or
        /// this loop never ends.
        /// </summary>
        public void ClearCards()
        {
            while (cards.Count > 0)
            {
                RemoveCard(cards[0]);
            }
        }

        public GameObject GameObject() => gameObject;
    }

    public abstract class CardView : View
    {
        public List<CardInstanceControl> cards = new();
        protected bool isMain;
        protected bool isCurrent;
        protected bool isDisplayed;
        protected ActionQueue actionQueue;
        protected ICardControl _cardControl;

        /// <summary>
        /// The action queue is named after the game object and created here. Every SetDisplayed
        /// call on a main zone depends on it.
        /// </summary>
        void Awake()
        {
            _cardControl = GetComponent<ICardControl>();
            actionQueue = new ActionQueue($"card view action queue of {gameObject.name}", this);
        }

        public virtual void AddCard(CardInstanceControl card)
        {
            cards.Add(card);
        }

        public virtual void RemoveCard(CardInstanceControl card)
        {
            cards.Remove(card);
        }

        public void SetMain(bool main)
        {
            isMain = main;
        }

        public void SetCurrent(bool current)
        {
            isCurrent = current;
        }

        /// <summary>
        /// A zone that is not main skips the transition and calls back immediately, so a caller
        /// waiting on the callback still goes on.
        /// </summary>
        public void SetDisplayed(bool displayed, Animation.Callback callback)
        {
            if (!isMain)
            {
                callback?.Invoke();
                return;
            }
            if (displayed)
            {
                actionQueue.Enqueue(SetAsDisplayedCoroutine(callback));
            }
            else
            {
                actionQueue.Enqueue(UnsetAsDisplayedCoroutine(callback));
            }
        }

        /// <summary>
        /// By default the transition waits one frame and then calls back. Subclasses override it to
        /// animate.
        /// </summary>
        public virtual IEnumerator SetAsDisplayedCoroutine(Animation.Callback callback)
        {
            yield return null;
            callback?.Invoke();
        }
        
        public virtual IEnumerator UnsetAsDisplayedCoroutine(Animation.Callback callback)
        {
            yield return null;
            callback?.Invoke();
        }
    }
}
