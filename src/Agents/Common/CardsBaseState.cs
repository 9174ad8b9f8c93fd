/*
 * Defines the card contract each side's card set exposes and the abstract turn engine that drives
 * a card battle. CardsBaseState runs a Stateless state machine that moves from Init through
 * TurnInit, TurnControl, the CardSelector and CardQueue loop, and TurnEnd to GameOver. Each entry
 * hook resets per-turn data and then forwards to the screen control that a subclass supplies. The
 * nested Interaction object decides which input groups are enabled and raises an event on each
 * change. The queue helpers wrap a QueueHandler that the subclass must assign, and InitMachine
 * must run before Fire or CurrentState.
 */
using System.Collections.Generic;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using Animation;
using AlvoNia.Agents.Common.Cards;
using Logic.Turn;
using Stateless;
using Debug = UnityEngine.Debug;

namespace Agents.Common
{
    using CALRIVAN.Queue;

    /// <summary>
    /// Per-side card access: the zones, two update queues, turn hooks, zone move events with
    /// completion callbacks, and display flags. The static ids and priorities name cards that hook
    /// the insert and unequip queues. Within each list the priority numbers rise in the same order
    /// as the trailing notes, so hand_cannon (10) comes before old_faithful (11), then fletcher
    /// (12), then gauss_gun (13).
    /// </summary>
    public interface ICardsControl
    {
        public static readonly string InsertCardAdrenalineSurgeId = "adrenaline_surge";      //none
        public static readonly int InsertCardAdrenalineSurgePriority = 0;

        public static readonly string InsertCardHandCannonId = "hand_cannon";                //normal
        public static readonly int InsertCardHandCannonPriority = 10;
 
        public static readonly string InsertCardGaussGunId = "gauss_gun";                    //enemy
        public static readonly int InsertCardGaussGunPriority = 11;

        public static readonly string UnequipCardHandCannonId = "hand_cannon";               //normal
        public static readonly int UnequipCardHandCannonPriority = 10;
                                                                                
        public static readonly string UnequipCardOldFaithfulId = "old_faithful";             //after normal
        public static readonly int UnequipCardOldFaithfulPriority = 11;
        
        public static readonly string UnequipCardFletcherId = "fletcher";                    //after normal, after old faithful
        public static readonly int UnequipCardFletcherPriority = 12;
        
        public static readonly string UnequipCardGaussGunId = "gauss_gun";                   //enemy
        public static readonly int UnequipCardGaussGunPriority = 13;
        
        
        

        List<CardInstanceControl> AllCards();
        
        IHandControl Hand();
        
        IDeckControl Deck();
        
        IGarbageControl Garbage();
        
        IGraveControl Grave();
        
        IEquipmentControl Equipment();
        
        UpdateQueue<ICardsControl, CardInstanceControl> InsertCardQueue();
        
        UpdateQueue<ICardsControl, CardInstanceControl> UnequipCardQueue();

        void TurnInit();
        
        void CleanUpCards();
        
        void CardManipulationSubscribe(CardManipulationEvent listener);
        void CardManipulationUnsubscribe(CardManipulationEvent listener);
        void CardCountersUpdateSubscribe(CardCountersUpdateEvent listener);
        void CardCountersUpdateUnsubscribe(CardCountersUpdateEvent listener);
        
        void EvtDrawCard(CardInstanceControl card, Callback callback);
        void EvtMoveCardToGarbage(CardInstanceControl card, Callback callback);
        /// <summary>
        /// This is the only move that gives its callback a default of null, so callers may leave it
        /// out here; the other moves require an argument, even if it is null.
        /// </summary>
        void EvtMoveCardToGrave(CardInstanceControl card, Callback callback = null);
        void EvtMoveCardToHand(CardInstanceControl card, Callback callback);
        void EvtMoveCardToEquipment(CardInstanceControl card, Callback callback);
        void EvtMoveCardToDeck(CardInstanceControl card, Callback callback);
       
        List<CardInstanceControl> CardsPlayedThisTurn();
        
        bool IsMain();

        void SetMain(bool main);

        void SetCurrent(bool current);

        void SetDisplayed(bool current, bool animateSwitch, Callback callback);

        T PlayerStats<T>() where T : PlayerStatsModel;

        
        /// <summary>
        /// QueueRun calls this with the whole turn state, right after it records the last played
        /// card.
        /// </summary>
        void UpdateCardModifiers(CardsBaseState cardsBaseState);

