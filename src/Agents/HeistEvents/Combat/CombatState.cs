/*
 * Holds the shared state of one combat encounter and drives its state machine through Fire
 * triggers. That state covers both rosters, the acting character and side, the finish and success
 * flags, and the selector widgets. Init must run before the rest: it builds the machine, queue
 * handler and CombatDirector, then resets cards, flags and side; the roster lists themselves are
 * created by OnEnable. Every selector uses the same Start, Finish and Clear calls: Start fires
 * OpenSelector, configures the selector and starts it with the caller's event, and Finish
 * completes it and leaves CardSelector only if the machine is still there. SetActivatedCard keeps
 * at most one activated card and switches hand, player and bottom panel interaction around it.
 */
using System.Collections.Generic;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using Animation;
using CALRIVAN.Interaction;
using UnityEngine;
using Agents.Common;
using CALRIVAN.Interaction.DeckCardSelector;
using UnityEngine.Serialization;
using DeckCardSelector = CALRIVAN.Interaction.DeckCardSelector.DeckCardSelector;
using PlayerSelector = CALRIVAN.Interaction.PlayerSelector;

namespace Agents.HeistEvents.Combat
{
    public class CombatState : CardsBaseState
    {
        public bool gameStarted = false;
        public bool gameFinished = false;
        /// <summary>
        /// Set only by CheckGameOver: true when the game finished with every enemy dead and at
        /// least one human still alive.
        /// </summary>
        public bool encounterSuccess = false;

        public List<CombatPlayerControl> humanCharacters;
        public List<CombatPlayerControl> enemyCharacters;

        /// <summary>
        /// Always set together with currentCombatPlayerControl and currentPlayerIndex by
        /// SetCurrentPlayer; it is the GameObject of that control, or null.
        /// </summary>
        public GameObject currentPlayer;
        public CombatPlayerControl currentCombatPlayerControl;
        public int currentPlayerIndex;

        /// <summary>
        /// Read and written only through the two SelectedPlayer overloads in this class.
        /// </summary>
        public CombatPlayerControl _selectedPlayer;

        public CombatControl combatControl;
        public PlayerSelector PlayerSelector;
        public HandCardSelector HandCardSelector;
        public CardTypeSelector CardTypeSelector;
        public DeckCardSelector DeckCardSelector;
        public APCostSelector APCostSelector;
        public HPCostSelector HPCostSelector;
        public CombatDirector CombatDirector;
        
        public List<CombatEffect> combatEffects;

        /// <summary>
        /// The attribute lets Unity load values that were serialized under the field name
        /// combatAnimations into this list.
        /// </summary>
        [FormerlySerializedAs("combatAnimations")]
        public List<UnityEngine.Playables.PlayableDirector> arenaAnimations;

        public delegate void PlayerChangedEvent(
            CombatPlayerControl previousCombatPlayer,
            CombatPlayerControl currentCombatPlayer
        );

        /// <summary>
        /// Private, so listeners attach only through PlayerChangedSubscribe and
        /// PlayerChangedUnsubscribe, and the event fires only through OnPlayerChanged.
        /// </summary>
        private event PlayerChangedEvent PlayerChanged;

        protected override ICardsScreenControl CardsScreenControl()
        {
            // combatControl is assigned in Init, so this returns null until Init has run.
            return combatControl;
        }

        public void Init(CombatControl control)
        {
            // The machine is built first so that the later State and Fire calls have a machine to
            // act on.
            InitMachine();
            combatControl = control;
            // Created after combatControl is assigned, because the handler is constructed with
            // that control.
            _queueHandler = new CALRIVAN.Queue.QueueHandler(combatControl, this);

            // Looks up a child transform named "Animations" under this object and passes it to the
            // director.
            CombatDirector = new CombatDirector(this, transform.Find("Animations"));
            combatEffects = new List<CombatEffect>();
            // Clears the lists that OnEnable created, so each Init starts with empty rosters.
            humanCharacters.Clear();
            enemyCharacters.Clear();
            _selectedCard = null;
            _activatedCard = null;
            _activableCard = true;
            currentPlayerIndex = 0;
            gameStarted = false;
            gameFinished = false;
            encounterSuccess = false;
            side = Side.Player;
            currentPlayer = null;
        }

        private void OnEnable()
        {
            // Each enable replaces both rosters with new empty lists, dropping any characters
            // registered earlier.
            humanCharacters = new List<CombatPlayerControl>();
            enemyCharacters = new List<CombatPlayerControl>();
        }

        /// <summary>
        /// Example: humans [alive], enemies [dead, dead] gives finished and success; all characters
        /// dead on both sides gives finished but no success. An empty roster counts as all dead, so
        /// an encounter with no enemies finishes at once.
        /// </summary>
        public override bool CheckGameOver()
        {
            bool enemyDead = IsEnemyDead();
            bool humanDead = IsHumanDead();
            gameFinished = enemyDead || humanDead;
            encounterSuccess = gameFinished && enemyDead && !humanDead;

            return gameFinished;
        }

