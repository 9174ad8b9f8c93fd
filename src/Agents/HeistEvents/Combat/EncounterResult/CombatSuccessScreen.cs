/*
 * Shows the rewards after a won combat and lets the player upgrade cards or open the deck builder
 * before moving on. Initialize builds one outcome row for each loot item, applying each item to
 * global progress as it goes. It then adds one row for each unprocessed card upgrade, whose button
 * opens the upgrade helper screen. When that helper closes, OnResume receives its result, records
 * the chosen upgrade in the deck and refreshes the buttons. OnResume and OnPause subscribe and
 * unsubscribe the same input handlers in pairs, and Continue processes the collected upgrades and
 * finishes the active node.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.DeckBuilder;
using Agents.HeistEvents.Combat.Players;
using Agents.Misc;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers.CardUpgrade;
using static AlvoNia.GamepadLayout;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Cards;
using Logic.Heist;
using static Logic.Loot;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Combat;

namespace Agents.HeistEvents.Combat.EncounterResult
{
    public class CombatSuccessScreen : CALRIVAN.Generics.ScreenControl
    {
        public LootItemList lootItemList;
        /// <summary>
        /// Rewards passed to Initialize; UpdateButtons also checks them for a Card reward to decide
        /// whether the deck builder is offered.
        /// </summary>
        private Loot[] _lootItems;
        /// <summary>
        /// Snapshot taken in Initialize. Entry i matches _cardUpgradelootItemControls[i] because
        /// both are filled in the same loop order, and UpdateButtons depends on that alignment.
        /// </summary>
        private LootItemCardUpgrade[] _cardUpgrades;
        public ScrollRect contentScrollRect;
        public Transform contentItemList;
        public Button continueBtn;
        public Button deckbuilderBtn;
        public CardUpgradeScreenHelper upgradeHelper;
        public DeckBuilderControl deckBuilder;
        
        /// <summary>
        /// Set only at the end of Initialize. Before that, _lootItems and _cardUpgrades are null,
        /// so OnResume must not call UpdateButtons.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// True when a Card was rewarded or any card upgrade is pending. It controls the deck
        /// builder button, its gamepad icon and the gamepad deck builder action.
        /// </summary>
        private bool _showDeckbuilder;
        private List<LootItemControl> _cardUpgradelootItemControls = new List<LootItemControl>();
        public List<OutcomeListItemControl> outcomeListItems = new List<OutcomeListItemControl>();
        public OutcomeListItemControl outcomeListItemPrefab;

        public GamepadBarState mainGamepadBarState;
        public ControlInfo upgradeBarItem;
        public InputAction upgradeInputAction;
        public ControlInfo deckbuilderBarItem;
        public InputAction deckbuilderInputAction;
        public InputAction continueInputAction;

        /// <summary>
        /// Looks the three actions up once. OnResume adds handlers to these same instances and
        /// OnPause removes them.
        /// </summary>
        private void Awake()
        {
            base.Awake();
            deckbuilderInputAction = InputActions().FindAction("CombatSuccess/Deckbuilder");
            continueInputAction = InputActions().FindAction("CombatSuccess/Continue");
            upgradeInputAction = InputActions().FindAction("CombatSuccess/UpgradeCard");
        }

        public override void OnResume(ScreenResult result = null)
        {
            // The result comes from the card upgrade helper. An empty upgradeToId means no upgrade
            // was chosen, so nothing is recorded.
            if (result is CardUpgradeScreenHelper.UpgradeCompleteResult upgradeResult)
            {
                if (!string.IsNullOrEmpty(upgradeResult.upgradeToId))
                {
                    // Matches on the source card id only, so the first pending upgrade of that
                    // card is used. First throws if none matches.
                    LootItemCardUpgrade upgrade = _cardUpgrades.First(upgrade => upgrade.cardId == upgradeResult.upgradeFromId);
                    upgrade.upgradedToId = upgradeResult.upgradeToId;
                    upgrade.Process(MainControl, MainControl.GlobalProgress());
                    
                    PlayerDeckData playerDeckDataData = MainControl.CurrentProgressScope().GetDeckData(upgrade.deckId);
                    playerDeckDataData.UpgradeCard(upgrade.cardId, upgradeResult.upgradeToId);
                    if (upgrade.deckId == Constants.AlexPrimaryDeckId)
                    {
                        // Counts the records in this deck that have an upgrade. For example, 3
                        // upgraded records send the value 3 as an absolute stat (relative false),
                        // committed at once.
                        int count = playerDeckDataData.cardRecords.Sum(record => !string.IsNullOrEmpty(record.upgradedToId) ? 1 : 0);
                        MainControl.TrackStat("stats_cards_upgrade_count", relative: false, value: count, commit: true);
                    }
                }
            }
            
            if (_initialized)
            {
                UpdateButtons();
            }
            base.OnResume(result);
            
            // These subscriptions are undone in OnPause. Keeping them paired stops handlers piling
            // up over repeated pause and resume cycles, such as when the deck builder or upgrade
            // helper is opened and closed.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateCursor();
            InputActions().FindActionMap("CombatSuccess").Enable();
            deckbuilderInputAction.performed += OnDeckbuilder;
            continueInputAction.performed += OnContinue;
            upgradeInputAction.performed += OnUpgradeCard;
        }

        public override void OnPause()
        {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            // Disabling the map keeps these actions from firing while another screen sits on top.
            InputActions().FindActionMap("CombatSuccess").Disable();
            deckbuilderInputAction.performed -= OnDeckbuilder;
            continueInputAction.performed -= OnContinue;
            upgradeInputAction.performed -= OnUpgradeCard;
        }

        public void Initialize(Loot[] loot)
        {
            _lootItems = loot;
            // Upgrades come from all unprocessed loot in the current progress scope, not from the
            // loot argument.
            _cardUpgrades = MainControl.CurrentProgressScope().GetLoot().OfType<LootItemCardUpgrade>().Where(item => item.processed == false).ToArray();
            foreach (Loot lootItem in _lootItems)
            {
                OutcomeListItemControl lootItemControl = Instantiate(outcomeListItemPrefab, contentItemList);
                outcomeListItems.Add(lootItemControl);
                lootItemControl.SetSelectionListeners(OnListItemSelected, OnListItemDeselected);
                lootItemControl.SetLootItem(lootItemList, lootItem);
                // Each reward is applied to global progress as its row is created, so calling
                // Initialize a second time would apply the rewards again.
                MainControl.GlobalProgress().ApplyLootItem(MainControl, lootItem.LootItem());
            }

            foreach (LootItemCardUpgrade lootItemCardUpgrade in _cardUpgrades)
            {
                OutcomeListItemControl lootItemControl = Instantiate(outcomeListItemPrefab, contentItemList);
                outcomeListItems.Add(lootItemControl);
                lootItemControl.SetSelectionListeners(OnListItemSelected, OnListItemDeselected);
                // A Loot built here only so the row uses the card-upgrade prefab. Its lootValue
                // carries the card id and its characterId carries the deck id.
                lootItemControl.SetLootItem(lootItemList, new Loot()
                {
                    lootPositive = true,
                    lootType = LootType.CardUpgrade,
                    lootValue = lootItemCardUpgrade.cardId,
                    characterId = lootItemCardUpgrade.deckId
                });
                _cardUpgradelootItemControls.Add(lootItemControl.lootItemControl);
                // The lambda captures this iteration's upgrade, since a foreach variable is new on
                // each pass, so each row's button opens its own upgrade.
                lootItemControl.lootItemControl.actionBtn.onClick.AddListener(() =>
                {
                    UpgradeCard(lootItemCardUpgrade);
                });
            }
            
            // InitGamepadBar must run before UpdateButtons, which looks up the deck builder icon
            // in mainGamepadBarState.
            InitGamepadBar();
            UpdateButtons();
            continueBtn.onClick.AddListener(ContinueClicked);
            deckbuilderBtn.onClick.AddListener(DeckbuilderClicked);
            _initialized = true;
        }

        protected void OnDeckbuilder(InputAction.CallbackContext callbackContext)
        {
            // The gamepad action is ignored while the deck builder button is hidden.
            if (!_showDeckbuilder)
            {
                return;
            }
            DeckbuilderClicked();
        }

        protected void OnContinue(InputAction.CallbackContext callbackContext)
        {
            ContinueClicked();
        }

        protected void OnUpgradeCard(InputAction.CallbackContext callbackContext)
        {
            // Works on whatever is currently selected. If that object has no
            // OutcomeListItemControl, the press is ignored.
            OutcomeListItemControl itemControlSelected = MainControl.CurrentSelectedGameObject().GetComponent<OutcomeListItemControl>();
            if (itemControlSelected == null)
            {
                return;
            }
            if (itemControlSelected.lootItemControl.actionBtn == null)
            {
                return;
            }
            // Execute a button press
            ExecuteEvents.Execute(itemControlSelected.lootItemControl.actionBtn.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }

        private void DeckbuilderClicked()
        {
            // Gets the character by matching the active team's node name to a heist event name,
            // then taking that event's first human player.
            string eventNodeId = MainControl.HeistProgress().GetActiveTeam().activeDataNode.name;
            HeistEventDefinition eventDefinition = MainControl.GetCurrentHeistDefinition().events.Find(x => x.eventName == eventNodeId);
            string characterId = eventDefinition.combatDefinition.humanPlayers.First().character.characterId;
            MainControl.SetHelperScreen<DeckBuilderControl>(deckBuilder, deckBuilderControl =>
            {
                deckBuilderControl.initCharacterId = characterId;
            });
        }

        /// <summary>
        /// Recomputes deck builder visibility and enables only the upgrade buttons whose upgrade is
        /// still unprocessed. With a gamepad active, it also moves selection back to the first row.
        /// </summary>
        public void UpdateButtons()
        {
            bool hasCard = _lootItems.Any(lootItem => lootItem.lootType == LootType.Card);
            _showDeckbuilder = hasCard || _cardUpgrades.Length > 0;
            
            for (int i = 0; i < _cardUpgrades.Length; i++)
            {
                _cardUpgradelootItemControls[i].actionBtn.interactable = _cardUpgrades[i].processed == false;
            }
            

            deckbuilderBtn.gameObject.SetActive(_showDeckbuilder);
            if (MainControl.IsGamepadOn())
            {
                SetSelected(GetInitSelection());
            }
            // Finds the icon by the text id registered in InitGamepadBar.
            var deckbuilderButtonIcon = mainGamepadBarState.list.Find(icon => icon.textId == "combat_success_deckbuilder").iconControl;
            deckbuilderButtonIcon.gameObject.SetActive(_showDeckbuilder);
        }

        public void UpgradeCard(LootItemCardUpgrade upgrade)
        {
            MainControl.SetHelperScreen<CardUpgradeScreenHelper>(upgradeHelper).InitUpgrade(upgrade);
        }

        private void ContinueClicked()
        {
            // Process runs for every upgrade collected in Initialize, including those already
            // handled in OnResume, before the node is finished.
            _cardUpgrades.ToList().ForEach(upgrade => upgrade.Process(MainControl, MainControl.GlobalProgress()));
            MainControl.FinishActiveNode();
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            deckbuilderBtn.gameObject.SetActive(_showDeckbuilder);
            UpdateCursor();
        }

        /// <summary>
        /// All three cursor mode flags are off while a gamepad is in use and all on otherwise.
        /// OnControlsChanged repeats this on each device switch.
        /// </summary>
        private void UpdateCursor()
        {
            if (MainControl.IsGamepadOn())
            {
                MainControl.Cursor().SetCursorMode(false, false, false);
            }
            else
            {
                MainControl.Cursor().SetCursorMode(true, true, true);
            }
        }
        
        /// <summary>
        /// Gives the first outcome row when a gamepad is active. It returns null for mouse use or
        /// when there are no rows.
        /// </summary>
        public override GameObject GetInitSelection()
        {
            if (!MainControl.IsGamepadOn())
            {
                return null;
            }

            if (outcomeListItems.Count <= 0)
            {
                return null;
            }
            
            return outcomeListItems.First().gameObject;
        }
        
        /// <summary>
        /// Builds a four-entry gamepad bar. The upgrade entry starts disabled and is only enabled
        /// by OnListItemSelected.
        /// </summary>
        private void InitGamepadBar()
        {
            mainGamepadBarState = new GamepadBarState();
            upgradeBarItem = mainGamepadBarState.Add("CombatSuccess/UpgradeCard", "combat_success_upgrade_card", Side.Right);
            mainGamepadBarState.Add("UI/Navigate", "common_select", Side.Right);
            deckbuilderBarItem = mainGamepadBarState.Add("CombatSuccess/Deckbuilder", "combat_success_deckbuilder", Side.Right);
            mainGamepadBarState.Add("CombatSuccess/Continue", "combat_success_continue", Side.Right);
            gamepadLayout.AddState(mainGamepadBarState);

            upgradeBarItem.SetEnabled(false);
        }

        public void OnListItemSelected(OutcomeListItemControl outcomeListItemControl)
        {
            if (MainControl.IsGamepadOn())
            {
                // Scrolls the list so the row reached by gamepad navigation is visible.
                ScrollViewFocusFunctions.FocusOnItem(contentScrollRect, outcomeListItemControl.transform as RectTransform);
            }
            
            // The upgrade action is enabled only for an upgrade row whose button is still
            // interactable, meaning its upgrade is not yet processed.
            if (outcomeListItemControl.lootItem.lootType == LootType.CardUpgrade && outcomeListItemControl.lootItemControl.actionBtn.interactable)
            {
                upgradeBarItem.SetEnabled(true);
                upgradeInputAction.Enable();
            }
            else
            {
                upgradeBarItem.SetEnabled(false);
                upgradeInputAction.Disable();
            }
        }

        public void OnListItemDeselected(OutcomeListItemControl outcomeListItemControl)
        {
            // Any deselection disables the upgrade entry. A following selection turns it back on
            // if the new row qualifies.
            upgradeBarItem.SetEnabled(false);
            upgradeInputAction.Disable();
        }
    }
}