        UnityEngine.RectTransform RootTransform();
        
        /// <summary>
        /// Any is -1, which keeps it outside the 0 to 5 range of concrete zones; None is 0, the
        /// enum's default value.
        /// </summary>
        public enum CardTarget
        {
            Any = -1,
            None = 0,
            Deck = 1,
            Hand = 2,
            Garbage = 3,
            Grave = 4,
            Equipment = 5,
        }
    }

    public abstract class CardsBaseState : CALRIVAN.Generics.Model
    {
        /// <summary>
        /// Nothing in this class changes these counters; they are kept by subclasses or callers.
        /// </summary>
        public int round;
        public int currentTurn;
        public int turnLimit;

        // stats change tracking on attack
        public int trackingDiscardedCards;
        public int trackingZeroCostCards;
        public int trackingDamage;
        public int trackingAPGain;
        
        
        /// <summary>
        /// Four input flags, with All acting as a master switch. Hand, Players and BottomPanel each
        /// read true only when both their own flag and All are set, so clearing All disables
        /// everything without losing the other stored values. Every setter logs and raises the
        /// change event even when the value does not change.
        /// </summary>
        public class Interaction
        {
            private bool _all;
            private bool _hand;
            private bool _players;
            private bool _bottomPanel;

            public delegate void OnInteractionChangeDelegate(Interaction stats);

            private event OnInteractionChangeDelegate OnStatsChange;

            //all overrides & buttons: share hands, turn + card skill, deck, garbage, grave, exit, main action input, skip
            public bool All
            {
                get
                {
                    return _all;
                }

                set
                {
                    var _oldValue = _all;
                    _all = value;
                    Debug.Log($"Interaction state change / All / {_oldValue} -> {_all}");

                    InvokeStatsChange();
                }
            }
            
            //separate hand interactions: click, pickup, peek & side bar
            public bool Hand
            {
                get
                {
                    // Example: with _hand true and _all false this returns false; setting All back
                    // to true makes it true again without touching _hand.
                    return _hand && _all;
                }

                set
                {
                    var _oldValue = _hand;
                    _hand = value;
                    Debug.Log($"Interaction state change / Hand / {_oldValue} -> {_hand}");

                    InvokeStatsChange();
                }
            }

            //separate enemy/player interactions (meditate, switch/atk from enemy hand, overrides): click, peek
            public bool Players
            {
                get
                {
                    return _players && _all;
                }

                set
                {
                    var _oldValue = _players;
                    _players = value;
                    Debug.Log($"Interaction state change / Players / {_oldValue} -> {_players}");

                    InvokeStatsChange();
                }
            }

            //separate bottom panel interactions (discard)
            public bool BottomPanel
            {
                get
                {
                    return _bottomPanel && _all;
                }

                set
                {
                    var _oldValue = _bottomPanel;
                    _bottomPanel = value;
                    Debug.Log($"Interaction state change / BottomPanel / {_oldValue} -> {_bottomPanel}");

                    InvokeStatsChange();
                }
            }

            /// <summary>
            /// Writes all four fields directly and raises the event once, where the four property
            /// setters would raise it four times. The optional flags default to off, so
            /// SetState(true) opens only the All group while Hand, Players and BottomPanel still
            /// read false.
            /// </summary>
            public void SetState(bool all, bool hand = false, bool bottomPanel = false, bool players = false)
            {
                _all = all;
                _hand = hand;
                _bottomPanel = bottomPanel;
                _players = players;
                
                Debug.Log($"Interaction state change / all - {all} / hand - {hand} / bottom panel - {bottomPanel} / players - {players} ");

                InvokeStatsChange();
            }

            protected void InvokeStatsChange()
            {
                OnStatsChange?.Invoke(this);
            }

            /// <summary>
            /// Subscribers receive the Interaction object itself, so they read the gated getters
            /// rather than learning which field changed.
            /// </summary>
            public void SubscribeStatsChange(OnInteractionChangeDelegate del)
            {
                OnStatsChange += del;
            }

            public void UnsubscribeStatsChange(OnInteractionChangeDelegate del)
            {
                OnStatsChange -= del;
            }
        }

        /// <summary>
        /// Built by InitMachine and null until then, so calling Fire or CurrentState first throws.
        /// </summary>
        private Stateless.StateMachine<State, Trigger> _machine;
        /// <summary>
        /// This field has no initializer here, yet the queue helpers and ResetInteractionState
        /// dereference it, so a subclass must assign it before the machine reaches TurnControl.
        /// </summary>
        protected QueueHandler _queueHandler;
        protected Interaction _interactionState = new Interaction();
        protected Side side;
        protected bool _activableCard = false;
        protected CardInstanceControl _selectedCard;
        protected CardInstanceControl _activatedCard;
        
