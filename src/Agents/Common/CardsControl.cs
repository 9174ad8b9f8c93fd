/*
 * Manages one side's five card piles (deck, garbage, hand, grave, equipment), which Awake finds
 * among child components, so Awake must run before any other call. GenerateCards fills the deck.
 * Each later move goes through HandleCardRedirect, and the Move methods only update the card's
 * stats and raise CardManipulation, so subscribers do the actual relocation. A draw from an empty
 * deck first moves the garbage back into the deck. For the main control this is animated by
 * coroutines, and draws asked for meanwhile are queued and replayed once the last animation ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using Animation;
using Cards;
using FMODUnity;
using AlvoNia;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Turn;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AlvoNia.Utilities.Misc;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;


namespace Agents.Common {
    public abstract class CardsControl<TScreen, TScreenModel, TModel, TView> : ChildControl<TScreen, TScreenModel,
        TModel, TView>, ICardsControl where TScreen : ScreenControl
        where TScreenModel : Model
        where TModel : Model
        where TView : View {
        /// <summary>
        /// TurnInit clears this list and CardPlayed appends to it. CardsPlayedThisTurn hands out
        /// this same list, so callers see later additions.
        /// </summary>
        private List<CardInstanceControl> _cardsPlayedThisTurn = new List<CardInstanceControl>();

        public PlayerStatsModel playerStats;
        public IDeckControl deck;
        public IGarbageControl garbage;
        public IHandControl hand;
        public IGraveControl grave;
        public AlvoNia.Agents.Common.Cards.IEquipmentControl equipment;
        public bool isMain;
        public bool isCurrent;
        public bool isDisplayed;
        /// <summary>
        /// Built in Awake and handed out by InsertCardQueue(), together with the queue below via
        /// UnequipCardQueue(). Nothing in this class enqueues into either one.
        /// </summary>
        protected UpdateQueue<ICardsControl, CardInstanceControl> insertCardQueue;
        protected UpdateQueue<ICardsControl, CardInstanceControl> unqeuipCardQueue;
        /// <summary>
        /// True only while an animated (main-control) reshuffle runs. EvtDrawCard queues draws
        /// while it is set.
        /// </summary>
        private bool _reshuffling;
        /// <summary>
        /// Number of reshuffle animations that have finished. When it reaches _reshuffleTotal, the
        /// reshuffle is over.
        /// </summary>
        private int _reshuffleCount;
        /// <summary>
        /// Number of garbage cards when the reshuffle started, which is also the number of
        /// animations Reshuffler spawns.
        /// </summary>
        private int _reshuffleTotal;
        public GameObject reshufflePrefab;
        /// <summary>
        /// Guards the once-only completion check in SetDisplayed.
        /// </summary>
        private object _isCurrentLock = new object();
        /// <summary>
        /// Draw requests made during a reshuffle, replayed in request order when the last reshuffle
        /// animation finishes.
        /// </summary>
        private List<Tuple<CardInstanceControl, Callback>> _drawQueue = new List<Tuple<CardInstanceControl, Callback>>();

        protected event CardManipulationEvent CardManipulation;
        protected event CardCountersUpdateEvent CardUpdateCounters;
        public override void Awake() {
            base.Awake();
            deck = GetComponentInChildren<IDeckControl>();
            garbage = GetComponentInChildren<IGarbageControl>();
            hand = GetComponentInChildren<IHandControl>();
            grave = GetComponentInChildren<IGraveControl>();
            equipment = GetComponentInChildren<AlvoNia.Agents.Common.Cards.IEquipmentControl>();
            insertCardQueue = new UpdateQueue<ICardsControl, CardInstanceControl>("Insert Card Queue", this);
            unqeuipCardQueue = new UpdateQueue<ICardsControl, CardInstanceControl>("Unequip Card Queue", this);
        }

        public virtual void OnCardSelection(bool selected, CardInstanceControl selection, BaseEventData pointereventdata) { }

        /// <summary>
        /// For each definition this creates Count copies under the deck transform and adds them to
        /// the deck. Each copy is named from its card id and the deck size at that moment. For
        /// example, definitions with counts 2 and 3 yield 5 new cards. The whole deck, including
        /// any cards already in it, is then shuffled once at the end.
        /// </summary>
        public void GenerateCards(ICardsPlayerControl owner, CardDefinitionItem[] cardsToGenerate, string deckId = null) {
            var isPlayer = playerStats.side == CardsBaseState.Side.Player;
            // Saved deck data is looked up only for the player side with a deck id; for anything
            // else it stays null.
            var deckData = isPlayer && deckId != null ? (PlayerDeckData?) MainControl.CurrentProgressScope().GetDeckData(deckId) : null;

            foreach (var cardDefinitionItem in cardsToGenerate) {
                // A card id the deck data has no entry for, or null deck data, gives a usage count
                // of 0 for every copy of that definition.
                var usageCount = deckData?.ById(cardDefinitionItem.cardPrefab.cardId).usageCount ?? 0;
                for (int i = 0; i < cardDefinitionItem.Count; i++) {
                    var cardInstanceControl =
                        Object.Instantiate(cardDefinitionItem.cardPrefab, deck.Transform());
                    cardInstanceControl.AfterInstantiate(cardDefinitionItem.cardPrefab);
                    cardInstanceControl.gameObject.name =
                        $"Card {cardDefinitionItem.cardPrefab.cardId} {deck.CardsCount()}";
                    cardInstanceControl.SetOwner(owner);
                    deck.AddCard(cardInstanceControl, null);
                    // Only the player's cards are face up; the other side's cards stay hidden.
                    cardInstanceControl.ObtainStats().visibleFront = isPlayer;
                    cardInstanceControl.ObtainStats().playersCard = isPlayer;
                    cardInstanceControl.ObtainStats().cardUsage = usageCount;
                    cardInstanceControl.ObtainStats().deckId = deckId;
                    cardInstanceControl.SetInteractable(false);
                }
            }

            deck.Cards().Shuffle();
        }

        /// <summary>
        /// The bound is read once at the start. For example, with 2 cards in hand and handSize 5,
        /// exactly 3 draws are issued, whether or not they arrive at once.
        /// </summary>
        public void InitHand() {
            for (var i = Hand().CardsCount(); i < playerStats.handSize; i++) {
                EvtDrawCard(null, null);
            }
        }

        /// <summary>
        /// If the deck is empty it reshuffles first. If the deck is still empty after that, the
        /// request is dropped and the callback is never invoked.
        /// </summary>
        public void EvtDrawCard(CardInstanceControl specificCard, Callback callback = null) {
            Debug.Log("drawing card");
            if (deck.CardsCount() == 0) {
                Reshuffle();
            }

            if (deck.CardsCount() == 0) {
                Debug.Log("no remaining cards in deck");
                return;
            }

            // Also true when a reshuffle started by an earlier draw is still animating, so the
            // draw waits its turn in _drawQueue.
            if (_reshuffling) {
                _drawQueue.Add(new Tuple<CardInstanceControl, Callback>(specificCard, callback));
                return;
            }

            ProcessDrawCard(specificCard, callback);
        }

        /// <summary>
        /// A specific card is taken as given, wherever it currently is. Otherwise the top card
        /// (index 0) of the deck is drawn.
        /// </summary>
        private void ProcessDrawCard(CardInstanceControl specificCard, Callback callback) {
            CardInstanceControl card = null;
            if (specificCard != null) {
                card = specificCard;
            }
            else {
                // Reached mainly by draws replayed from _drawQueue. Here, unlike in EvtDrawCard,
                // the callback is still invoked on an empty deck.
                if (deck.CardsCount() == 0) {
                    Debug.LogWarning("Card to draw - none, empty hand & garbage");
                    callback?.Invoke();
                    return;
                }
                
                card = deck.Cards()[0];
            }

            Debug.Log($"Card to draw {card}");
            HandleCardRedirect(card, callback, ICardsControl.CardTarget.Hand);
        }

        public void EvtMoveCardToGarbage(CardInstanceControl card, Callback callback = null) {
            HandleCardRedirect(card, callback, ICardsControl.CardTarget.Garbage);
        }

        public void EvtMoveCardToGrave(CardInstanceControl card, Callback callback = null) {
            HandleCardRedirect(card, callback, ICardsControl.CardTarget.Grave);
        }

        public void EvtMoveCardToHand(CardInstanceControl card, Callback callback = null) {
            HandleCardRedirect(card, callback, ICardsControl.CardTarget.Hand);
        }

        public void EvtMoveCardToEquipment(CardInstanceControl card, Callback callback) {
            HandleCardRedirect(card, callback, ICardsControl.CardTarget.Equipment);
        }

        public void EvtMoveCardToDeck(CardInstanceControl card, Callback callback) {
            HandleCardRedirect(card, callback, ICardsControl.CardTarget.Deck);
        }

        /// <summary>
        /// Among the card's redirect modifiers, the last one whose source matches the requested
        /// target or Any decides the new target. With no match, the request is kept. For example,
        /// modifiers [Garbage→Grave, Any→Deck] turn a Garbage request into Deck. The result is not
        /// checked again for further redirects.
        /// </summary>
        private void HandleCardRedirect(CardInstanceControl card, Callback callback, ICardsControl.CardTarget target) {
            var card1 = card;
            var targetRedirect = card1.Model.ModifiersOfType<CALRIVAN.Queue.CardItems.Common.Misc.RedirectItem.RedirectModifier>()
                .LastOrDefault(redirect =>
                    redirect.from == target || redirect.from == ICardsControl.CardTarget.Any)?.to ?? target;
            switch (targetRedirect) {
                case ICardsControl.CardTarget.Deck: {
                    MoveCardToDeck(card, callback);
                    break;
                }
                case ICardsControl.CardTarget.Hand: {
                    MoveCardToHand(card, callback);
                    break;
                }
                case ICardsControl.CardTarget.Garbage: {
                    MoveCardToGarbage(card, callback);
                    break;
                }
                case ICardsControl.CardTarget.Grave: {
                    MoveCardToGrave(card, callback);
                    break;
                }
                case ICardsControl.CardTarget.Equipment: {
                    MoveCardToEquipment(card, callback);
                    break;
                }
                // Targets such as None or Any, arriving directly or as a redirect destination, end
                // up here and throw.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public UpdateQueue<ICardsControl, CardInstanceControl> InsertCardQueue() {
            return insertCardQueue;
        }

        public UpdateQueue<ICardsControl, CardInstanceControl> UnequipCardQueue() {
            return unqeuipCardQueue;
        }

        public void TurnInit() {
            _cardsPlayedThisTurn.Clear();
        }

        public List<CardInstanceControl> CardsPlayedThisTurn() {
            return _cardsPlayedThisTurn;
        }

        public bool IsMain() {
            return isMain;
        }

        public void SetMain(bool main) {
            isMain = main;
            Deck().SetMain(main);
            Garbage().SetMain(main);
            Hand().SetMain(main);
            Grave().SetMain(main);
            Equipment().SetMain(main);
        }

        /// <summary>
        /// Hand activability is recomputed only after every pile knows the new state.
        /// </summary>
        public void SetCurrent(bool current) {
            isCurrent = current;
            Deck().SetCurrent(current);
            Garbage().SetCurrent(current);
            Hand().SetCurrent(current);
            Grave().SetCurrent(current);
            Equipment().SetCurrent(current);
            Hand().UpdateActivable();
        }

        /// <summary>
        /// Every pile reports back through callbackInternal. The caller's callback fires once, at
        /// the first report where deck, garbage, hand and grave all say IsDisplayed. Equipment is
        /// not part of that check.
        /// </summary>
        public void SetDisplayed(bool displayed, bool animateSwitch, Callback callback) {
            bool callbackInvoked = false;
            var callbackInternal = new Callback(() => {
                lock (_isCurrentLock) {
                    if (Deck().IsDisplayed() && Garbage().IsDisplayed() && Hand().IsDisplayed() &&
                        Grave().IsDisplayed() && !callbackInvoked) {
                        callbackInvoked = true;
                        callback?.Invoke();
                    }
                }
            });
            Deck().SetDisplayed(displayed, callbackInternal);
            Garbage().SetDisplayed(displayed, callbackInternal);
            Hand().SetDisplayed(displayed, callbackInternal);
            Grave().SetDisplayed(displayed, callbackInternal);
            Equipment().SetDisplayed(displayed, callbackInternal);
        }

        /// <summary>
        /// Throws InvalidCastException when the stats model is not a T.
        /// </summary>
        public T PlayerStats<T>() where T : PlayerStatsModel {
            return (T) playerStats;
        }

        public void CardPlayed(CardInstanceControl card) {
            _cardsPlayedThisTurn.Add(card);
        }

        /// <summary>
        /// Listeners are told about the removal (target None, no callback) before the object is
        /// destroyed, so they still see a live card. The callback then runs synchronously.
        /// </summary>
        public void EvtDestroyCard(CardInstanceControl card, ICardsControl.CardTarget from, Callback callback) {
            CardManipulation?.Invoke(this, card, from, ICardsControl.CardTarget.None, null);
            CleanUpCard(card);
            DestroyImmediate(card.gameObject);

            callback?.Invoke();
        }

        /// <summary>
        /// Positive means cards over the hand size, negative means cards missing. For example, 3 in
        /// hand with handSize 5 gives -2.
        /// </summary>
        public int EndTurnBalance() {
            return hand.CardsCount() - playerStats.handSize;
        }

        /// <summary>
        /// Only refills: with a balance of -2 the loop runs for i = 0 and -1, so 2 draws, then
        /// waits 2 × CardBaseDrawDuration. Excess cards are not touched here.
        /// </summary>
        public IEnumerator EndTurnBalanceDraw() {
            Debug.Log("End turn balance draw");
            var balance = hand.CardsCount() - playerStats.handSize;

            if (balance < 0) {
                for (var i = 0; i > balance; i--) {
                    EvtDrawCard(null, null);
                }

                yield return new WaitForSeconds(Constants.CardBaseDrawDuration * balance * -1);
            }
        }

        /// <summary>
        /// All Move methods report through here. Whether the callback ever runs depends on the
        /// CardManipulation subscribers it is passed to.
        /// </summary>
        protected void CardManipulated(CardInstanceControl card, ICardsControl.CardTarget from,
            ICardsControl.CardTarget to, Callback callback) {
            Debug.Log($"Card manipulated {from.ToString()} -> {to.ToString()} / {card}");

            CardManipulation?.Invoke(this, card, from, to, callback);
        }

        public void CardManipulationSubscribe(CardManipulationEvent listener) {
            CardManipulation += listener;
        }

        public void CardManipulationUnsubscribe(CardManipulationEvent listener) {
            CardManipulation -= listener;
        }

        public void CardCountersUpdateSubscribe(CardCountersUpdateEvent listener) {
            CardUpdateCounters += listener;
        }

        public void CardCountersUpdateUnsubscribe(CardCountersUpdateEvent listener) {
            CardUpdateCounters -= listener;
        }

        public void CleanUpCard(CardInstanceControl card) {
        }

        /// <summary>
        /// Builds a new list in the order hand, garbage, deck, grave, equipment. Callers can
        /// therefore move cards while iterating it.
        /// </summary>
        public List<CardInstanceControl> AllCards() {
            var allCards = new List<CardInstanceControl>();

            allCards.AddRange(Hand().Cards());
            allCards.AddRange(Garbage().Cards());
            allCards.AddRange(Deck().Cards());
            allCards.AddRange(Grave().Cards());
            allCards.AddRange(Equipment().Cards());

            return allCards;
        }

        public IHandControl Hand() {
            return hand;
        }

        public IDeckControl Deck() {
            return deck;
        }

        public IGarbageControl Garbage() {
            return garbage;
        }

        public IGraveControl Grave() {
            return grave;
        }

        public AlvoNia.Agents.Common.Cards.IEquipmentControl Equipment() {
            return equipment;
        }

        public void CleanUpCards() {
            foreach (var card in hand.Cards()) {
                CleanUpCard(card);
            }

            foreach (var card in garbage.Cards()) {
                CleanUpCard(card);
            }

            foreach (var card in deck.Cards()) {
                CleanUpCard(card);
            }

            foreach (var card in grave.Cards()) {
                CleanUpCard(card);
            }

            foreach (var card in equipment.Cards()) {
                CleanUpCard(card);
            }
        }

        /// <summary>
        /// Unlike the other moves, this leaves interactability, activation and face visibility as
        /// they are.
        /// </summary>
        protected void MoveCardToDeck(CardInstanceControl card, Callback callback) {
            var origin = card.ObtainStats().currentTarget;
            CardManipulated(card, origin, ICardsControl.CardTarget.Deck, callback);
        }

        /// <summary>
        /// Interaction and activation are switched off before announcing, so a card in the garbage
        /// cannot be used from there.
        /// </summary>
        protected void MoveCardToGarbage(CardInstanceControl card, Callback callback) {
            card.SetInteractable(false);
            card.EvtSetActivated(false);
            card.ObtainStats().visibleFront = playerStats.side == CardsBaseState.Side.Player;
            card.ObtainStats().activable = false;
            var origin = card.ObtainStats().currentTarget;

            CardManipulated(card, origin, ICardsControl.CardTarget.Garbage, callback);
        }

        /// <summary>
        /// Activable stays false until Hand().UpdateActivable recomputes it; interactability is
        /// left unchanged.
        /// </summary>
        protected void MoveCardToHand(CardInstanceControl card, Callback callback) {
            card.ObtainStats().visibleFront = playerStats.side == CardsBaseState.Side.Player;
            card.ObtainStats().activable = false;
            var origin = card.ObtainStats().currentTarget;
            CardManipulated(card, origin, ICardsControl.CardTarget.Hand, callback);
        }

        protected void MoveCardToGrave(CardInstanceControl card, Callback callback) {
            card.SetInteractable(false);
            card.EvtSetActivated(false);
            card.ObtainStats().visibleFront = playerStats.side == CardsBaseState.Side.Player;
            card.ObtainStats().activable = false;
            var origin = card.ObtainStats().currentTarget;
            CardManipulated(card, origin, ICardsControl.CardTarget.Grave, callback);
        }

        protected void MoveCardToEquipment(CardInstanceControl card, Callback callback) {
            card.SetInteractable(false);
            card.EvtSetActivated(false);
            card.ObtainStats().visibleFront = playerStats.side == CardsBaseState.Side.Player;
            card.ObtainStats().activable = false;
            var origin = card.ObtainStats().currentTarget;
            CardManipulated(card, origin, ICardsControl.CardTarget.Equipment, callback);
        }

        /// <summary>
        /// The card being activated and any card already activated are skipped, so their modifiers
        /// stay fixed while they are in use.
        /// </summary>
        public void UpdateCardModifiers(CardsBaseState cardsBaseState) {
            foreach (var card in AllCards()) {
                if (cardsBaseState.ActivatedCard() != card && !card.ObtainStats().activated) {
                    card.UpdateModifiers(cardsBaseState);
                }
            }

            Hand().UpdateActivable();
        }

        public RectTransform RootTransform() {
            return transform as RectTransform;
        }

        /// <summary>
        /// For the main control, this flags the reshuffle, tells the hand and records the garbage
        /// size as the total. An empty garbage clears the flags again and returns. Other controls
        /// move the cards without flags, animation or counter updates, so their draws are never
        /// queued.
        /// </summary>
        private void Reshuffle() {
            lock (this) {
                if (isMain) {
                    _reshuffling = true;
                    hand.Reshuffling(true);

                    var count = garbage.CardsCount();
                    _reshuffleTotal = count;
                    _reshuffleCount = 0;

                    if (count == 0) {
                        _reshuffling = false;
                        hand.Reshuffling(false);
                        return;
                    }
                }

                // Each pass picks a random remaining garbage card. The loop ends only once
                // CardManipulation subscribers have actually taken each moved card out of the
                // garbage.
                while (garbage.CardsCount() > 0) {
                    var random = garbage.Cards()[Random.Range(0, garbage.CardsCount())];
                    MoveCardToDeck(random.GetComponent<CardInstanceControl>(), null);
                }

                if (isMain && _reshuffling) {
                    StartCoroutine(Reshuffler());
                }

                // Counters are reset to deck 0 and garbage full, so the animations can count them
                // across one card at a time.
                if (isMain) {
                    Deck().SetVisibleCounter(0);
                    Garbage().SetVisibleCounter(_reshuffleTotal);
                    CardUpdateCounters?.Invoke();
                }
            }
        }

        /// <summary>
        /// Spawns one flying card each time more than 1/30 s has built up, at most one per frame,
        /// until _reshuffleTotal have started. Cards 1–7 fly for 10/60 s, cards 8–14 for 8/60 s and
        /// later cards for 6/60 s. For example, card 9 flies for about 0.133 s.
        /// </summary>
        private IEnumerator Reshuffler() {
            Debug.Log("reshuffler");
            const float reshuffleKeepAlive = 1f / 30f; // 1/30s
            var t = 0f;
            var count = 0;
            while (count < _reshuffleTotal) {
                if (t > reshuffleKeepAlive) {
                    t = 0f;
                    count++;
                    int spawnTime = 10;
                    if (count > 7) {
                        spawnTime -= 2;
                    }

                    if (count > 14) {
                        spawnTime -= 2;
                    }

                    StartCoroutine(ReshuffleAnimation(count, (1f / 60f) * spawnTime));
                }

                yield return null;
                t += Time.deltaTime;
            }
        }

        /// <summary>
        /// Moves a temporary copy of the prefab from the garbage to the deck while turning it from
        /// -10° to +10° around z. The garbage counter drops to total − count as it spawns.
        /// </summary>
        private IEnumerator ReshuffleAnimation(int count, float duration) {
            Debug.Log($"reshuffle animation {duration}");
            var reshuffleCard = Instantiate(reshufflePrefab, garbage.GameObject().transform);
            reshuffleCard.transform.localPosition = Vector3.zero;
            reshuffleCard.GetComponent<Canvas>().sortingLayerName = "UI";
            var t = 0f;

            var originPosition = garbage.GameObject().transform.position;
            var targetPosition = deck.GameObject().transform.position;
            var originRotation = new Vector3(0, 0, -10);
            var targetRotation = new Vector3(0, 0, 10);

            lock (this) {
                Garbage().SetVisibleCounter(_reshuffleTotal - count);
                CardUpdateCounters?.Invoke();
            }

            while (t <= duration) {
                var ratio = t / duration;
                reshuffleCard.transform.position = originPosition + ratio * (targetPosition - originPosition);
                reshuffleCard.transform.eulerAngles = originRotation + ratio * (targetRotation - originRotation);
                // Fades out over the second half of the flight; at ratio 0.75 the alpha is 1 −
                // 0.25 × 2 = 0.5.
                if (ratio > 0.5f) {
                    reshuffleCard.GetComponent<CanvasGroup>().alpha = 1 - (ratio - 0.5f) * 2;
                }

                yield return null;
                t += Time.deltaTime;
            }

            reshuffleCard.transform.position = targetPosition;
            Destroy(reshuffleCard);
            // Shows this card's spawn number as the deck counter once it lands.
            Deck().SetVisibleCounter(count);
            CardUpdateCounters?.Invoke();

            // The last animation to finish ends the reshuffle and replays the queued draws in
            // order through ProcessDrawCard. That skips EvtDrawCard's own empty-deck reshuffle.
            lock (this) {
                _reshuffleCount++;
                if (_reshuffleCount == _reshuffleTotal) {
                    _reshuffling = false;
                    hand.Reshuffling(false);

                    while (_drawQueue.Count > 0) {
                        var item = _drawQueue[0];
                        _drawQueue.RemoveAt(0);
                        ProcessDrawCard(item.Item1, item.Item2);
                    }
                }
            }
        }
    }
}