        /// <summary>
        /// Both accessors depend on SetCurrentPlayer having set a non-null
        /// currentCombatPlayerControl.
        /// </summary>
        public override ICardsControl CurrentPlayersCardsControl()
        {
            return currentCombatPlayerControl.combatCardsControl;
        }

        public override PlayerStatsModel CurrentPlayersStats()
        {
            return currentCombatPlayerControl.Model;
        }

        public override void SelectedCard(CardInstanceControl card)
        {
            _selectedCard = card;

            // The activate and inspect buttons are enabled only when a card is given, the machine
            // is in TurnControl and the player side is acting; any other case disables them, so
            // passing null both clears the card and greys them out.
            var enabled = (card != null && CurrentState() == State.TurnControl && CurrentSideIsPlayer());
            var bar = MainGamepadBarState();
            bar.ById("card_activate").SetEnabled(enabled);
            bar.ById("common_inspect_card").SetEnabled(enabled);
        }

        public override void SetActivatedCard(CardInstanceControl card = null, Callback callback = null)
        {
            // Deactivates the previous card first: its flag, the table, the owning player and the
            // queue object. If the machine was in CardQueue, it also leaves that state.
            if (_activatedCard != null)
            {
                _activatedCard.EvtSetActivated(false);
                // The table is told to show usage only for a card whose current target is the
                // hand.
                var showUsage = _activatedCard.ObtainStats().currentTarget ==
                                ICardsControl.CardTarget.Hand;
                combatControl.combatTableControl.CardDeactivated(_activatedCard,
                    showUsage);
                currentCombatPlayerControl.CardDeactivated(_activatedCard);
                
                QueueObjectInit(null);
                
                if (CurrentState() == State.CardQueue)
                {
                    Fire(Trigger.ExitQueue);
                }
            }

            // Passing the card that is already active, or null, leaves no card active, so a second
            // call with the same card toggles it off. The card test uses Unity object truthiness,
            // so a destroyed card counts as none.
            _activatedCard = card && card != _activatedCard ? card : null;

            if (_activatedCard != null)
            {
                _activatedCard.EvtSetActivated(true);

                // While a card is active, the hand, players and bottom panel stop taking input.
                _interactionState.Hand = false;
                _interactionState.Players = false;
                _interactionState.BottomPanel = false;

                QueueObjectInit(card);

                combatControl.combatTableControl.CardActivated(_activatedCard,
                    new Callback(() =>
                    {
                        // Runs after the table's activation completes. If another call has changed
                        // or cleared the activated card by then, this stale completion does
                        // nothing, so neither the callback nor the player's CardActivated runs for
                        // an outdated card.
                        if (_activatedCard != card) return;
                        callback?.Invoke();

                        currentCombatPlayerControl.CardActivated(card);
                    })
                );
            }
            else
            {
                // With no card active, the hand takes input again, players take input only on the
                // player side, and the callback runs at once instead of waiting for the table.
                _interactionState.Hand = true;
                _interactionState.Players = CurrentSideIsPlayer();
                callback?.Invoke();
            }
        }


        public void StartHandCardSelector(ISelector.SelectionEvent selectionEvent,
            HandCardSelector.SelectionSetup config)
        {
            // Each Start method fires OpenSelector before it configures and starts the selector.
            Fire(Trigger.OpenSelector);
            HandCardSelector.SetSelection(config);
            HandCardSelector.StartSelection(selectionEvent);
        }

        /// <summary>
        /// Passing triggerExit as false finishes the selection but leaves the machine in
        /// CardSelector, so the caller decides when to leave it.
        /// </summary>
        public void FinishHandCardSelector(ISelector.SelectionEvent selectionEvent,
            bool triggerExit = true)
        {
            HandCardSelector.FinishSelection(selectionEvent);
            // ExitSelector fires only while the machine is still in CardSelector, so a finish
            // after the state has already moved on fires no trigger.
            if (triggerExit && CurrentState() == State.CardSelector)
            {
                Fire(Trigger.ExitSelector);
            }
        }

        public void ClearHandCardSelector()
        {
            // Clear is separate from Finish: it resets the widget and fires no trigger.
            HandCardSelector.Clear();
        }

        public void StartPlayerSelector(
            ISelector.SelectionEvent selectionEvent,
            PlayerSelector.SelectionSetup config
        )
        {
            Fire(Trigger.OpenSelector);
            PlayerSelector.SetSelection(config);
            PlayerSelector.StartSelection(selectionEvent);
        }

        public void FinishPlayerSelector(ISelector.SelectionEvent selectionEvent)
        {
            PlayerSelector.FinishSelection(selectionEvent);
            if (CurrentState() == State.CardSelector)
            {
                Fire(Trigger.ExitSelector);
            }
        }

        public void ClearPlayerSelector()
        {
            PlayerSelector.Clear();
        }