        protected abstract ICardsScreenControl CardsScreenControl();

        public abstract bool CheckGameOver();

        public abstract ICardsControl CurrentPlayersCardsControl();
        public abstract PlayerStatsModel CurrentPlayersStats();
        public abstract void SelectedCard(CardInstanceControl card);

        public abstract void SetActivatedCard(CardInstanceControl card, Animation.Callback callback);

        /// <summary>
        /// A turn goes StartTurn into TurnInit, then InitializeControl into TurnControl (or
        /// SkipTurn straight to TurnEnd), then EndTurn into TurnEnd. From TurnEnd, StartTurn begins
        /// the next turn and Exit ends the game. Playing a card loops OpenSelector to CardSelector,
        /// ExitSelector to CardQueue and ExitQueue back to TurnControl. The selector can also back
        /// out with ExitSelectorToTurn, or end the turn. GameOver permits no triggers.
        /// </summary>
        public void InitMachine()
        {
            _machine = new StateMachine<CardsBaseState.State, CardsBaseState.Trigger>(State.Init);

            _machine.Configure(State.Init)
                .Permit(Trigger.StartTurn, State.TurnInit);

            _machine.Configure(State.TurnInit)
                .OnEntry(OnLoopTurnInit)
                .Permit(Trigger.InitializeControl, State.TurnControl)
                .Permit(Trigger.SkipTurn, State.TurnEnd)
                .Permit(Trigger.Exit, State.GameOver);

            // Leaving TurnControl for the selector runs the exit hook, and coming back reruns
            // OnLoopTurnControl, so interaction is recomputed after every card.
            _machine.Configure(State.TurnControl)
                .OnEntry(OnLoopTurnControl)
                .OnExit(OnLoopTurnControlExit)
                .Permit(Trigger.OpenSelector, State.CardSelector)
                .Permit(Trigger.Exit, State.GameOver)
                .Permit(Trigger.EndTurn, State.TurnEnd);

            _machine.Configure(State.CardSelector)
                .OnEntry(OnLoopCardSelector)
                .Permit(Trigger.ExitSelector, State.CardQueue)
                .Permit(Trigger.ExitSelectorToTurn, State.TurnControl)
                .Permit(Trigger.EndTurn, State.TurnEnd);

            // CardQueue has no EndTurn or Exit permit; it must return to TurnControl, or reopen
            // the selector, before the turn can end.
            _machine.Configure(State.CardQueue)
                .OnEntry(OnLoopCardQueue)
                .Permit(Trigger.OpenSelector, State.CardSelector)
                .Permit(Trigger.ExitQueue, State.TurnControl);

            _machine.Configure(State.TurnEnd)
                .OnEntry(OnLoopTurnEnd)
                .Permit(Trigger.Exit, State.GameOver)
                .Permit(Trigger.StartTurn, State.TurnInit);

            _machine.Configure(State.GameOver)
                .OnEntry(OnGameOver);
        }

        /// <summary>
        /// In Stateless, firing a trigger that the current state does not permit throws
        /// InvalidOperationException; the trigger is not silently ignored.
        /// </summary>
        public void Fire(Trigger trigger)
        {
            _machine.Fire(trigger);
        }

        public State CurrentState()
        {
            return _machine.State;
        }

        /// <summary>
        /// Clears the four attack trackers and locks every interaction group before the screen
        /// prepares the turn. No input is accepted until TurnControl entry calls
        /// ResetInteractionState.
        /// </summary>
        public virtual void OnLoopTurnInit()
        {
            Debug.Log("On Loop Turn Init");
            trackingDiscardedCards = 0;
            trackingZeroCostCards = 0;
            trackingDamage = 0;
            trackingAPGain = 0;
            GetInteractionState().SetState(false, false, false, false);
            CardsScreenControl().OnTurnInit();
        }

        public virtual void OnLoopTurnControl()
        {
            Debug.Log("On Loop Turn Control");
            
            ResetInteractionState();
            CardsScreenControl().OnTurnControl();
        }

        public virtual void OnLoopTurnControlExit()
        {
            Debug.Log("On Loop Turn Exit");
            
            CardsScreenControl().OnTurnControlExit();
        }

