/*
 * Runs the card table for a turn-based match. It hooks up input actions while the screen is
 * resumed. It tracks which player's zone group is current, meaning it receives actions, and which
 * is displayed, meaning its counts appear in the view. When a player reports a manipulation, it
 * moves the card between hand, deck, garbage, grave and equipment. The turn hooks lock card
 * interactivity in OnTurnInit and OnTurnEnd and open it in OnTurnControl according to the
 * interaction state. Interaction-state changes and card selection events feed back into button and
 * card interactivity. Subclasses supply button handlers, card submit and inspect behaviour, and
 * player-change handling.
 */
using System.Linq;
using Agents.Common.Cards;
using CALRIVAN;
using AlvoNia;
using Agents.Common.Cards.CardInstance;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using static UnityEngine.InputSystem.InputAction;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.Common
{
    public abstract class TableManipulatorControl<TScreen, TScreenModel, TModel, TView, TPlayerControl, TPlayerStatsModel, THand, TGarbage, TDeck>
        : CALRIVAN.Generics.ChildControl<TScreen, TScreenModel, TModel, TView> 
            where TScreen : ScreenControl      
            where TModel : Model         
            where TView : View, ITableManipulatorView<TPlayerStatsModel>
            where TScreenModel : CardsBaseState
            where TPlayerControl : ICardsPlayerControl
            where TPlayerStatsModel : PlayerStatsModel
            where THand : IHandControl
            where TGarbage : IGarbageControl
            where TDeck : IDeckControl
    {
        /// <summary>
        /// Anchors come in pairs, one for the main side and one for the enemy side. SetPositions
        /// picks the set. The grave reuses the garbage anchors and the equipment reuses the deck
        /// anchors.
        /// </summary>
        public Transform deckPositionMain;
        public Transform deckPositionEnemy;

        public Transform garbagePositionMain;
        public Transform garbagePositionEnemy;

        public Transform handPositionMain;
        public Transform handPositionEnemy;

        public Transform handActivationPositionMain;
        public Transform handActivationPositionEnemy;
        
        public Vector3 handActivationScaleMain;
        public Vector3 handActivationScaleEnemy;
        
        /// <summary>
        /// The current player and zone group are the side whose cards are acted on. The displayed
        /// pair, held separately, is the side whose deck and garbage counts the view shows.
        /// </summary>
        public TPlayerControl currentPlayerControl;

        public TPlayerControl mainPlayerControl;
        
        public ICardsControl currentCardsControl;

        public TPlayerControl displayedPlayerControl;
        public ICardsControl displayedCardsControl;


        public Button endTurnBtn;
        public Animator endTurnAnimator;
        /// <summary>
        /// Hinted pulses the end turn button when the player has no activable card left in hand.
        /// </summary>
        static readonly int Hinted = Animator.StringToHash("Hinted");

        #region Buttons

        public abstract void EndTurnClicked();

        public abstract void DeckClicked();

        public abstract void GarbageClicked();

        #endregion

        public Button garbageBtn;
        public Button deckBtn;

        public abstract void CurrentPlayerChanged(TPlayerControl previousPlayer, TPlayerControl currentPlayer);

        protected abstract void PlayerStatsChanged(PlayerStatsModel stats);

        public RectTransform cardsTransform;
        
        public abstract void OnCardSubmit(CardInstanceControl card, BaseEventData pointerEventData);
        public abstract void OnCardInspect(CardInstanceControl card);
        public abstract void OnInspect(InputAction.CallbackContext callbackContext);

        /// <summary>
        /// Created on the first enemy turn and reused afterwards. It is pushed onto the gamepad
        /// layout during enemy turns and removed on player turns.
        /// </summary>
        private GamepadLayout.GamepadBarState _enemyBarState;

        protected override void Init()
        {
            base.Init();
            // Subscribed once here and released only in OnDestroy, so interaction changes still
            // reach this control while the screen is paused.
            RootModel.GetInteractionState().SubscribeStatsChange(OnInteractionChange);
        }

        public override void OnResume(ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);
            
            // Every handler added here is removed in OnPause. Keeping the two lists matched stops
            // handlers from stacking up on each resume. The Cards action map is enabled here and
            // disabled last in OnPause.
            InputActions().FindAction("UI/Cancel").performed += OnCancel;
            InputActions().FindAction("UI/Inspect").performed += OnInspect;
            InputActions().FindAction("UI/Inspect").Enable();
            InputActions().FindAction("UI/RightClick").performed += OnRightClick;
            InputActions().FindActionMap("Cards").Enable();
            InputActions().FindAction("Cards/EndTurn").performed += OnEndTurnAction;
            InputActions().FindAction("Cards/GarbageInspect").performed += OnGarbageInspectAction;
            InputActions().FindAction("Cards/DeckInspect").performed += OnDeckInspectAction;
        }

        public override void OnPause()
        {
            base.OnPause();
            InputActions().FindAction("UI/Cancel").performed -= OnCancel;
            InputActions().FindAction("UI/Inspect").performed -= OnInspect;
            InputActions().FindAction("UI/Inspect").Disable();
            InputActions().FindAction("UI/RightClick").performed -= OnRightClick;
            InputActions().FindAction("Cards/EndTurn").performed -= OnEndTurnAction;
            InputActions().FindAction("Cards/GarbageInspect").performed -= OnGarbageInspectAction;
            InputActions().FindAction("Cards/DeckInspect").performed -= OnDeckInspectAction;
            InputActions().FindActionMap("Cards").Disable();
        }

        void OnDestroy()
        {
            RootModel.GetInteractionState().UnsubscribeStatsChange(OnInteractionChange);
        }

        public virtual void OnTurnInit(Animation.Callback callback)
        {
            // All hand cards, activated ones included, are locked, and hand navigation is turned
            // off while the turn-start animation plays.
            SetCurrentCardsInteractable(false, false);

            bool currentTurn = RootModel.CurrentSideIsPlayer();

            endTurnAnimator.SetBool(Hinted, false);
            endTurnAnimator.SetTrigger(currentTurn ? "Normal" : "EnemyTurn");

                
            // On an enemy turn the bar state is added at most once, since the Contains check stops
            // duplicates across enemy turns in a row. On the player's turn it is removed, but only
            // if it was ever created.
            if (currentTurn == false)
            {
                _enemyBarState ??= new GamepadLayout.GamepadBarState();
                if (RootControl.gamepadLayout.states.Contains(_enemyBarState) == false)
                    RootControl.gamepadLayout.AddState(_enemyBarState);
            }
            else if (_enemyBarState != null)
            {
                RootControl.gamepadLayout.RemoveState(_enemyBarState);
            };
            
            // The callback goes to the view, which decides when the turn-start animation is over.
            View.AnimateTurnInit(callback, RootModel);
        }

        public virtual void OnTurnControl()
        {
            // Activated cards stay locked here. Other hand cards follow the All interaction flag,
            // and hand navigation follows it too.
            SetCurrentCardsInteractable(RootModel.GetInteractionState().All, false);

            UpdateHandActivable();

            // Focus is reset only for gamepad users on a resumed screen, so a paused screen or
            // mouse play keeps its current selection.
            if (RootControl.state == ScreenControl.State.Resumed && MainControl.IsGamepadOn())
            {
                RootControl.SetSelected(RootControl.GetInitSelection());
            }

            // For example, on the player's turn with no activable card in hand the end turn button
            // is hinted. On an enemy turn it never is.
            endTurnAnimator.SetBool(Hinted, RootModel.CurrentSideIsPlayer() && !AnyPlayableCards());
        }
        
        public void OnTurnEnd()
        {
            endTurnAnimator.SetBool(Hinted, false);
            SetCurrentCardsInteractable(false, false);
        }

        public void EndTurn(Animation.Callback callback)
        {
            View.AnimateTurnEnd(callback, RootModel);
        }

        /// <summary>
        /// The shortcut actions send a UI submit event to their buttons, so they go through the
        /// same Button submit handling as a press on the button.
        /// </summary>
        private void OnEndTurnAction(CallbackContext obj)
        {
            ExecuteEvents.Execute(endTurnBtn.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }

        private void OnGarbageInspectAction(CallbackContext obj)
        {
            ExecuteEvents.Execute(garbageBtn.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }

        private void OnDeckInspectAction(CallbackContext obj)
        {
            ExecuteEvents.Execute(deckBtn.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }

        public virtual void InitTableControlForPlayer(ICardsPlayerControl playerControl)
        {
            // The player's manipulation events now run CardsManipulated, which moves cards between
            // that player's zones.
            playerControl.CardManipulationSubscribe(CardsManipulated);
        }

        /// <summary>
        /// The old group is cleared before the new one is positioned and flagged. Passing null
        /// fails in SetPositions.
        /// </summary>
        protected void SetCurrentCardsControl(ICardsControl newCardsControl)
        {
            currentCardsControl?.SetCurrent(false);
            currentCardsControl = newCardsControl;
            SetPositions(currentCardsControl);
            currentCardsControl.SetCurrent(true);
        }
        protected void SetDisplayedCardsControl(ICardsControl newDisplayedCardsControl)
        {
            // Setting the same group again does nothing, so its handlers are not subscribed twice.
            if (displayedCardsControl == newDisplayedCardsControl) return;
            var oldDisplayedControl = displayedCardsControl;
            displayedCardsControl = newDisplayedCardsControl;
            // With no previous group, the new group subscribes and is shown at once. Otherwise the
            // old group unsubscribes and hides first, and the new group is subscribed and shown
            // only in the hide callback, so the counters are never fed by both groups.
            if (oldDisplayedControl == null)
            {
                displayedCardsControl.CardManipulationSubscribe(DisplayedCardsManipulated);
                displayedCardsControl.CardCountersUpdateSubscribe(DisplayedCardsCountersUpdated);
                displayedCardsControl.SetDisplayed(true, true, null);
            }
            else
            {
                oldDisplayedControl.CardManipulationUnsubscribe(DisplayedCardsManipulated);
                oldDisplayedControl.CardCountersUpdateUnsubscribe(DisplayedCardsCountersUpdated);
                oldDisplayedControl.SetDisplayed(false, true, new Animation.Callback(() =>
                {
                    displayedCardsControl.CardManipulationSubscribe(DisplayedCardsManipulated);
                    displayedCardsControl.CardCountersUpdateSubscribe(DisplayedCardsCountersUpdated);
                    displayedCardsControl.SetDisplayed(true, true, null);
                }));
            }
        }

        /// <summary>
        /// The zones that get moved belong to currentCardsControl; the argument only chooses main
        /// or enemy anchors. For that reason SetCurrentCardsControl assigns the field before
        /// calling this.
        /// </summary>
        public void SetPositions(ICardsControl cardsControl)
        {
            if (cardsControl.IsMain())
            {
                currentCardsControl.Hand().SetPosition(handPositionMain);
                currentCardsControl.Hand().SetActivationPointPosition(handActivationPositionMain);
                currentCardsControl.Hand().SetActivationPointScale(handActivationScaleMain);
                currentCardsControl.Garbage().SetPosition(garbagePositionMain);
                currentCardsControl.Grave().SetPosition(garbagePositionMain);
                currentCardsControl.Deck().SetPosition(deckPositionMain);
                currentCardsControl.Equipment().SetPosition(deckPositionMain);
            }
            else
            {
                currentCardsControl.Hand().SetPosition(handPositionEnemy);
                currentCardsControl.Hand().SetActivationPointPosition(handActivationPositionEnemy);
                currentCardsControl.Hand().SetActivationPointScale(handActivationScaleEnemy);
                currentCardsControl.Garbage().SetPosition(garbagePositionEnemy);
                currentCardsControl.Grave().SetPosition(garbagePositionEnemy);
                currentCardsControl.Deck().SetPosition(deckPositionEnemy);
                currentCardsControl.Equipment().SetPosition(deckPositionEnemy);
            }
        }

        public void UpdateHandActivable()
        {
            currentCardsControl.Hand().UpdateActivable();
        }

        private void DisplayedCardsManipulated(
            ICardsControl cardsControl,
            CardInstanceControl card,
            ICardsControl.CardTarget from,
            ICardsControl.CardTarget to,
            Animation.Callback callback
        )
        {
            // Any card move in the displayed group refreshes the deck and garbage counters. The
            // move's arguments are not used here.
            UpdateCardCounters();
        }

        private void DisplayedCardsCountersUpdated()
        {
            UpdateCardCounters();
        }

        protected void CardsManipulated(
            ICardsControl cardsControl,
            CardInstanceControl card,
            ICardsControl.CardTarget from,
            ICardsControl.CardTarget to,
            Animation.Callback callback
        )
        {
            // The card is taken out of its source zone before it is added to the target zone. Deck
            // and garbage refresh their visible counters on both sides of the move.
            Debug.Log($"current player cards manipulated ({from} -> {to})");

            // "Remove from removing zone"
            switch (from)
            {
                case ICardsControl.CardTarget.Hand:
                    cardsControl.Hand().RemoveCard(card);
                    break;
                case ICardsControl.CardTarget.Garbage:
                    cardsControl.Garbage().RemoveCard(card);
                    cardsControl.Garbage().SetVisibleCounter(cardsControl.Garbage().CardsCount());
                    break;
                case ICardsControl.CardTarget.Deck:
                    cardsControl.Deck().RemoveCard(card);
                    cardsControl.Deck().SetVisibleCounter(cardsControl.Deck().CardsCount());
                    break;
                case ICardsControl.CardTarget.Grave:
                    cardsControl.Grave().RemoveCard(card);
                    break;
                case ICardsControl.CardTarget.Equipment:
                    cardsControl.Equipment().RemoveCard(card);
                    break;
                default:
                    break;
            }

            // "Add to adding zone"
            switch (to)
            {
                case ICardsControl.CardTarget.Hand:
                    // Each add is paired with a zone-specific animation that receives the
                    // callback. The deck is the exception: its AddCard takes the callback itself.
                    cardsControl.Hand().AddCard(card);
                    cardsControl.Hand().DrawCard(card, callback);
                    break;
                case ICardsControl.CardTarget.Garbage:
                    cardsControl.Garbage().AddCard(card);
                    cardsControl.Garbage().DiscardCard(card, callback);
                    cardsControl.Garbage().SetVisibleCounter(cardsControl.Garbage().CardsCount());
                    break;
                case ICardsControl.CardTarget.Deck:
                    cardsControl.Deck().AddCard(card, callback);
                    cardsControl.Deck().SetVisibleCounter(cardsControl.Deck().CardsCount());
                    break;
                case ICardsControl.CardTarget.Grave:
                    cardsControl.Grave().AddCard(card);
                    cardsControl.Grave().BuryCard(card, callback);
                    break;
                case ICardsControl.CardTarget.Equipment:
                    cardsControl.Equipment().AddCard(card);
                    cardsControl.Equipment().EquipCard(card, callback);
                    break;
                default:
                    // An unknown target still calls back, so the caller's sequence goes on.
                    callback?.Invoke();
                    break;
            }

        }

        protected void UpdateCardCounters()
        {
            // Requires displayedCardsControl to be set. The counts come from each zone's visible
            // counter, not from its card list.
            View.UpdateCardsCount(
                displayedCardsControl.Deck().VisibleCounter(),
                displayedCardsControl.Garbage().VisibleCounter()
            );
        }

        public virtual void CardActivated(CardInstanceControl card, Animation.Callback callback)
        {
            // Activating a card passes it to the hand and freezes hand navigation until
            // CardDeactivated restores normal navigation.
            currentCardsControl.Hand().CardActivated(card, callback);
            currentCardsControl.Hand().DisableNavigation();
        }

        public virtual void CardDeactivated(CardInstanceControl card, bool animate, Animation.Callback callback = null)
        {
            currentCardsControl.Hand().CardDeactivated(card, animate, callback);
            currentCardsControl.Hand().NormalNavigation();
        }

        private void SetCurrentCardsInteractable(bool interactable, bool activatedInteractable)
        {
            // Nothing happens before a current group exists. Activated cards use the second flag;
            // for example, OnInteractionChange passes true so an activated card stays usable while
            // the rest of the hand follows Hand.
            if (currentCardsControl == null) return;
            foreach (var cardInstanceControl in currentCardsControl.Hand().Cards())
            {
                if (cardInstanceControl.ObtainStats().activated == true)
                {
                    cardInstanceControl.SetInteractable(activatedInteractable);
                }
                else
                {
                    cardInstanceControl.SetInteractable(interactable);
                }
            }

            // Navigation follows only the flag for cards that are not activated.
            if (interactable) currentCardsControl.Hand().NormalNavigation();
            else currentCardsControl.Hand().DisableNavigation();
        }
        
        public void RegisterCard(CardInstanceControl card)
        {
            // Each card instance must be registered once, so its submit and selection changes
            // reach this table.
            card.OnSubmitSubscribe(OnCardSubmit);
            card.OnSelectionChangedSubscribe(OnCardSelectionChanged);
        }

        public void OnCancel(CallbackContext callbackContext)
        {
            // Only the frame of the press counts, and only on the player's turn. Cancel drops the
            // activated card only while it still waits for its first target, and on a gamepad
            // focus first goes back to that card.
            if (!callbackContext.action.WasPressedThisFrame()) return;
            if (!RootModel.CurrentSideIsPlayer()) return;
            
            var activatedCard = RootModel.ActivatedCard();
            if (activatedCard is not null && RootModel.QueueWaitingForInitialTarget())
            {
                if (MainControl.IsGamepadOn())
                    RootControl.SetSelected(activatedCard.ObtainView().gameObject);
                RootModel.SetActivatedCard(null, null);
            }
        }

        public virtual void OnRightClick(CallbackContext callbackContext)
        {
            if (!callbackContext.action.WasPressedThisFrame()) return;
            if (RootModel.CurrentSideIsPlayer() == false) return;
            
            // If there is a card being activated, this input acts same as on cancel in gamepad
            if (RootModel.ActivatedCard() != null)
            {
                // A card already past its initial targeting is kept, but the click is still
                // consumed and does not inspect.
                if (RootModel.QueueWaitingForInitialTarget())
                {
                    RootModel.SetActivatedCard(null, null);
                }
                return;
            }
            
            // With nothing activated, a right click inspects the card currently selected in the
            // model.
            CardInstanceControl selectedCard = RootModel.SelectedCard();
            if (selectedCard != null)
            {
                OnCardInspect(selectedCard);
            }
        }

        public void OnCardSelectionChanged(bool selected, CardInstanceControl selection, BaseEventData pointerEventData)
        {
            if (selected)
            {
                RootModel.SelectedCard(selection);
            }
            else
            {
                // A deselect clears the model only if the model still points at this card, so a
                // deselect that arrives after a newer select does not wipe that selection.
                if (RootModel.SelectedCard() == selection)
                {
                    RootModel.SelectedCard((CardInstanceControl)null);
                }
            }
        }

        public virtual void OnInteractionChange(CardsBaseState.Interaction stats)
        {
            // BottomPanel turns the three buttons on or off together. Hand cards follow Hand,
            // while activated cards stay interactable.
            endTurnBtn.interactable = stats.BottomPanel;
            garbageBtn.interactable = stats.BottomPanel;
            deckBtn.interactable = stats.BottomPanel;
            SetCurrentCardsInteractable(stats.Hand, true);
        }

        public virtual bool AnyPlayableCards()
        {
            // Requires a current group. Returns true when any hand card's stats mark it activable,
            // and false for an empty hand.
            return currentCardsControl.Hand().Cards().Any(card => card.ObtainStats().activable);
        }
    }

    /// <summary>
    /// The view side that the table control drives: turn-start and turn-end animations that take
    /// the control's callback, plus stat and counter updates.
    /// </summary>
    public abstract class TableManipulatorView<TControl, TPlayerStatsModel> : 
        View<TControl>, ITableManipulatorView<TPlayerStatsModel> 
            where TControl : Control 
            where TPlayerStatsModel : PlayerStatsModel
    {
        public abstract void AnimateTurnInit(Animation.Callback callback, CardsBaseState cardsBaseState);

        public abstract void AnimateTurnEnd(Animation.Callback callback, CardsBaseState cardsBaseState);

        public abstract void UpdateStats(TPlayerStatsModel playerStats);

        public abstract void UpdateCardsCount(int deckCount, int garbageCount);
    }
}
