/*
 * Runs a deck-building screen with one tab per character that has a state in the current progress
 * scope. Each tab has a grid of card slots and a list of chosen cards, and edits
 * CardDefinitionItem counts in memory until SaveDeck writes the deck back to progress. OnOpen
 * builds the gamepad bar and the per-card ScreenRecords, then shows the first character. OnResume
 * and OnPause attach and detach the input handlers, and OnResume also applies a finished card
 * upgrade. Switching tabs and exiting go through PendingChanges and the validity checks, which
 * open a confirm dialog instead of acting at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.DeckBuilder.CardsList;
using Agents.DeckBuilder.CardSlot;
using Agents.DeckBuilder.ConfirmDialog;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Agents.Main;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using Agents.UI.ScreenHelpers.CardUpgrade;
using Cards;
using Combat;
using FMODUnity;
using AlvoNia.Agents.UI.Components;
using static AlvoNia.GamepadLayout;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using JetBrains.Annotations;
using Logic.Heist;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Agents.DeckBuilder
{
    public class DeckBuilderControl : ScreenControl
    {
        /// <summary>
        /// Character shown by OnOpen. It must equal the characterId of a record with a valid state,
        /// because SetCharacter picks it with First, which throws when nothing matches.
        /// </summary>
        public string initCharacterId;

        public CharacterRecord[] characterRecords;

        /// <summary>
        /// Null until the first SetCharacter call. Almost every method reads its screenRecords,
        /// deck or state.deckId, so they must not run before OnOpen.
        /// </summary>
        private CharacterRecord _currentCharacter;

        /// <summary>
        /// Handle of the running LoadCards coroutine. SetCharacter stops the previous one before
        /// starting another, so two characters never load at once.
        /// </summary>
        private Coroutine _currentCharacterLoad;

        public TabController tabController;

        public DeckBuilderCardSlot cardSlotPrefab;

        public ScrollRect cardsList;

        public ScrollRect cardsGrid;

        public Color greenColor;

        public Color redColor;

        public TextMeshProUGUI currentCountTMP;

        public Translate characterClassNameTranslate;

        public Button saveBtn;

        public GameObject saveBtnTooltip;

        public Button backBtn;

        [CanBeNull]
        public StudioEventEmitter clickEmitter;

        [CanBeNull]
        public StudioEventEmitter clickDisabledEmitter;

        [CanBeNull]
        public StudioEventEmitter hoverEmitter;

        /// <summary>
        /// Set by a slot's OnSelected listener and cleared by its OnDeselected listener. The
        /// gamepad submit, remove, inspect and slot actions work on it.
        /// </summary>
        private DeckBuilderCardSlot _selectedSlot;

        /// <summary>
        /// Set only through SelectedListItem. OnSubmit and OnRemoveCard act on each selection field
        /// that is not null.
        /// </summary>
        private CardListItemControl _selectedListItem;

        public DeckBuilderConfirmDialogControl confirmDialog;

        public CardUpgradeScreenHelper upgradeHelper;

        public CardInspectControl cardInspectHelper;

        /// <summary>
        /// Built once in InitGamepadBar. The slot selection listener later enables or disables its
        /// upgrade and downgrade entries by id.
        /// </summary>
        private GamepadBarState _gamepadBarState;

        public ScrollRect scrollView;

        public global::AlvoNia.Agents.Common.CardSlotControl listPreviewSlot;

        /// <summary>
        /// Cached sum of all card counts for the current character. UpdateCounters refreshes it,
        /// and RemoveCard reads it to drop the list preview once the deck is empty.
        /// </summary>
        public int totalCount;

        public GameObject warningMissingGun;

        public override void OnOpen()
        {
            base.OnOpen();
            // The gamepad bar state must exist before any slot is selected, because the selection
            // listeners call _gamepadBarState.ById.
            InitGamepadBar();
            // Records must be built before SetCharacter, which looks up characterRecords and
            // enumerates their screenRecords.
            InitCharacters();
            SetCharacter(initCharacterId);
        }


        public override void OnResume(ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);
            // Each subscription made here has a matching unsubscription in OnPause. Subscribing
            // twice without a pause would run every handler twice per press.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            InputActions().FindActionMap("DeckBuilder").Enable();
            InputActions().FindAction("UI/Submit").performed += OnSubmit;
            InputActions().FindAction("UI/Cancel").performed += OnDismiss;
            InputActions().FindAction("UI/Toggle").Enable();
            InputActions().FindAction("UI/Toggle").performed += OnToggle;
            InputActions().FindAction("UI/Inspect").Enable();
            InputActions().FindAction("UI/Inspect").performed += OnInspectAction;
            InputActions().FindAction("DeckBuilder/RemoveCard").performed += OnRemoveCard;
            InputActions().FindAction("DeckBuilder/SlotAction").performed += OnSlotAction;
            ScreenRecord newSelected = null;
            // The upgrade helper returns an UpgradeCompleteResult. An empty upgradeToId means
            // nothing was upgraded, and the screen resumes unchanged.
            if (result is CardUpgradeScreenHelper.UpgradeCompleteResult upgradeResult && !String.IsNullOrEmpty(upgradeResult.upgradeToId))
            {
                // The loot item is marked with the chosen target and processed against global
                // progress. FindUpgradeLoot returns the most recent matching item.
                LootItemCardUpgrade upgradeLoot = FindUpgradeLoot(upgradeResult.upgradeFromId);
                upgradeLoot.upgradedToId = upgradeResult.upgradeToId;
                upgradeLoot.Process(MainControl, MainControl.GlobalProgress());
                ScreenRecord screenRecordFrom = _currentCharacter.screenRecords[upgradeResult.upgradeFromId];
                ScreenRecord screenRecordTo = _currentCharacter.screenRecords[upgradeResult.upgradeToId];
                // The count and limit move from the old card to its upgrade, and the old card is
                // hidden with both values at zero. For example, a card at count 2 and limit 3
                // becomes count 0 and limit 0, and the upgrade gets 2 and 3, so the deck total
                // stays the same.
                screenRecordTo.cardDefinition.Count = screenRecordFrom.cardDefinition.Count;
                screenRecordTo.cardDefinition.Limit = screenRecordFrom.cardDefinition.Limit;
                screenRecordTo.cardDefinition.Visible = true;
                screenRecordFrom.cardDefinition.Count = 0;
                screenRecordFrom.cardDefinition.Limit = 0;
                screenRecordFrom.cardDefinition.Visible = false;
                // UpgradedToId on the old card is what PendingChanges compares, and what
                // DowngradeCard later uses to find the original card again.
                screenRecordFrom.cardDefinition.UpgradedToId = upgradeResult.upgradeToId;
                screenRecordFrom.RecordUpdated(_currentCharacter.CheckDowngrade(screenRecordFrom.cardDefinition.cardPrefab.cardId));
                screenRecordTo.RecordUpdated(_currentCharacter.CheckDowngrade(screenRecordTo.cardDefinition.cardPrefab.cardId));
                // The upgraded card's slot is initialised now instead of waiting for LoadCards, so
                // it is drawn straight away. Sort and the forced layout rebuild then place it in
                // the grid at once.
                screenRecordTo.slotControl.InitializeCard(cardsGrid.viewport);
                Sort();
                LayoutRebuilder.ForceRebuildLayoutImmediate(cardsGrid.content);
                if (_currentCharacter.state.deckId == Constants.AlexPrimaryDeckId)
                {
                    // Counts every record of this deck that has a non-empty UpgradedToId. With
                    // three upgraded cards, the stat receives 3.
                    int upgradedCardCount = _currentCharacter.screenRecords.Sum(record => String.IsNullOrEmpty(record.Value.cardDefinition.UpgradedToId) ? 0 : 1);
                    MainControl.TrackStat("stats_cards_upgrade_count", false, upgradedCardCount);
                }
                newSelected = screenRecordTo;
            }
            if (MainControl.IsGamepadOn() && newSelected != null)
            {
                // Under gamepad control, focus moves to the newly upgraded card's slot.
                SetSelected(newSelected.slotControl.gameObject);
            }
            UpdateCursor();
        }

        public override void OnPause()
        {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            InputActions().FindActionMap("DeckBuilder").Disable();
            InputActions().FindAction("UI/Submit").performed -= OnSubmit;
            InputActions().FindAction("UI/Cancel").performed -= OnDismiss;
            InputActions().FindAction("UI/Toggle").Disable();
            InputActions().FindAction("UI/Toggle").performed -= OnToggle;
            InputActions().FindAction("UI/Inspect").Disable();
            InputActions().FindAction("UI/Inspect").performed -= OnInspectAction;
            InputActions().FindAction("DeckBuilder/RemoveCard").performed -= OnRemoveCard;
            InputActions().FindAction("DeckBuilder/SlotAction").performed -= OnSlotAction;
        }

        public override void OnClose()
        {
            base.OnClose();
            StopCoroutine(_currentCharacterLoad);
            ClearRecords();
            InputActions().FindActionMap("DeckBuilder").Disable();
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        /// <summary>
        /// Switches between gamepad and mouse modes. The back and save buttons are shown only in
        /// mouse mode, because the gamepad reaches them through the bar actions. With a gamepad and
        /// nothing selected, the first Selectable in the grid gets focus.
        /// </summary>
        private void UpdateCursor()
        {
            if (MainControl.IsGamepadOn())
            {
                MainControl.Cursor().SetCursorMode(false, false, false);
                if (EventSystem.current.currentSelectedGameObject == null)
                {
                    SetSelected(cardsGrid.content.GetComponentInChildren<Selectable>().gameObject);
                }

                backBtn.gameObject.SetActive(false);
                saveBtn.gameObject.SetActive(false);
            }
            else
            {
                MainControl.Cursor().SetCursorMode(true, true, true);
                backBtn.gameObject.SetActive(true);
                saveBtn.gameObject.SetActive(true);
            }
        }

        private void OnSubmit(InputAction.CallbackContext ctx)
        {
            if (_selectedSlot != null)
            {
                AddCard(_selectedSlot.record);
            }

            if (_selectedListItem != null)
            {
                AddCard(_selectedListItem.record);
            }
        }

        private void OnToggle(InputAction.CallbackContext ctx)
        {
            float value = ctx.ReadValue<float>();
            // The sign of the axis value picks the direction, and the ends wrap. With 3 tabs and
            // the last one selected, +1 gives index 3, which wraps to 0. With the first selected,
            // -1 gives -1, which wraps to 2.
            int index = tabController.tabs.IndexOf(tabController.SelectedTab) + (value > 0f ? 1 : -1);
            if (index < 0)
            {
                index = tabController.tabs.Count - 1;
            }

            if (index == tabController.tabs.Count)
            {
                index = 0;
            }

            TabController.TabItem newTab = tabController.tabs[index];
            // CheckSwitch returns false when it opens the confirm dialog. The switch then happens
            // only from the dialog's callbacks.
            if (CheckSwitch(newTab.tabTag))
            {
                SetCharacter(newTab.tabTag);
            }
        }

        private void OnInspectAction(InputAction.CallbackContext callbackContext)
        {
            // Only the press frame counts, so holding the button does not open the inspect dialog
            // again.
            if (!callbackContext.action.WasPressedThisFrame())
            {
                return;
            }

            if (_selectedSlot != null)
            {
                // The deckId is written onto the card's stats before inspecting. ShowCardDetails
                // copies it onto the clone, so the inspected card reflects this character's deck.
                _selectedSlot.slot.card.ObtainStats().deckId = _currentCharacter.state.deckId;
                ShowCardDetails(_selectedSlot.slot.card);
            }
            else if (_selectedListItem != null)
            {
                _selectedListItem.record.cardInstanceControl.ObtainStats().deckId = _currentCharacter.state.deckId;
                ShowCardDetails(_selectedListItem.record.cardInstanceControl);
            }
        }

        private void ShowCardDetails(CardInstanceControl cardPrefab)
        {
            DialogScreenHelper helper = MainControl.InitDialogScreenHelper(cardInspectHelper);
            CardInspectControl inspectDialog = helper.GetDialog<CardInspectControl>();
            // The clone is parented to the dialog's placeholder. AfterInstantiate is given the
            // source instance so the clone can finish setup from it.
            CardInstanceControl clone = Instantiate(cardPrefab, inspectDialog.cardPlaceholder);
            clone.AfterInstantiate(cardPrefab);
            clone.ObtainStats().deckId = cardPrefab.ObtainStats().deckId;
            inspectDialog.SetFromInactiveState(clone);
            helper.ActivateDialog();
        }

        private void OnRemoveCard(InputAction.CallbackContext ctx)
        {
            if (_selectedSlot != null)
            {
                RemoveCard(_selectedSlot.record);
            }

            if (_selectedListItem != null)
            {
                RemoveCard(_selectedListItem.record);
            }
        }

        private void OnSlotAction(InputAction.CallbackContext ctx)
        {
            if (_selectedSlot == null)
            {
                if (clickDisabledEmitter != null)
                {
                    clickDisabledEmitter.Play();
                }

                return;
            }

            // When both buttons could apply, upgrade wins over reset. With neither visible, only
            // the disabled click sound plays.
            if (_selectedSlot.upgradeButton.gameObject.activeSelf)
            {
                if (clickEmitter != null)
                {
                    clickEmitter.Play();
                }

                UpgradeCard(_selectedSlot.record);
            }
            else if(_selectedSlot.resetButton.gameObject.activeSelf)
            {
                
                if (clickEmitter != null)
                {
                    clickEmitter.Play();
                }

                DowngradeCard(_selectedSlot.record);
            }
            else if (clickDisabledEmitter != null)
            {
                clickDisabledEmitter.Play();
            }
        }

        private void OnDismiss(InputAction.CallbackContext ctx)
        {
            if (!ctx.action.WasPressedThisFrame())
            {
                return;
            }

            // The action is reset before leaving, so the same Cancel press does not carry over to
            // the next screen.
            ctx.action.Reset();
            Exit();
        }

        public void TabToggleCharacter(String characterId)
        {
            if (CheckSwitch(characterId))
            {
                SetCharacter(characterId);
            }
        }

        /// <summary>
        /// Does nothing if this character is already shown. Otherwise it hides the old record,
        /// shows the new one, and initialises card visuals in two stages. check is not read here,
        /// and CheckSwitch decides before this is called.
        /// </summary>
        public void SetCharacter(String characterId, Boolean check = true)
        {
            if (_currentCharacter != null)
            {
                if (_currentCharacter.characterId == characterId)
                {
                    return;
                }

                if (MainControl.IsGamepadOn())
                {
                    // Focus is cleared before hiding, so no hidden slot stays selected.
                    SetSelected(null);
                }

                _currentCharacter.Hide(this);
            }

            _currentCharacter = characterRecords.First(record => record.characterId == characterId);
            _currentCharacter.Show(this);
            LayoutRebuilder.ForceRebuildLayoutImmediate(cardsGrid.content);

            int loaded = 0;
            // Up to the first ten initialised records get their card visuals built now, so the
            // visible part of the grid appears at once. Records that are not initialised are
            // skipped and do not count toward the ten.
            foreach (KeyValuePair<String, ScreenRecord> scrRecord in _currentCharacter.screenRecords)
            {
                ScreenRecord screenRecord = scrRecord.Value;
                if (!screenRecord.initialized)
                {
                    continue;
                }

                loaded++;
                screenRecord.slotControl.InitializeCard(cardsGrid.viewport);

                if (loaded == 10)
                {
                    break;
                }
            }

            if (_currentCharacterLoad != null)
            {
                StopCoroutine(_currentCharacterLoad);
            }

            // LoadCards initialises the remaining slots one per frame.
            _currentCharacterLoad = StartCoroutine(LoadCards());
            characterClassNameTranslate.SetTextId("characters." + _currentCharacter.characterId + ".texts.character_class");
            tabController.TabClicked(characterId);

            if (MainControl.IsGamepadOn())
            {
                SetSelected(GetInitSelection());
            }
            else
            {
                // With a mouse the list scrolls to the top. With a gamepad, selecting the first
                // grid slot moves the view instead.
                scrollView.verticalNormalizedPosition = 1;
            }

            UpdateCounters();
        }

        private Boolean CheckSwitch(String newCharacterId)
        {
            // Switching is allowed without a prompt only when nothing is unsaved, the total equals
            // the card limit, and the gun rule holds.
            bool cardCintIsValid = ValidateCardCount();
            bool wernerIsValid = ValidateWernerGun();
            if (PendingChanges() || !cardCintIsValid || !wernerIsValid)
            {
                DialogScreenHelper helper = MainControl.InitDialogScreenHelper(confirmDialog);
                DeckBuilderConfirmDialogControl dialog = helper.GetDialog<DeckBuilderConfirmDialogControl>();
                
                // Saving writes the deck and dismisses the dialog, then switches. This
                // SetCharacter call uses the default check argument.
                UnityAction onSaveAction = () =>
                {
                    SaveDeck();
                    SetCharacter(newCharacterId);
                };
                UnityAction onNotSaveAction = () =>
                {
                    // Discarding restores count, limit, upgrade target and visibility for every
                    // record from the stored deck definition, then closes the dialog and switches.
                    // ById must find each card id, or the lookup result is null.
                    DeckDefinition deckDefintion = MainControl.GetDeckDefinition(_currentCharacter.state.deckId);
                    foreach (ScreenRecord screenRecord in _currentCharacter.screenRecords.Values)
                    {
                        screenRecord.cardDefinition.Count = deckDefintion.ById(screenRecord.cardDefinition.cardPrefab.cardId).Count;
                        screenRecord.cardDefinition.Limit = deckDefintion.ById(screenRecord.cardDefinition.cardPrefab.cardId).Limit;
                        screenRecord.cardDefinition.UpgradedToId = deckDefintion.ById(screenRecord.cardDefinition.cardPrefab.cardId).UpgradedToId;
                        screenRecord.cardDefinition.Visible = deckDefintion.ById(screenRecord.cardDefinition.cardPrefab.cardId).Visible;
                    }

                    MainControl.DismissHelperScreen();
                    SetCharacter(newCharacterId, false);
                };
                dialog.SetDialog(onSaveAction, onNotSaveAction);
                // Saving is offered only for a valid deck. An invalid deck can only be discarded
                // or left open.
                dialog.confirmBtn.interactable = cardCintIsValid && wernerIsValid;
                helper.ActivateDialog();
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each character, looks up its state in the registry's current state scheme. A
        /// character without a state has its tab hidden and removed from tabController.tabs, so
        /// OnToggle cannot cycle to it. Otherwise the character's deck is loaded, and one
        /// ScreenRecord is created per card and keyed by cardId. A second card with the same id
        /// overwrites the record but adds a second entry to cardIds.
        /// </summary>
        private void InitCharacters()
        {
            String characterStateschemeId = MainControl.CurrentProgressScope().GetCurrentCharacterStateId();
            CharacterStateDefinition characterStateDefinition = MainControl.characterStateRegistry.states[characterStateschemeId];
            foreach (CharacterRecord record in characterRecords)
            {
                String characterId = record.characterId;
                record.state = characterStateDefinition.states.FirstOrDefault(state => state.characterId == characterId);
                bool valid = record.state != null;
                record.tabControl.gameObject.SetActive(valid);
                int tabIndex = tabController.tabs.FindIndex(tab => tab.tabTag == characterId);
                if (!valid)
                {
                    tabController.tabs.RemoveAt(tabIndex);
                    continue;
                }

                record.mainControl = MainControl;
                record.deck = MainControl.GetDeckDefinition(record.state.deckId);
                foreach (CardDefinitionItem cardDefinition in record.deck.cards)
                {
                    string cardId = cardDefinition.cardPrefab.cardId;
                    record.screenRecords[cardId] = new ScreenRecord()
                    {
                        deckBuilderControl = this,
                        cardDefinition = cardDefinition,
                        characterRecord = record
                    };
                    record.cardIds.Add(cardId);
                }
            }
            scrollView.verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// Destroys each record's card instance and list item, drops the slot reference, and
        /// empties every character's record map. OnClose calls it after stopping the loading
        /// coroutine, so LoadCards cannot touch the destroyed records.
        /// </summary>
        private void ClearRecords()
        {
            foreach (CharacterRecord record in characterRecords)
            {
                foreach (KeyValuePair<String, ScreenRecord> scrRecord in record.screenRecords)
                {
                    Destroy(scrRecord.Value.cardInstanceControl);
                    if (scrRecord.Value.listItemControl != null)
                    {
                        Destroy(scrRecord.Value.listItemControl.gameObject);
                    }

                    scrRecord.Value.slotControl = null;
                }

                record.screenRecords.Clear();
            }
        }

        public void SaveDeck()
        {
            // The in-memory deck is converted with ToDeckData and stored under the character's
            // deckId before progress is saved, so PendingChanges then finds no differences.
            MainControl.CurrentProgressScope().SetDeck(_currentCharacter.state.deckId, _currentCharacter.deck.ToDeckData());
            MainControl.SaveProgress();
            MainControl.DismissHelperScreen();
        }

        public bool AddCard(ScreenRecord record)
        {
            CardDefinitionItem cardDefinition = record.cardDefinition;
            // Three limits apply: the whole deck must be under the character's CardLimit, the card
            // must be under Constants.SingleCardLimit, and its count must be below its own Limit.
            // A card at count 2 with Limit 2 is refused with the disabled sound.
            if (GetCardsCount() >= _currentCharacter.CardLimit() || cardDefinition.Count >= Constants.SingleCardLimit || !(cardDefinition.Limit > cardDefinition.Count))
            {
                if (clickDisabledEmitter != null)
                {
                    clickDisabledEmitter.Play();
                }
                return false;
            }

            cardDefinition.Count += 1;
            UpdateCounters();
            // CheckDowngrade tells the record whether its card can currently be downgraded, so its
            // slot and list item can update.
            record.RecordUpdated(_currentCharacter.CheckDowngrade(cardDefinition.cardPrefab.cardId));

            if (clickEmitter != null)
            {
                clickEmitter.Play();
            }

            return true;
        }

        public bool RemoveCard(ScreenRecord record)
        {
            lock (this)
            {
                CardDefinitionItem cardDefinition = record.cardDefinition;
                // Relies on the record having a list item, so only records set up through
                // InitializeScreenRecord may be passed here. The check whether it is focused
                // happens before the count changes.
                GameObject gameObject = record.listItemControl.gameObject;
                bool selected = EventSystem.current.currentSelectedGameObject == gameObject;
                if (cardDefinition.Count == 0)
                {
                    if (clickDisabledEmitter != null)
                    {
                        clickDisabledEmitter.Play();
                    }

                    return false;
                }

                cardDefinition.Count -= 1;
                UpdateCounters();
                if (cardDefinition.Count == 0)
                {
                    // A list entry at zero that had gamepad focus passes focus to a neighbour. The
                    // default is the item below. For the last of several items it is the item
                    // above, and for a single item it is the control to the left. For example,
                    // with 3 items, removing the one at index 2 gives 2 + 1 == 3, so focus moves
                    // up.
                    if (MainControl.IsGamepadOn() && selected)
                    {
                        List<CardListItemControl> items = gameObject.transform.parent.GetComponentsInChildren<CardListItemControl>().ToList();

                        int index = items.IndexOf(record.listItemControl);
                        int count = items.Count;
                        Vector3 direction = Vector3.down;
                        if (count == 1)
                        {
                            direction = Vector3.left;
                        }
                        else if (index + 1 == count)
                        {
                            direction = Vector3.up;
                        }

                        Selectable other = record.listItemControl.GetComponent<Button>().FindSelectable(direction);
                        SetSelected(other != null ? other.gameObject : null);
                    }
                }

                // The preview panel is hidden once the deck holds no cards.
                if (totalCount == 0)
                {
                    SelectedListItem(null);
                }

                record.RecordUpdated(_currentCharacter.CheckDowngrade(cardDefinition.cardPrefab.cardId));

                if (clickEmitter != null)
                {
                    clickEmitter.Play();
                }

                return true;
            }
        }

        /// <summary>
        /// Sums the counts of all the current character's records, including hidden ones, whose
        /// count is kept at 0.
        /// </summary>
        private int GetCardsCount()
        {
            int count = 0;
            foreach (ScreenRecord screenRecord in _currentCharacter.screenRecords.Values)
            {
                count += screenRecord.cardDefinition.Count;
            }

            return count;
        }

        /// <summary>
        /// Both validity checks run together. The counter colour reflects only the card count,
        /// while the save button, its tooltip and the missing-gun warning depend on both checks.
        /// For a limit of 20 with 18 cards, the counter reads 18 / 20 in red and saving is
        /// disabled.
        /// </summary>
        private void UpdateCounters()
        {
            bool cardCountIsValid = ValidateCardCount();
            bool wernerGunValid = ValidateWernerGun();
            totalCount = GetCardsCount();
            currentCountTMP.text = $"{totalCount} / {_currentCharacter.CardLimit()}";
            currentCountTMP.color = cardCountIsValid ? greenColor : redColor;
            bool validAll = cardCountIsValid && wernerGunValid;
            saveBtn.interactable = validAll;
            saveBtnTooltip.SetActive(!validAll);
            warningMissingGun.SetActive(!wernerGunValid);
        }

        /// <summary>
        /// Only visible cards get a slot. The listeners below capture both slotInstance and record,
        /// so each slot always acts on its own card.
        /// </summary>
        private void InitializeSlotItem(CharacterRecord characterRecord, ScreenRecord record)
        {
            if (!record.cardDefinition.Visible)
            {
                return;
            }

            DeckBuilderCardSlot slotInstance = Instantiate(cardSlotPrefab, cardsGrid.content);
            record.slotControl = slotInstance;
            slotInstance.slot.OnSelected.AddListener(() =>
            {
                _selectedSlot = slotInstance;
                if (record.cardInstanceControl != null)
                {
                    record.cardInstanceControl.ObtainView().ToggleTooltip(true);
                }

                if (MainControl.IsGamepadOn())
                {
                    ScrollViewFocusFunctions.FocusOnItem(cardsGrid, _selectedSlot.transform as RectTransform);
                    Debug.Log("Focusing on " + _selectedSlot.record.cardDefinition.cardPrefab.cardId);
                }
                String cardId = record.cardDefinition.cardPrefab.cardId;
                // The bar offers downgrade when the card can be downgraded. Otherwise it offers
                // upgrade, but only in the Playtest environment or when an upgrade loot item
                // exists for this card.
                bool downgradable = _currentCharacter.CheckDowngrade(cardId);
                _gamepadBarState.ById("deckbuilder_downgrade_card").SetEnabled(downgradable);
                _gamepadBarState.ById("deckbuilder_upgrade_card").SetEnabled(!downgradable && (MainControl.env == MainControl.Environment.Playtest || FindUpgradeLoot(cardId) != null));
            });
            slotInstance.slot.OnDeselected.AddListener(() =>
            {
                _selectedSlot = null;
                if (record.cardInstanceControl != null)
                {
                    record.cardInstanceControl.ObtainView().ToggleTooltip(false);
                }
            });
            slotInstance.slot.OnLeftClick.AddListener(() => { AddCard(record); });
            slotInstance.slot.OnRightClick.AddListener(() =>
            {
                DialogScreenHelper helper = MainControl.InitDialogScreenHelper(cardInspectHelper);
                CardInspectControl inspectDialog = helper.GetDialog<CardInspectControl>();
                CardInstanceControl clone = Instantiate(record.cardDefinition.cardPrefab, inspectDialog.cardPlaceholder);
                clone.AfterInstantiate(record.cardDefinition.cardPrefab);
                clone.ObtainStats().deckId = _currentCharacter.state.deckId;
                inspectDialog.SetFromInactiveState(clone);
                helper.ActivateDialog();
            });
            // InitSlot receives the upgrade and downgrade handlers for the slot's own buttons.
            // OnSlotAction calls the same methods from the gamepad.
            slotInstance.InitSlot(record, UpgradeCard, DowngradeCard);
            slotInstance.record = record;
        }

        private void InitializeListItem(CharacterRecord characterRecord, ScreenRecord screenRecord)
        {
            // The list item comes from the character's own prefab and goes into the shared list
            // content.
            CardListItemControl itemInstance = Instantiate(characterRecord.listItemPrefab, cardsList.content);
            itemInstance.SetCard(screenRecord);
            screenRecord.listItemControl = itemInstance;
        }

        public override GameObject GetInitSelection()
        {
            if (MainControl.IsGamepadOn())
            {
                // The first Selectable under the grid content, which is the first slot in sibling
                // order after Sort.
                return cardsGrid.content.GetComponentInChildren<Selectable>().gameObject;
            }

            return null;
        }

        /// <summary>
        /// Only one preview is shown at a time. The old one is removed before the new preview is
        /// re-parented under listPreviewSlot.pointer, and passing null just hides the panel.
        /// </summary>
        public void SelectedListItem(CardListItemControl cardListItemControl)
        {
            if (_selectedListItem != null)
            {
                _selectedListItem.RemovePreview();
            }

            _selectedListItem = cardListItemControl;

            bool show = _selectedListItem != null;
            if (show)
            {
                Component preview = _selectedListItem.GetPreview();
                preview.transform.SetParent(listPreviewSlot.pointer, false);
                preview.gameObject.SetActive(true);
            }

            listPreviewSlot.gameObject.SetActive(show);
        }

        public void Exit()
        {
            // Unlike CheckSwitch, the prompt here depends only on PendingChanges. Validity affects
            // only whether saving is allowed.
            if (PendingChanges())
            {
                DialogScreenHelper helper = MainControl.InitDialogScreenHelper(confirmDialog);
                DeckBuilderConfirmDialogControl dialog = helper.GetDialog<DeckBuilderConfirmDialogControl>();
                // Both branches call DismissHelperScreen twice in total, and SaveDeck makes one of
                // the calls in the save branch.
                UnityAction onSaveAction = () =>
                {
                    SaveDeck();
                    MainControl.DismissHelperScreen();
                };
                UnityAction onNotSaveAction = () =>
                {
                    MainControl.DismissHelperScreen();
                    MainControl.DismissHelperScreen();
                };
                dialog.SetDialog(onSaveAction, onNotSaveAction);
                dialog.confirmBtn.interactable = ValidateCardCount() && ValidateWernerGun();
                helper.ActivateDialog();
                return;
            }

            MainControl.DismissHelperScreen();
        }

        /// <summary>
        /// Walks the stored deck's cards and compares only count and upgradedToId with the
        /// in-memory deck. A change to Limit or Visible alone does not count as pending. The
        /// comparison is driven by the stored records, so a card missing from them is never
        /// checked.
        /// </summary>
        public Boolean PendingChanges()
        {
            PlayerDeckData serializedDeck = MainControl.CurrentProgressScope().GetDeckData(_currentCharacter.state.deckId);
            PlayerDeckData newData = _currentCharacter.deck.ToDeckData();
            foreach (PlayerDeckData.CardDefinitionItemData cardDefinition in serializedDeck.cardRecords)
            {
                PlayerDeckData.CardDefinitionItemData newDef = newData.ById(cardDefinition.cardId);
                if (newDef.count != cardDefinition.count)
                {
                    return true;
                }

                if (newDef.upgradedToId != cardDefinition.upgradedToId)
                {
                    return true;
                }
            }

            return false;
        }

        private void InitGamepadBar()
        {
            // Both SlotAction entries share one input action. The slot selection listener enables
            // exactly one of them, matching what OnSlotAction will do.
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add("UI/Cancel", "deckbuilder_exit", Side.Left);
            _gamepadBarState.Add("UI/Toggle", "common_switch_tabs", Side.Right);
            _gamepadBarState.Add("UI/Inspect", "common_inspect_card", Side.Right);
            _gamepadBarState.Add("DeckBuilder/SlotAction", "deckbuilder_upgrade_card", Side.Right);
            _gamepadBarState.Add("DeckBuilder/SlotAction", "deckbuilder_downgrade_card", Side.Right);
            _gamepadBarState.Add("DeckBuilder/RemoveCard", "deckbuilder_remove", Side.Right);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", Side.Right);
            _gamepadBarState.Add("UI/Submit", "deckbuilder_add", Side.Right);
            gamepadLayout.AddState(_gamepadBarState);
        }

        public void UpgradeCard(ScreenRecord record)
        {
            String cardId = record.cardDefinition.cardPrefab.cardId;
            // The current loot item for this card is reused. Otherwise one is created and added to
            // progress first. The upgrade helper's result comes back through OnResume.
            LootItemCardUpgrade lootItemCardUpgrade = FindUpgradeLoot(cardId);
            if (lootItemCardUpgrade == null)
            {
                lootItemCardUpgrade = new LootItemCardUpgrade(_currentCharacter.state.deckId, cardId);
                MainControl.CurrentProgressScope().AddLootItem(lootItemCardUpgrade);
            }
            MainControl.SetHelperScreen(upgradeHelper).InitUpgrade(lootItemCardUpgrade);
        }

        public void DowngradeCard(ScreenRecord upgradedCardRecord)
        {
            // The original is the record whose UpgradedToId names this card, and First throws if
            // no such record exists. The values then move back the same way OnResume moved them
            // forward.
            ScreenRecord originalCardRecord = _currentCharacter.screenRecords.Values.First(screenRecord => screenRecord.cardDefinition.UpgradedToId == upgradedCardRecord.cardDefinition.cardPrefab.cardId);
            int count = upgradedCardRecord.cardDefinition.Count;
            int limit = upgradedCardRecord.cardDefinition.Limit;

            originalCardRecord.cardDefinition.Count = count;
            originalCardRecord.cardDefinition.Limit = limit;
            originalCardRecord.cardDefinition.Visible = true;
            originalCardRecord.cardDefinition.UpgradedToId = null;
            upgradedCardRecord.cardDefinition.Count = 0;
            upgradedCardRecord.cardDefinition.Limit = 0;
            upgradedCardRecord.cardDefinition.Visible = false;
            upgradedCardRecord.cardDefinition.UpgradedToId = null;
            originalCardRecord.RecordUpdated(_currentCharacter.CheckDowngrade(originalCardRecord.cardDefinition.cardPrefab.cardId));
            upgradedCardRecord.RecordUpdated(_currentCharacter.CheckDowngrade(upgradedCardRecord.cardDefinition.cardPrefab.cardId));
            // The original's slot is initialised, sorted and laid out at once so it reappears in
            // place, and with a gamepad it takes focus.
            originalCardRecord.slotControl.InitializeCard(cardsGrid.viewport);
            Sort();

            LayoutRebuilder.ForceRebuildLayoutImmediate(cardsGrid.content);
            if (MainControl.IsGamepadOn())
            {
                SetSelected(originalCardRecord.slotControl.gameObject);
            }
        }

        private LootItemCardUpgrade FindUpgradeLoot(string cardId)
        {
            // LastOrDefault picks the most recently added matching item, or null when the card has
            // no upgrade loot.
            return MainControl.CurrentProgressScope().GetLoot().OfType<LootItemCardUpgrade>().LastOrDefault(item => item.cardId == cardId);
        }

        private void RefreshRecords()
        {
            foreach (ScreenRecord record in _currentCharacter.screenRecords.Values)
            {
                record.RecordUpdated(_currentCharacter.CheckDowngrade(record.cardDefinition.cardPrefab.cardId));
            }

            UpdateCounters();
            Sort();
        }

        private bool Downgradable()
        {
            return MainControl.env == MainControl.Environment.Playtest;
        }

        public void InitializeScreenRecord(CharacterRecord characterRecord, ScreenRecord screenRecord)
        {
            if (!screenRecord.cardDefinition.Visible)
            {
                return;
            }
            // Instantiate copies the active flag of the source object, so slots and list items
            // created from these prefabs start inactive.
            characterRecord.listItemPrefab.gameObject.SetActive(false);
            cardSlotPrefab.gameObject.SetActive(false);
            InitializeSlotItem(characterRecord, screenRecord);
            InitializeListItem(characterRecord, screenRecord);
            // Marks the record as having a slot and list item. SetCharacter's first batch and Sort
            // consider only marked records.
            screenRecord.initialized = true;
        }

        public void Sort()
        {
            // Sibling order follows the enumeration order of screenRecords, so slots and list
            // items line up in the same sequence. The list item's index counts only the
            // initialised records before it.
            List<ScreenRecord> orderedRecords = _currentCharacter.screenRecords.Values.Where(record => record.initialized).ToList();
            for (int i = 0; i < orderedRecords.Count; i++)
            {
                orderedRecords[i].slotControl.transform.SetSiblingIndex(i);
                if (orderedRecords[i].listItemControl != null)
                {
                    orderedRecords[i].listItemControl.transform.SetSiblingIndex(i);
                }
            }
        }

        private bool ValidateCardCount()
        {
            // Requires an exact match, so a deck below the limit is as invalid as one above it.
            return GetCardsCount() == _currentCharacter.CardLimit();
        }

        private bool ValidateWernerGun()
        {
            // Only the character whose id is Constants.WernerCharacterId has this rule, and that
            // deck needs at least one Gun card with a count above zero. Every other character
            // passes.
            return _currentCharacter.characterId != Constants.WernerCharacterId || _currentCharacter.deck.cards.Any(card => card.cardPrefab.Model.type == CardInstanceStats.CardType.Gun && card.Count > 0);
        }

        private IEnumerator LoadCards()
        {
            // The character is captured once. SetCharacter stops this coroutine before switching,
            // so the loop always stays on the character it started with.
            CharacterRecord character = _currentCharacter;

            int loaded = 0;
            for (int i = 0; i < character.screenRecords.Count; i++)
            {
                ScreenRecord screenRecord = character.screenRecords.ElementAt(i).Value;
                // Skips cards without a slot, which are not visible, and slots SetCharacter
                // already initialised.
                if (screenRecord.slotControl == null || screenRecord.slotControl.cardInitialized)
                {
                    continue;
                }

                loaded++;
                screenRecord.slotControl.InitializeCard(cardsGrid.viewport);

                // loaded is reset after each card, so the loop yields after every initialised card
                // and builds one per frame. Skipped records cost no frame.
                if (loaded != 1)
                {
                    continue;
                }

                loaded = 0;
                yield return null;
            }

            yield return null;
        }
    }
}