        public virtual void OnLoopCardSelector()
        {
            Debug.Log("On Loop Card Selector");
            
            CardsScreenControl().OnCardSelector();
        }

        public virtual void OnLoopCardQueue()
        {
            Debug.Log("On Loop Card Queue");
            
            CardsScreenControl().OnCardQueue();
        }

        /// <summary>
        /// Locks input and clears the activated card before checking for game over. On game over it
        /// fires Exit from inside this entry hook, so the screen's OnTurnEnd is skipped and
        /// OnGameOver runs instead.
        /// </summary>
        public virtual void OnLoopTurnEnd()
        {
            GetInteractionState().SetState(false, false, false, false);
            SetActivatedCard(null, null);

            if (CheckGameOver())
            {
                _machine.Fire(Trigger.Exit);
            }
            else
            {
                CardsScreenControl().OnTurnEnd();
            }
        }

        public virtual void OnGameOver()
        {
            Debug.Log("On Game Over");
            
            CardsScreenControl().OnGameOver();
        }

        public QueueHandler QueueHandler()
        {
            return _queueHandler;
        }

        public void QueueItemCompleted()
        {
            _queueHandler.ItemCompleted();
        }

        public void QueueItemSkipTo(string nextItemName)
        {
            _queueHandler.SkipTo(nextItemName);
        }
        
        public void QueueObjectInit(CardInstanceControl card)
        {
            _queueHandler.SetQueueObject(card);
        }

        public void QueueStart()
        {
            _queueHandler.StartQueue();
        }

        public bool QueueStarted()
        {
            return _queueHandler.initialSelectorStarted;
        }

        public CardInstanceControl QueueObject()
        {
            return _queueHandler.queueCard;
        }

        public bool IsQueueLocked()
        {
            return _queueHandler.queueLock;
        }

        public void SetQueueLock(bool locked)
        {
            _queueHandler.queueLock = locked;
        }

        /// <summary>
        /// True only once the handler holds a queued card and its initial selector is not yet
        /// marked completed; with no queued card the result is false whatever the flag says.
        /// </summary>
        public bool QueueWaitingForInitialTarget()
        {
            return _queueHandler.queueCard != null && !_queueHandler.initialSelectorCompleted;
        }
        
        /// <summary>
        /// The queued card is recorded as the current player's last played card first, so it is
        /// already set when UpdateCardModifiers runs with this state.
        /// </summary>
        public void QueueRun()
        {
            CurrentPlayersStats().LastPlayedCard = _queueHandler.queueCard;
            CurrentPlayersCardsControl().UpdateCardModifiers(this);
        }

        public bool CurrentSideIsPlayer()
        {
            return CurrentSide() == Side.Player;
        }

        public Side CurrentSide()
        {
            return side;
        }

        public Interaction GetInteractionState()
        {
            return _interactionState;
        }

        /// <summary>
        /// Enables the groups only on the player's side, and the bottom panel also requires that no
        /// queue is active. Example: player side with queueActive true gives All, Hand and Players
        /// on and BottomPanel off; enemy side turns everything off.
        /// </summary>
        public void ResetInteractionState()
        {
            var state = CurrentSideIsPlayer();
            _interactionState.SetState(state, state, state && (!_queueHandler.queueActive), state);
        }

        public CardInstanceControl SelectedCard()
        {
            return _selectedCard;
        }

        public AlvoNia.GamepadLayout.GamepadBarState MainGamepadBarState()
        {
            return CardsScreenControl().MainGamepadBarState();
        }

        public CardInstanceControl ActivatedCard()
        {
            return _activatedCard;
        }

        public bool ActivableCard()
        {
            return _activableCard;
        }

        public void ActivableCard(bool allowedToActivate)
        {
            _activableCard = allowedToActivate;
        }

        public enum Side
        {
            Player,
            Enemy,
        }

        /// <summary>
        /// The explicit values start at 1, so default(State), which is 0, matches no named state.
        /// </summary>
        public enum State
        {
            Init = 1,
            TurnInit = 2,
            TurnControl = 3,
            CardSelector = 4,
            CardQueue = 5,
            TurnEnd = 6,
            GameOver = 7,
        }

        public enum Trigger
        {
            StartTurn = 1,
            InitializeControl = 2,
            OpenSelector = 3,
            ExitSelector = 4,
            ExitSelectorToTurn = 5,
            ExitQueue = 6,
            EndTurn = 7,
            Exit = 8,
            SkipTurn = 9,
        }
    }
}