        public void StartDeckCardSelector(
            ISelector.SelectionEvent selectionEvent,
            DeckCardSelector.SelectionSetup setup
        )
        {
            Fire(Trigger.OpenSelector);
            DeckCardSelector.SetSelection(setup);
            DeckCardSelector.StartSelection(selectionEvent);
        }

        public void FinishDeckCardSelector(ISelector.SelectionEvent selectionEvent)
        {
            DeckCardSelector.FinishSelection(selectionEvent);
            if (CurrentState() == State.CardSelector)
            {
                Fire(Trigger.ExitSelector);
            }
        }

        public void ClearDeckCardSelector()
        {
            DeckCardSelector.Clear();
        }


        public void StartCardTypeSelector(
            ISelector.SelectionEvent selectionEvent,
            CardInstanceStats.CardType[] types
        )
        {
            Fire(Trigger.OpenSelector);
            CardTypeSelector.SetSelection(types);
            CardTypeSelector.StartSelection(selectionEvent);
        }

        public void FinishCardTypeSelector(ISelector.SelectionEvent selectionEvent)
        {
            CardTypeSelector.FinishSelection(selectionEvent);
            if (CurrentState() == State.CardSelector)
            {
                Fire(Trigger.ExitSelector);
            }
        }

        public void ClearCardTypeSelector()
        {
            CardTypeSelector.Clear();
        }
        
        
        public void StartHPCostSelector(
            ISelector.SelectionEvent selectionEvent,
            int currentMaxValue,
            bool automatic
        )
        {
            Fire(Trigger.OpenSelector);
            // currentMaxValue and automatic are passed unchanged to the widget; the AP cost
            // selector below follows the same pattern.
            HPCostSelector.SetSelection(currentMaxValue, automatic);
            HPCostSelector.StartSelection(selectionEvent);
        }

        public void FinishHPCostSelector(ISelector.SelectionEvent selectionEvent)
        {
            HPCostSelector.FinishSelection(selectionEvent);
            if (CurrentState() == State.CardSelector)
            {
                Fire(Trigger.ExitSelector);
            }
        }

        public void ClearHPCostSelector()
        {
            HPCostSelector.Clear();
        }
        
        
        public void StartAPCostSelector(
            ISelector.SelectionEvent selectionEvent,
            int currentMaxValue,
            bool automatic
        )
        {
            Fire(Trigger.OpenSelector);
            APCostSelector.SetSelection(currentMaxValue, automatic);
            APCostSelector.StartSelection(selectionEvent);
        }

        public void FinishAPCostSelector(ISelector.SelectionEvent selectionEvent)
        {
            APCostSelector.FinishSelection(selectionEvent);
            if (CurrentState() == State.CardSelector)
            {
                Fire(Trigger.ExitSelector);
            }
        }

        public void ClearAPCostSelector()
        {
            APCostSelector.Clear();
        }


        public bool IsHumanDead()
        {
            // Returns false at the first living human. An empty list returns true, and every entry
            // must carry a CombatPlayerStats component.
            foreach (var human in humanCharacters)
            {
                if (human.GetComponent<CombatPlayerStats>().Alive)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsEnemyDead()
        {
            // Works the same way as IsHumanDead: one living enemy gives false, and an empty list
            // gives true.
            foreach (var enemy in enemyCharacters)
            {
                if (enemy.GetComponent<CombatPlayerStats>().Alive)
                {
                    return false;
                }
            }

            return true;
        }

        public void SetCurrentPlayer(
            CombatPlayerControl combatPlayerControl,
            Side playerSide,
            int playerIndex
        )
        {
            // Null is accepted and clears the current player. This does not raise PlayerChanged;
            // callers do that through OnPlayerChanged.
            currentPlayer = combatPlayerControl?.gameObject;
            currentCombatPlayerControl = combatPlayerControl;
            side = playerSide;
            currentPlayerIndex = playerIndex;
        }

        public void PlayerChangedSubscribe(PlayerChangedEvent listener)
        {
            PlayerChanged += listener;
        }

        public void PlayerChangedUnsubscribe(PlayerChangedEvent listener)
        {
            PlayerChanged -= listener;
        }

        public void OnPlayerChanged(
            CombatPlayerControl previousCombatPlayer,
            CombatPlayerControl currentCombatPlayer
        )
        {
            // Does nothing when no listener is subscribed.
            PlayerChanged?.Invoke(previousCombatPlayer, currentCombatPlayer);
        }

        public List<CombatPlayerControl> AllCharacters()
        {
            // Returns a new list with humans first, then enemies; changing it leaves the rosters
            // unchanged.
            List<CombatPlayerControl> chars = new List<CombatPlayerControl>();
            chars.AddRange(humanCharacters);
            chars.AddRange(enemyCharacters);
            return chars;
        }

        public void SelectedPlayer(CombatPlayerControl player)
        {
            _selectedPlayer = player;
        }

        public CombatPlayerControl SelectedPlayer()
        {
            return _selectedPlayer;
        }
    }
}
