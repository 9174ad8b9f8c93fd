/*
 * Lets the player pick cards from a hand, or picks them automatically, following a SelectionSetup
 * that says whose hands (Kind), how many (Cardinality) and, for COUNT, the size. SetSelection
 * stores the setup. StartSelection then gathers the user-selectable cards from the target players'
 * hands and subscribes a toggle handler to each. It either fills SelectedCards automatically and
 * confirms, or shows the picker with slots. Selecting moves a card's view into the first free
 * slot, and deselecting returns it to the hand layout. ConfirmSelection fires the selection event
 * once the selection is complete. FinishSelection destroys the slots and hides the picker.
 * SelectedCards, cardSlots and selectionComplete are the shared state these steps read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Agents.HeistEvents.Combat.Table.Hand;
using Agents.UI.Components;
using static AlvoNia.GamepadLayout;
using CALRIVAN.Generics;
using Cards;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CALRIVAN.Interaction
{
    public class HandCardSelector : BaseSelector<CombatControl, CombatState>
    {
        public Button confirmButton;
        public HandCardSelectorSlot cardSlotExactPrefab;
        public HandCardSelectorSlot cardSlotFlexiblePrefab;
        public GameObject exactSlots;
        public GameObject flexibleSlots;
        public Transform flexibleSlotsTransform;

        /// <summary>
        /// Exact slots are created once in ShowPickerUI; for ANY, one flexible slot is added per
        /// selected card. HidePickerUI destroys them all. A slot's index sets its card's sort order
        /// and decides which empty slot fills next.
        /// </summary>
        private List<HandCardSelectorSlot> cardSlots = new List<HandCardSelectorSlot>();
        /// <summary>
        /// Cached result of IsSelectionComplete, which also writes this field.
        /// CardSubmitToggleSelect reads it to refuse new picks once the selection is full.
        /// </summary>
        private bool selectionComplete;
        public Translate titleTranslate;

        [Serializable]
        public class SelectionSetup
        {
            public Kind kind;
            public Cardinality cardinality;

            /**
             * Size only applies to cardinality COUNT
             */
            public int size;
            /// <summary>
            /// Automatic selection takes cards in _selectableCards order without showing any UI;
            /// only COUNT and ALL are accepted there.
            /// </summary>
            public bool automatic;
            /// <summary>
            /// Appended to "ui.combat.dialogs." for the title. For COUNT it gets a "--single" or
            /// "--multiple" suffix first.
            /// </summary>
            public string titleTextId;
        }

        public enum Kind
        {
            /// <summary>
            /// SELF reads the current combat player's hand and is the only kind allowed for manual
            /// selection. TARGET reads the players of the last CombatPlayersModifier in the queue.
            /// </summary>
            SELF = 1,
            TARGET = 2,
        }

        public enum Cardinality
        {
            /// <summary>
            /// COUNT needs exactly size cards, or every selectable card when there are fewer. ALL
            /// needs every selectable card. ANY accepts any number, zero included, so its confirm
            /// button starts enabled.
            /// </summary>
            COUNT = 1,
            ALL = 2,
            ANY = 3,
        }


        /// <summary>
        /// Rebuilt on each StartSelection, in player order and then hand order. Automatic picks and
        /// gamepad focus both follow this order.
        /// </summary>
        private List<CardInstanceControl> _selectableCards = new List<CardInstanceControl>();
        public Transform SlotsTransform;
        /// <summary>
        /// Holds the chosen cards in the order they were picked. StartSelection replaces it with a
        /// new list.
        /// </summary>
        public List<CardInstanceControl> SelectedCards = new List<CardInstanceControl>();
        private SelectionSetup _setup;
        private GamepadBarState _gamepadBarState;


        public override void Awake()
        {
            base.Awake();
            GetComponent<Canvas>().worldCamera = MainControl.mainCamera;
        }

        public override void OnResume(ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);
            // hook into the gamepad changed in order to handle correctly the whole selection
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            InputActions().FindAction("UI/Cancel").performed += OnCancel;
            InputActions().FindAction("Cards/SelectorConfirm").performed += OnSelectorConfirm;
        }

        public override void OnPause()
        {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            InputActions().FindAction("UI/Cancel").performed -= OnCancel;
            InputActions().FindAction("Cards/SelectorConfirm").performed -= OnSelectorConfirm;
        }

        /// <summary>
        /// Must precede StartSelection, which reads _setup. It also resets the completion flag.
        /// </summary>
        public void SetSelection(SelectionSetup setup)
        {
            selectionComplete = false;
            _setup = setup;
        }

        public override void StartSelection(ISelector.SelectionEvent selectionEvent)
        {
            base.StartSelection(selectionEvent);

            // New lists, so cards from an earlier selection never remain selectable or selected.
            _selectableCards = new List<CardInstanceControl>();
            SelectedCards = new List<CardInstanceControl>();

            // We set the state to not active as we are going to choose
            RootModel.GetInteractionState().SetState(true, true, false, false);

            foreach (var playerControl in TargetPlayers())
            {
                foreach (var cardInstanceControl in playerControl.combatCardsControl.Hand().Cards())
                {
                    // Every card in the target hands is made non-activable, but only
                    // userSelectable cards can be toggled.
                    cardInstanceControl.SetActivable(false);
                    if (cardInstanceControl.ObtainStats().userSelectable)
                    {
                        _selectableCards.Add(cardInstanceControl);
                        cardInstanceControl.OnSubmitSubscribe(CardSubmitToggleSelect);
                    }
                }
            }


            // We reduce size if there is not enough cards to select
            _setup.size = _selectableCards.Count < _setup.size ? _selectableCards.Count : _setup.size;

            // By here size is already capped at the number of selectable cards (size 3 with 2
            // selectable becomes 2, and the shared setup object keeps the new value). Automatic
            // selection then confirms without touching the UI.
            if (_setup.automatic)
            {
                AutomaticSelection();
                return;
            }

            // Manual picking works only on the current player's hand, which CurrentHand also
            // enforces.
            if (_setup.kind != Kind.SELF)
                throw new ArgumentException("Only SELF is supported for non automatic selector!");

            CurrentHand().NormalNavigation();
            RootModel.currentCombatPlayerControl.HandCardSelection();
            // The card currently activated is made non-interactable so it cannot be chosen or used
            // while picking.
            if (RootModel.ActivatedCard() != null)
                RootModel.ActivatedCard().SetInteractable(false);

            // With no selectable cards the event fires at once and no picker is shown.
            if (_selectableCards.Count == 0 || _setup.automatic)
            {
                _selectionEvent?.Invoke();
                _selecting = false;
            }
            else
            {
                ShowPickerUI();
            }
        }

        public override void FinishSelection(ISelector.SelectionEvent selectionEvent)
        {
            SelectionCompleteUnsubscribe(selectionEvent);

            HidePickerUI();
        }

        /// <summary>
        /// Empties the existing list object in place, so any holder of that list sees it empty.
        /// </summary>
        public override void Clear()
        {
            while (SelectedCards.Count > 0) SelectedCards.RemoveAt(0);

            if (SelectedCards.Count > 0)
                throw new Exception("Non empty");
        }

        /// <summary>
        /// Submitting a selected card deselects it. Submitting a new card selects it only for ANY
        /// or while the selection is incomplete; for example, with COUNT size 2 and two cards
        /// chosen, a third submit is ignored.
        /// </summary>
        private void CardSubmitToggleSelect(CardInstanceControl card,
            BaseEventData pointereventdata)
        {
            if (SelectedCards.Contains(card))
                DeselectCard(card);
            else if (_setup.cardinality == Cardinality.ANY || !selectionComplete) SelectCard(card);
        }

        /// <summary>
        /// Adds the card and refreshes the hand layout, then docks the card's view onto the first
        /// empty slot's pointer and animates it there. Finally it recomputes completion and the
        /// confirm button.
        /// </summary>
        public void SelectCard(CardInstanceControl cardInstanceControl)
        {
            if (IsSelectionComplete() && _setup.cardinality != Cardinality.ANY)
                throw new InvalidOperationException("This should not happen!");


            // Add it to the selected list
            SelectedCards.Add(cardInstanceControl);

            // Deactivate Layout fitter on cards so we can place them in the slots
            cardInstanceControl.ObtainStats().docked = false;

            // Force layout rebuild
            LayoutRebuilder.ForceRebuildLayoutImmediate(flexibleSlotsTransform as RectTransform);

            // Manage invisible slot first, must be done before the first call to 
            // UpdateDockedCardsPositionsAndMove, by example in Gamepad tutorial at graveyard
            // it doesnt work properly.
            if (MainControl.IsGamepadOn())
            {
                // we select the next one based on the current index
                var nextCardToSelect =
                    _selectableCards.FirstOrDefault(card => card != cardInstanceControl && !SelectedCards.Contains(card));
                // Gamepad focus moves to the first selectable card not yet chosen, or to nothing
                // when none is left.
                RootControl.SetSelected(nextCardToSelect != null ? nextCardToSelect.ObtainView().gameObject : null);
            }


            // For ANY, a fresh slot per pick guarantees the lookup below finds an empty one.
            if (_setup.cardinality == Cardinality.ANY)
            {
                // insert the extra card into the flexible layout
                var newSlot = Instantiate(cardSlotFlexiblePrefab, flexibleSlotsTransform, false);
                cardSlots.Add(newSlot);
                InitializeSlot(newSlot);
            }

            // The hand is re-laid out without the undocked card before cards are moved and
            // navigation is rebuilt.
            CurrentHand().UpdateDockedCardsPositionsAndMove();

            // Remove all cards
            CurrentHand().MoveCardsToDocked();

            // This must happen after handleGameObjectJump in previous step
            CurrentHand().NormalNavigation();

            // Takes the lowest-index empty slot. For exact slots, the completion guard above stops
            // picks before the slots run out.
            var slot = cardSlots.First(slot => slot.slot.card is null);
            slot.slot.card = cardInstanceControl;
            var pointer = slot.slot.pointer;

            var view = cardInstanceControl.ObtainView();
            view.SetSelectedPosition(pointer);
            // A later slot draws above an earlier one: the third slot gets sort order 20.
            view.SetSortOrder(cardSlots.IndexOf(slot) * 10);
            view.UpdateView();
            view.ToggleTooltip(false);

            cardInstanceControl.SetInteractable(false);
            cardInstanceControl.AnimationStart(
                new CardSelectedAnimation(cardInstanceControl, Constants.CardToSelectedDuration));

            // For COUNT and ALL, the confirm button only becomes usable once the selection is
            // complete.
            selectionComplete = IsSelectionComplete();
            confirmButton.interactable = selectionComplete;
        }

        /// <summary>
        /// Reverses SelectCard: it frees the slot, puts the view back under its card, re-docks the
        /// card into the hand layout and removes it from SelectedCards.
        /// </summary>
        public void DeselectCard(CardInstanceControl cardInstanceControl)
        {
            var slot = cardSlots.First(slot => slot.slot.card == cardInstanceControl);

            // Free the slot
            slot.slot.card = null;

            // Set the original parent back (by changing the card is not solve
            FixCardTransform(cardInstanceControl);

            // removed from layout group to going back to original hand position
            cardInstanceControl.ObtainStats().docked = true;
            var view = cardInstanceControl.ObtainView();
            view.UpdateView();
            // The card's sort order goes back to its position among its siblings in the hand.
            view.SetSortOrder(cardInstanceControl.transform.GetSiblingIndex());

            // Remove it from selected list
            SelectedCards.Remove(cardInstanceControl);

            CurrentHand().UpdateDockedCardsPositionsAndMove();

            CurrentHand().NormalNavigation();

            // Disable confirmation button at deselect if was active
            // This in particular happens in gamepad mode
            confirmButton.interactable = IsSelectionComplete();
            
            // With a gamepad, focus returns to the card just released so the player can pick it
            // again.
            if (MainControl.IsGamepadOn())
            {
                cardInstanceControl.SetInteractable(true);
                RootControl.SetSelected(cardInstanceControl.ObtainView().gameObject);
            }

            // For ANY, the slot is destroyed too, so the slot count keeps matching the number of
            // selected cards.
            if (_setup.cardinality == Cardinality.ANY)
            {
                // If flexible destroy the slot which act like deselect
                Destroy(slot.gameObject);
                cardSlots.Remove(slot);
            }
        }

        /// <summary>
        /// Also stores the result in selectionComplete. For COUNT with size 3 and 5 selectable
        /// cards, completion comes at 3 picks. If only 2 cards are selectable, completion comes at
        /// 2.
        /// </summary>
        public bool IsSelectionComplete()
        {
            var availableCards = _selectableCards.Count;
            switch (_setup.cardinality)
            {
                case Cardinality.ALL:
                    selectionComplete = SelectedCards.Count == availableCards;
                    break;
                case Cardinality.COUNT:
                    selectionComplete = SelectedCards.Count == _setup.size || SelectedCards.Count == availableCards;
                    break;
                case Cardinality.ANY:
                    selectionComplete = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return selectionComplete;
        }

        /// <summary>
        /// Takes the first cards in _selectableCards order; for example, size 2 over cards A, B, C
        /// selects A and B. ANY throws here. ConfirmSelection then fires the event.
        /// </summary>
        public void AutomaticSelection()
        {
            switch (_setup.cardinality)
            {
                case Cardinality.COUNT:
                    var count = Mathf.Min(_setup.size, _selectableCards.Count);
                    for (int i = 0; i < count; i++)
                    {
                        SelectedCards.Add(_selectableCards[i]);
                    }

                    break;
                case Cardinality.ALL:
                    foreach (var card in _selectableCards)
                    {
                        SelectedCards.Add(card);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            selectionComplete = IsSelectionComplete();
            if (!selectionComplete)
                throw new ArgumentException("Automatic selection is not complete!");

            ConfirmSelection();
        }


        List<CombatPlayerControl> TargetPlayers()
        {
            switch (_setup.kind)
            {
                case Kind.SELF:
                    return new List<CombatPlayerControl> {RootModel.currentCombatPlayerControl};
                case Kind.TARGET:
                    // LINQ Last throws when the queue holds no CombatPlayersModifier.
                    return RootModel.QueueHandler().CardModifiers<CardInstanceStats.CombatPlayersModifier>().Last()
                        .players;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Throws for TARGET, so every caller is a manual-selection path. The as cast yields null
        /// if the hand is not a CombatHandControl.
        /// </summary>
        CombatHandControl CurrentHand()
        {
            if (_setup.kind != Kind.SELF)
                throw new ArgumentException("Only SELF is supported for non automatic selector!");

            return RootModel.currentCombatPlayerControl.combatCardsControl.Hand() as CombatHandControl;
        }

        List<CardInstanceControl> CurrentCards()
        {
            return CurrentHand().Cards();
        }
        
        /// <summary>
        /// Builds the slots, the title, the confirm button state, the focus and the top bar hints.
        /// StartSelection calls it only when at least one card is selectable.
        /// </summary>
        private void ShowPickerUI()
        {
            // We show the selected cards
            foreach (Transform item in transform)
                item.gameObject.SetActive(true);

            if (_setup.cardinality == Cardinality.ANY)
            {
                exactSlots.SetActive(false);
                flexibleSlots.SetActive(true);
            }
            else
            {
                // ALL gets one slot per selectable card; COUNT gets size slots, already capped, so
                // 4 cards with size 2 give 2 slots.
                for (int i = 0; i < (_setup.cardinality == Cardinality.ALL ? _selectableCards.Count : _setup.size); i++)
                {
                    var cardSlot = Instantiate(cardSlotExactPrefab, SlotsTransform);
                    cardSlots.Add(cardSlot);
                    InitializeSlot(cardSlot);
                }

                flexibleSlots.SetActive(false);
                exactSlots.SetActive(true);
            }

            // Selection progress indication
            var ntextId = _setup.titleTextId;
            if (_setup.cardinality == Cardinality.COUNT)
            {
                // A size of 1 picks the "--single" text, and any other size picks "--multiple".
                // The size is passed as the "count" variable.
                ntextId += _setup.size == 1 ? "--single" : "--multiple";
                titleTranslate.variables["count"] = _setup.size.ToString();

                titleTranslate.SetTextId("ui.combat.dialogs." + ntextId);
            }
            else
            {
                titleTranslate.SetTextId("ui.combat.dialogs." + _setup.titleTextId);
            }


            // Deactivate the confirm button for COUNT and ALL at the beginning, for ANY its always enabled
            confirmButton.interactable = _setup.cardinality == Cardinality.ANY;

            // Update its visibility depending on if gamepad is used or cursor
            UpdateConfirmButton();

            // We change the GUI state to be selecting card
            RootModel.GetInteractionState().SetState(true, true, false, false);

            // Navigation is rebuilt before gamepad focus goes to the first selectable card, which
            // exists because this method only runs with a non-empty list.
            CurrentHand().NormalNavigation();

            // At the beginning we select the first card
            if (MainControl.IsGamepadOn()) RootControl.SetSelected(_selectableCards.First().ObtainView().gameObject);

            // Update top bar
            if (RootModel.CurrentSideIsPlayer())
            {
                // Hints appear only on the player's side. HidePickerUI skips removal when no state
                // was ever created.
                _gamepadBarState = new GamepadBarState();

                _gamepadBarState.Add("Cards/SelectorConfirm",
                    "card_selector_confirm_selection", Side.Right);
                _gamepadBarState.Add("UI/Cancel",
                    "card_selector_deselect_card", Side.Right);
                _gamepadBarState.Add("UI/Navigate",
                    "common_navigate", Side.Right);
                _gamepadBarState.Add("UI/Submit",
                    "card_selector_select_card", Side.Right);

                RootControl.GetGamepadLayout().AddState(_gamepadBarState);
            }
        }

        /// <summary>
        /// Puts every selected view back under its card before the slots are destroyed, then
        /// restores the interaction state and the top bar.
        /// </summary>
        private void HidePickerUI()
        {
            // Fix transform of hand cards
            foreach (var card in SelectedCards)
            {
                FixCardTransform(card);
            }
            
            foreach (Transform item in transform)
                item.gameObject.SetActive(false);

            foreach (var slot in cardSlots) Destroy(slot.gameObject);

            cardSlots.Clear();

            RootModel.ResetInteractionState();

            // Hand activability is refreshed only when the picker closes while a selection is
            // still open, meaning ConfirmSelection did not run.
            if (_selecting) CurrentHand().UpdateActivable();

            if (_gamepadBarState != null) RootControl.GetGamepadLayout().RemoveState(_gamepadBarState);
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            if (!_selecting)
                return;

            switch (playerInput.currentControlScheme)
            {
                case "Gamepad":
                    // Currently no change needed
                    break;

                case "Keyboard&Mouse":
                    // Currently no change needed
                    break;
            }

            UpdateConfirmButton();
        }

        /// <summary>
        /// Does nothing unless a selection is open and complete. Clearing _selecting first makes
        /// the event fire once, and detaching the submit handlers stops further toggles.
        /// </summary>
        public void ConfirmSelection()
        {
            if (!_selecting) return;
            if (!IsSelectionComplete()) return;

            _selecting = false;

            foreach (var card in SelectedCards)
            {
                // Set the original parent back (by changing the card is not solve
                card.ObtainView().transform.SetParent(card.transform);
            }

            foreach (var card in _selectableCards)
            {
                card.OnSubmitUnsubscribe(CardSubmitToggleSelect);
            }

            _selectionEvent?.Invoke();
        }


        /**
         * Callback method to cancel selection on a card
         */
        private void OnCancel(InputAction.CallbackContext obj)
        {
            // Acts only on the frame of the press, so holding Cancel deselects one card.
            if (!obj.action.WasPressedThisFrame()) return;

            // Scans from the last slot backwards and releases the first occupied one. With slots
            // A, B and one empty, B is deselected.
            for (int i = cardSlots.Count() - 1; i >= 0; i--)
            {
                var card = cardSlots[i].slot.card;
                if (card != null)
                {
                    DeselectCard(card);
                    return;
                }
            }
        }

        /**
         * Callback method for confirm selection using shortcut
         */
        private void OnSelectorConfirm(InputAction.CallbackContext obj)
        {
            // Ignores the shortcut when no selection is open; ConfirmSelection also checks
            // completion.
            if (!_selecting) return;

            ConfirmSelection();
        }

        /// <summary>
        /// With a gamepad the Cards/SelectorConfirm action confirms, so the mouse button is hidden.
        /// </summary>
        private void UpdateConfirmButton()
        {
            confirmButton.gameObject.SetActive(!MainControl.IsGamepadOn());
        }

        /// <summary>
        /// Slots cannot be focused or navigated, so gamepad navigation stays on the hand cards. A
        /// left click on an occupied slot deselects its card.
        /// </summary>
        private void InitializeSlot(HandCardSelectorSlot newSlot)
        {
            newSlot.slot.selectable.interactable = false;
            newSlot.slot.selectable.navigation = new Navigation {mode = Navigation.Mode.None};
            newSlot.slot.OnLeftClick.AddListener(() =>
            {
                if (newSlot.slot.card != null)
                {
                    DeselectCard(newSlot.slot.card);
                }
            });
        }

        /// <summary>
        /// Puts the view back under its card at local zero but keeps viewHolder at its current
        /// world position. The card then stays where it is on screen instead of jumping.
        /// </summary>
        private void FixCardTransform(CardInstanceControl card)
        {
            // Get position back to "controller" card position
            var pointer = card.ObtainView().viewHolder.position;
            card.ObtainView().transform.SetParent(card.transform, false);
            card.ObtainView().transform.localPosition = Vector3.zero;
            card.ObtainView().viewHolder.position = pointer;
        }
    }
}
