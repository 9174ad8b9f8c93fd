/*
 * Shows the cards and stats of every enemy in a combat, one enemy at a time, with a Deck tab and a
 * Garbage tab. InitEnemies runs once and builds hidden card slot copies for each enemy under the
 * two shared tab contents. SetEnemy then hides the previous enemy's slots, shows the chosen
 * enemy's slots and fills the stat labels. Input handlers are attached in OnResume and detached in
 * OnPause: toggles cycle tabs, the secondary toggle cycles enemies, and inspect opens a dialog for
 * the slot held in selectedCardSlot. The slot listeners keep selectedCardSlot up to date as focus
 * moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using Agents.UI;
using Agents.UI.ScreenHelpers;
using AlvoNia;
using AlvoNia.Agents.Common;
using AlvoNia.Agents.UI.Components;
using static AlvoNia.GamepadLayout;
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Agents.HeistEvents.Combat.CharacterInspect {
    public class EnemyInspectControl : ScreenControl {
        /// <summary>
        /// One entry per enemy, holding the slots built for that enemy in each tab; slots are never
        /// destroyed here, only switched active or inactive.
        /// </summary>
        public class EnemyRecord {
            public CombatPlayerControl enemy;
            public List<CardSlotControl> deckCardSlots;
            public List<CardSlotControl> garbageCardSlots;
        }

        public TabController tabController;
        public CardSlotControl cardSlotPrefab;
        public Button leftArrow;
        public Button rightArrow;
        public CardSlotControl selectedCardSlot;
        public Image corporationImage;
        public Image characterImage;
        public TMP_Text characterHealthState;
        public TMP_Text characterShieldState;
        public TMP_Text characterAPState;
        public TMP_Text characterCardsInHandState;
        public TMP_Text characterDeckSizeState;
        public TMP_Text tabCardsCount;
        public TMP_Text tabGarbageCount;
        public CardInspectControl cardInspectPrefab;
        /// <summary>
        /// Kept in the order of combatState.enemyCharacters; _currentEnemyIndex starts at 0 and
        /// indexes this list.
        /// </summary>
        private List<EnemyRecord> _enemies = new List<EnemyRecord>();
        int _currentEnemyIndex;
        private GamepadBarState _gamepadBarState;

        /// <summary>
        /// Registers the gamepad hint bar entries once; InitEnemies later enables or disables the
        /// enemy-switch entry.
        /// </summary>
        public override void Awake() {
            base.Awake();
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add("UI/Cancel", "enemy_inspect_close", Side.Left, true);
            _gamepadBarState.Add("UI/ToggleSecondary", "enemy_inspect_switch_enemies", Side.Right, true);
            _gamepadBarState.Add("UI/Toggle", "enemy_inspect_switch_tabs", Side.Right, true);
            _gamepadBarState.Add("UI/Navigate", "enemy_inspect_navigation", Side.Right, true);
            gamepadLayout.AddState(_gamepadBarState);
        }

        /// <summary>
        /// Each subscription and Enable here has a matching removal in OnPause, so pausing and
        /// resuming does not stack duplicate handlers.
        /// </summary>
        public override void OnResume(ScreenResult result = null) {
            base.OnResume(result);

            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;

            InputActions().FindAction("UI/Toggle").Enable();
            InputActions().FindAction("UI/ToggleSecondary").Enable();
            InputActions().FindAction("UI/Inspect").Enable();

            InputActions().FindAction("UI/Toggle").performed += OnCardsInspectToggle;
            InputActions().FindAction("UI/Inspect").performed += OnInspectAction;
            InputActions().FindAction("UI/Cancel").performed += OnCancel;
            InputActions().FindAction("UI/ToggleSecondary").performed += OnToggleCharacters;

            UpdateCursor();
        }

        public override void OnPause() {
            base.OnPause();

            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;

            InputActions().FindAction("UI/Toggle").Disable();
            InputActions().FindAction("UI/ToggleSecondary").Disable();
            InputActions().FindAction("UI/Inspect").Disable();

            InputActions().FindAction("UI/Toggle").performed -= OnCardsInspectToggle;
            InputActions().FindAction("UI/Inspect").performed -= OnInspectAction;
            InputActions().FindAction("UI/Cancel").performed -= OnCancel;
            InputActions().FindAction("UI/ToggleSecondary").performed -= OnToggleCharacters;
        }

        private void OnControlsChanged(PlayerInput obj) {
            UpdateCursor();
        }

        /// <summary>
        /// Keyboard and mouse shows the cursor; gamepad hides it and focuses the first Selectable
        /// of the open tab; any other scheme throws NotSupportedException.
        /// </summary>
        void UpdateCursor() {
            switch (MainControl.MainPlayerInput().currentControlScheme) {
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true, true, true);
                    break;
                case "Gamepad": {
                    MainControl.Cursor().SetCursorMode(false, false, false);

                    if (tabController.SelectedTab != null) {
                        Selectable firstSelectable = tabController.SelectedTab.tabScrollContent.GetComponentsInChildren<Selectable>().FirstOrDefault();
                        if (firstSelectable != null) {
                            EventSystem.current.SetSelectedGameObject(firstSelectable.gameObject);
                            tabController.SelectedTab.tabContent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1; // Start from top, not from bottom
                        }
                    }

                    break;
                }
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The handler returns unless this is the press frame, so one press moves exactly one
        /// enemy; a positive value goes right, a negative value goes left, and zero does nothing.
        /// </summary>
        void OnToggleCharacters(InputAction.CallbackContext ctx) {
            float direction = ctx.ReadValue<float>();
            if (!ctx.action.WasPressedThisFrame()) {
                return;
            }

            if (direction > 0.0f) {
                SwipeEnemyRight();
            } else if (direction < 0.0f) {
                SwipeEnemyLeft();
            }
        }

        void OnCardsInspectToggle(InputAction.CallbackContext ctx) {
            float direction = ctx.ReadValue<float>();
            if (!ctx.action.WasPressedThisFrame()) {
                return;
            }

            // Wraps at both ends: with two tabs and Deck at index 0, direction -1 gives -1, which
            // becomes 1. With no tab selected, IndexOf gives -1, so right gives 0 and left gives
            // -2, which wraps to the last tab.
            int tabIndex = tabController.tabs.IndexOf(tabController.SelectedTab) + (direction > 0.0f ? 1 : -1); //1 - right, -1 left
            if (tabIndex < 0) tabIndex = tabController.tabs.Count - 1;
            if (tabIndex == tabController.tabs.Count) tabIndex = 0;

            TabController.TabItem nextTab = tabController.tabs[tabIndex];
            tabController.TabClicked(nextTab.tabTag);
        }

        /// <summary>
        /// Switches straight to the tab tagged "Deck", whatever tab is open.
        /// </summary>
        void OnDeckInspect(InputAction.CallbackContext callbackContext) {
            tabController.TabClicked("Deck");
        }

        void OnGarbageInspect(InputAction.CallbackContext callbackContext) {
            tabController.TabClicked("Garbage");
        }

        /// <summary>
        /// Acts only on the press frame and does nothing while no slot has focus.
        /// </summary>
        void OnInspectAction(InputAction.CallbackContext callbackContext) {
            if (!callbackContext.action.WasPressedThisFrame()) {
                return;
            }

            if (selectedCardSlot != null) {
                ShowCardInspect(selectedCardSlot.card);
            }
        }

        void OnCancel(InputAction.CallbackContext obj) {
            if (!obj.action.WasPressedThisFrame()) {
                return;
            }

            MainControl.DismissHelperScreen(null, true);
        }

        /// <summary>
        /// Expects tabs tagged "Deck" and "Garbage"; if either is missing, Find returns null and
        /// the next line throws. The Deck tab merges the enemy's draw pile and hand. Every slot is
        /// created inactive, so nothing is visible until SetEnemy runs.
        /// </summary>
        public void InitEnemies(CombatState combatState) {
            TabController.TabItem tabDeck = tabController.tabs.Find(tab => tab.tabTag == "Deck");
            ScrollRect deckScrollView = tabDeck.tabContent.gameObject.GetComponent<ScrollRect>();
            TabController.TabItem tabGarbage = tabController.tabs.Find(tab => tab.tabTag == "Garbage");
            ScrollRect garbageScrollView = tabGarbage.tabContent.gameObject.GetComponent<ScrollRect>();
            foreach (CombatPlayerControl enemy in combatState.enemyCharacters) {
                EnemyRecord enemyRecord = new EnemyRecord {
                    enemy = enemy,
                    deckCardSlots = new List<CardSlotControl>(),
                    garbageCardSlots = new List<CardSlotControl>()
                };

                List<CardInstanceControl> deckCards = new List<CardInstanceControl>();
                enemy.CardsControl().Deck().Cards().ForEach(card => deckCards.Add(card));
                enemy.CardsControl().Hand().Cards().ForEach(card => deckCards.Add(card));
                // Case-insensitive ordinal sort by title id, so "b_card" comes before "C_card"
                // even though 'C' is lower than 'b' in raw ordinal order.
                deckCards.Sort((a, b) => String.Compare(a.TitleId(), b.TitleId(), StringComparison.OrdinalIgnoreCase));
                deckCards.ForEach(card => { enemyRecord.deckCardSlots.Add(CopyCard(deckScrollView, card, tabDeck.tabScrollContent)); });

                // Garbage cards keep the order their collection returns, unsorted.
                enemy.CardsControl().Garbage().Cards().ForEach(card => { enemyRecord.garbageCardSlots.Add(CopyCard(garbageScrollView, card, tabGarbage.tabScrollContent)); });

                _enemies.Add(enemyRecord);
            }

            tabController.OnTabClicked += OnTabClicked;

            // Arrows and the switch hint appear only with two or more enemies. With one enemy,
            // swiping would wrap back to the same index.
            bool showArrows = _enemies.Count > 1;
            leftArrow.gameObject.SetActive(showArrows);
            rightArrow.gameObject.SetActive(showArrows);
            _gamepadBarState.ById("enemy_inspect_switch_enemies").SetEnabled(showArrows);
        }

        /// <summary>
        /// Builds an inert display copy of a card inside a new slot. Owner and cardUsage are copied
        /// so the inspect dialog shows the same usage state. The copy is made non-interactable and
        /// the slot starts inactive. Select stores the slot in selectedCardSlot, shows its tooltip
        /// and, on gamepad, scrolls the view to it. Deselect clears the field and hides the
        /// tooltip. Right click opens the inspect dialog.
        /// </summary>
        CardSlotControl CopyCard(ScrollRect scrollView, CardInstanceControl card, Transform parent) {
            CardSlotControl slot = Instantiate(cardSlotPrefab, parent, false);
            CardInstanceControl cardCopy = card.CleanCopy(slot.pointer);
            cardCopy.SetOwner(card.ObtainStats().owner);
            cardCopy.ObtainStats().cardUsage = card.ObtainStats().cardUsage;
            cardCopy.ObtainView().SetScale(Vector3.one);
            cardCopy.ObtainView().ScrollRectParent(scrollView.viewport);
            cardCopy.ObtainView().SetDockedPosition(Vector3.zero, Vector3.zero, Vector3.zero, false);
            cardCopy.ObtainView().SetGlowColor(CardInstanceView.GlowColor.None);
            cardCopy.SetInteractable(false);
            slot.card = cardCopy;
            slot.gameObject.SetActive(false);

            slot.OnSelected.AddListener(() => {
                selectedCardSlot = slot;
                slot.card.ObtainView().ToggleTooltip(true);

                if (MainControl.MainPlayerInput().currentControlScheme == "Gamepad") {
                    ScrollViewFocusFunctions.FocusOnItem(scrollView, slot.gameObject.transform as RectTransform);
                }
            });
            slot.OnDeselected.AddListener(() => {
                selectedCardSlot = null;
                slot.card.ObtainView().ToggleTooltip(false);
            });
            slot.OnRightClick.AddListener(() => {
                ShowCardInspect(slot.card);
            });
            return slot;
        }

        /// <summary>
        /// Runs after any tab change. On gamepad it focuses the first Selectable in the new tab and
        /// scrolls to the top; with a mouse, focus is left alone.
        /// </summary>
        void OnTabClicked(string tag) {
            if (MainControl.IsGamepadOn()) {
                Selectable firstSelectable = tabController.SelectedTab.tabScrollContent.GetComponentsInChildren<Selectable>().FirstOrDefault();
                if (firstSelectable != null) {
                    EventSystem.current.SetSelectedGameObject(firstSelectable.gameObject);
                    tabController.SelectedTab.tabContent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1; // Start from top, not from bottom
                }
            }
        }

        /// <summary>
        /// With three enemies, index 0 wraps to 2.
        /// </summary>
        public void SwipeEnemyLeft() {
            SetEnemy(_currentEnemyIndex == 0 ? _enemies.Count - 1 : _currentEnemyIndex - 1);
        }

        /// <summary>
        /// With three enemies, (2 + 1) % 3 wraps index 2 to 0. With no enemies the modulo by zero
        /// throws, so at least one enemy is required.
        /// </summary>
        public void SwipeEnemyRight() {
            SetEnemy((_currentEnemyIndex + 1) % _enemies.Count);
        }

        /// <summary>
        /// Must run while _currentEnemyIndex still points at the outgoing enemy. On the first
        /// SetEnemy it hides enemy 0's slots, which are already inactive.
        /// </summary>
        void ClearCurrentEnemy() {
            _enemies[_currentEnemyIndex].deckCardSlots.ForEach(card => { card.gameObject.SetActive(false); });
            _enemies[_currentEnemyIndex].garbageCardSlots.ForEach(card => { card.gameObject.SetActive(false); });
        }

        /// <summary>
        /// Clearing selection first fires the focused slot's deselect listener, which hides its
        /// tooltip and nulls selectedCardSlot before that slot is deactivated. The index is not
        /// range-checked. Deck size sums Count over definition items: items with Count 3 and 2 give
        /// 5. This can differ from tabCardsCount, which counts the deck and hand slots built at
        /// init.
        /// </summary>
        public void SetEnemy(int index) {
            if (selectedCardSlot != null) {
                EventSystem.current.SetSelectedGameObject(null);
            }

            ClearCurrentEnemy();

            _currentEnemyIndex = index;

            CombatPlayerControl enemyData = CurrentEnemy().enemy;
            CombatPlayerStats enemyStats = CurrentEnemy().enemy.Model;
            characterImage.sprite = enemyData.Model.characterClass.characterImage;
            corporationImage.sprite = enemyData.Model.characterClass.corporationImage;
            characterHealthState.text = enemyStats.HP + "/" + enemyStats.MaxHP;
            characterShieldState.text = enemyStats.Shield.ToString();
            characterAPState.text = enemyStats.AP + "/" + enemyStats.MaxAP;
            characterCardsInHandState.text = string.Format("{0}/{1}", enemyData.CardsControl().Hand().CardsCount().ToString(), enemyStats.handSize);
            int deckCardsCount = 0;
            foreach (CardDefinitionItem card in enemyData.deckDefinition.cards) {
                deckCardsCount += card.Count;
            }

            characterDeckSizeState.text = deckCardsCount.ToString();
            _enemies[_currentEnemyIndex].deckCardSlots.ForEach(card => { card.gameObject.SetActive(true); });
            _enemies[_currentEnemyIndex].garbageCardSlots.ForEach(card => { card.gameObject.SetActive(true); });

            tabCardsCount.text = _enemies[_currentEnemyIndex].deckCardSlots.Count.ToString();
            tabGarbageCount.text = _enemies[_currentEnemyIndex].garbageCardSlots.Count.ToString();

            // Opens the Deck tab the first time, when no tab is selected yet.
            if (tabController.SelectedTab == null) {
                tabController.TabClicked("Deck");
            }

            if (MainControl.IsGamepadOn()) {
                CardSlotControl firstCard = tabController.SelectedTab.tabScrollContent.GetComponentInChildren<CardSlotControl>();
                // Clears focus when the open tab has no card slot for this enemy.
                EventSystem.current.SetSelectedGameObject(firstCard ? firstCard.gameObject : null);
            }

            tabController.SelectedTab.tabContent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1; // Start from top, not from bottom
        }

        EnemyRecord CurrentEnemy() {
            return _enemies[_currentEnemyIndex];
        }

        public void OnCloseBtnClick() {
            MainControl.DismissHelperScreen(null, true);
        }

        /// <summary>
        /// The dialog state is set from the card and its cardUsage before ActivateDialog shows it.
        /// </summary>
        public void ShowCardInspect(CardInstanceControl card) {
            DialogScreenHelper screen = MainControl.InitDialogScreenHelper<CardInspectControl>(cardInspectPrefab);
            CardInspectControl chooserView = screen.GetDialog<CardInspectControl>();
            chooserView.SetFromActiveState(card, card.ObtainStats().cardUsage);
            screen.ActivateDialog();
        }
    }
}
