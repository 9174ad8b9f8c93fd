/*
 * Shows one character's cards in two tabbed grids, garbage and deck, and lets the player inspect a
 * card. ShowScreen builds every slot once through InitPart; the deck is sorted by title and the
 * garbage keeps its given order. Slot listeners record the focused slot in _selectedSlot and the
 * last focused slot in _lastSelectedSlot. GetInitSelection uses _lastSelectedSlot to restore
 * gamepad focus when a tab is reopened. The gamepad bar is built in OnOpen, and input handlers are
 * attached in OnResume and removed in OnPause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.UI;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using AlvoNia;
using AlvoNia.Agents.Common;
using AlvoNia.Agents.UI.Components;
using static AlvoNia.GamepadLayout;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Agents.HeistEvents.Combat.DeckScreen {
    public class DeckScreenControl : ScreenControl<Model, DeckScreenView> {
        public TabController tabController;
        public CardSlotControl cardSlotPrefab;
        public CardInspectControl cardInspectPrefab;
        private CardSlotControl _selectedSlot;

        // This is necessary when player changes tabs without mouse. Player last focus
        // slot is stored and the prev game object is focused when tab changes again.
        private CardSlotControl _lastSelectedSlot;

        private GamepadBarState _mainGamepadBarState;
        public HGButton closingX;
        /// <summary>
        /// Only changes which label key the deck hint uses, and it is read in OnOpen, so it must be
        /// set before the screen opens.
        /// </summary>
        public bool hackingOverride;


        public override void OnOpen() {
            base.OnOpen();
            InitGamepadBar();
        }

        public override void OnResume(ScreenResult result = null) {
            base.OnResume(result);
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateCursor();

            InputActions().FindActionMap("Cards").Enable();

            InputActions().FindAction("UI/Cancel").performed += OnCancelAction;
            InputActions().FindAction("UI/Inspect").performed += OnInspectAction;
            InputActions().FindAction("UI/Inspect").Enable();
            InputActions().FindAction("Cards/GarbageInspect").performed += OnGarbageAction;
            InputActions().FindAction("Cards/DeckInspect").performed += OnDeckAction;
        }

        public override void OnPause() {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;

            InputActions().FindActionMap("Cards").Disable();

            InputActions().FindAction("UI/Cancel").performed -= OnCancelAction;
            InputActions().FindAction("UI/Inspect").performed -= OnInspectAction;
            InputActions().FindAction("UI/Inspect").Disable();
            InputActions().FindAction("Cards/GarbageInspect").performed -= OnGarbageAction;
            InputActions().FindAction("Cards/DeckInspect").performed -= OnDeckAction;
        }

        /// <summary>
        /// Counters use the list counts as passed in. The deck list is copied with ToList before
        /// sorting, so the caller's list keeps its order. The tab is selected before gamepad focus
        /// is chosen, since GetInitSelection returns null while no tab is selected.
        /// </summary>
        public void ShowScreen(DeckScreenView.Tab initialTab, List<CardInstanceControl> garbageCards, List<CardInstanceControl> deckCards, string characterClass) {
            View.InitCounters(deckCards.Count, garbageCards.Count);

            List<CardInstanceControl> sortedDeckCards = deckCards.ToList();
            sortedDeckCards.Sort((card1, card2) => String.Compare(card1.TitleId(), card2.TitleId(), StringComparison.OrdinalIgnoreCase));
            InitPart(cardSlotPrefab, garbageCards, View.garbageGrid, tabController.GetTab("Garbage"));
            InitPart(cardSlotPrefab, sortedDeckCards, View.deckGrid, tabController.GetTab("Deck"));

            View.Show(initialTab);

            View.SetCharacterClass(characterClass);
            tabController.TabClicked(initialTab.ToString());

            if (MainControl.IsGamepadOn()) {
                EventSystem.current.SetSelectedGameObject(GetInitSelection());
            }
        }

        public void OnCloseBtnClick() {
            MainControl.DismissHelperScreen(null, true);
        }

        /// <summary>
        /// Closes only on the press frame, resetting the action before the screen is dismissed.
        /// </summary>
        void OnCancelAction(InputAction.CallbackContext obj) {
            if (!obj.action.WasPressedThisFrame()) {
                return;
            }

            obj.action.Reset();
            OnCloseBtnClick();
        }

        /// <summary>
        /// Opens the inspect dialog for the focused slot; does nothing when no slot has focus.
        /// </summary>
        void OnInspectAction(InputAction.CallbackContext obj) {
            if (_selectedSlot != null) {
                ShowCardInspect(_selectedSlot.card);
            }
        }

        /// <summary>
        /// Ignored when Garbage is already open. Otherwise focus is cleared first, so the old
        /// slot's deselect listener removes its tooltip before the tab switches.
        /// </summary>
        void OnGarbageAction(InputAction.CallbackContext obj) {
            if (tabController.SelectedTab?.tabTag == "Garbage") {
                return;
            }

            EventSystem.current.SetSelectedGameObject(null);
            tabController.TabClicked("Garbage");
        }

        void OnDeckAction(InputAction.CallbackContext obj) {
            if (tabController.SelectedTab?.tabTag == "Deck") {
                return;
            }

            EventSystem.current.SetSelectedGameObject(null);
            tabController.TabClicked("Deck");
        }

        /// <summary>
        /// The inspect hint starts disabled; slot select and deselect listeners turn it on and off.
        /// </summary>
        void InitGamepadBar() {
            _mainGamepadBarState = new GamepadBarState();

            if (hackingOverride) {
                _mainGamepadBarState.Add("Cards/DeckInspect", "deck_screen_left_hacking", Side.Left, true);
            } else {
                _mainGamepadBarState.Add("Cards/DeckInspect", "deck_screen_left", Side.Left, true);
            }

            _mainGamepadBarState.Add("Cards/GarbageInspect", "deck_screen_right", Side.Left, true);
            _mainGamepadBarState.Add("UI/Inspect", "common_inspect_card", Side.Left, false);
            gamepadLayout.AddState(_mainGamepadBarState);
        }

        void OnControlsChanged(PlayerInput playerInput) {
            UpdateCursor();
        }

        /// <summary>
        /// Unknown control schemes throw NotSupportedException. The close button is shown only when
        /// no gamepad is in use.
        /// </summary>
        void UpdateCursor() {
            switch (MainControl.MainPlayerInput().currentControlScheme) {
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true, true, true);
                    break;
                case "Gamepad":
                    MainControl.Cursor().SetCursorMode(false, false, false);
                    EventSystem.current.SetSelectedGameObject(GetInitSelection());
                    break;
                default: throw new NotSupportedException();
            }

            closingX.gameObject.SetActive(!MainControl.IsGamepadOn());
        }

        /// <summary>
        /// Returns null with no open tab. Example: focus deck slot 3, switch to garbage, then back
        /// to deck, and slot 3 is returned again because it is still a child of the deck content.
        /// Otherwise the first Selectable in the tab is returned, or null if the tab is empty.
        /// </summary>
        public override GameObject GetInitSelection() {
            if (tabController.SelectedTab == null) {
                return null;
            }

            // If last selected slot belongs to current tab use it
            if (_lastSelectedSlot != null && _lastSelectedSlot.transform.IsChildOf(tabController.SelectedTab.tabScrollContent)) {
                return _lastSelectedSlot.gameObject;
            }

            return tabController.SelectedTab.tabScrollContent.GetComponentsInChildren<Selectable>().FirstOrDefault()?.gameObject;
        }

        public void ShowCardInspect(CardInstanceControl card) {
            DialogScreenHelper screen = MainControl.InitDialogScreenHelper<CardInspectControl>(cardInspectPrefab);
            CardInspectControl chooserView = screen.GetDialog<CardInspectControl>();
            chooserView.SetFromActiveState(card, card.ObtainStats().cardUsage);
            screen.ActivateDialog();
        }

        /// <summary>
        /// Slot names get a running suffix 0, 1, 2 from this call. Right click inspects the
        /// original card, not the view copy stored in slot.card. On select, the tooltip's
        /// clippables are registered with the tab's RectMask2D so the scroll mask clips them; on
        /// deselect they are removed again.
        /// </summary>
        void InitPart(CardSlotControl slotPrefab, List<CardInstanceControl> cards, Transform gridParent, TabController.TabItem tabItem) {
            int index = 0;
            foreach (CardInstanceControl card in cards) {
                CardSlotControl slot = Instantiate(slotPrefab, gridParent);
                slot.name = slot.name + " " + index++;
                slot.card = View.InitCard(card, slot.pointer);
                RectMask2D rectMask = tabItem.tabContent.transform.GetComponentInChildren<RectMask2D>();

                slot.OnRightClick.AddListener(() => { ShowCardInspect(card); });
                slot.OnSelected.AddListener(() => {
                    slot.card.ObtainView().ToggleTooltip(true, true);
                    IClippable[] componentsInChildren = slot.card.ObtainView().tooltipTransform.GetComponentsInChildren<IClippable>(true);
                    foreach (IClippable clippable in componentsInChildren) {
                        rectMask.AddClippable(clippable);
                    }

                    _selectedSlot = slot;
                    _lastSelectedSlot = slot;
                    _mainGamepadBarState.ById("common_inspect_card").SetEnabled(true);

                    if (MainControl.IsGamepadOn()) {
                        ScrollViewFocusFunctions.FocusOnItem(tabItem.tabContent.GetComponent<ScrollRect>(), slot.gameObject.transform as RectTransform);
                    }
                });
                slot.OnDeselected.AddListener(() => {
                    // The guard leaves _selectedSlot alone if a different slot already took focus.
                    // _lastSelectedSlot is deliberately kept so focus can be restored later.
                    if (_selectedSlot == slot) {
                        _selectedSlot = null;
                        _mainGamepadBarState.ById("common_inspect_card").SetEnabled(false);
                    }

                    IClippable[] componentsInChildren = slot.card.ObtainView().tooltipTransform.GetComponentsInChildren<IClippable>(true);
                    foreach (IClippable clippable in componentsInChildren) {
                        rectMask.RemoveClippable(clippable);
                    }

                    slot.card.ObtainView().ToggleTooltip(false, true);
                });
            }
        }
    }
}
