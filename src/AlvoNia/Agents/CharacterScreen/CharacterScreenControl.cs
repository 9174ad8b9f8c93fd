/*
 * Drives a character screen: it picks a character record, hands it to the stats panel, switches
 * tabs, and guards leaving the screen when a deck has the wrong card count. OnOpen builds the
 * gamepad bar state, hides tabs for characters absent from the current character state definition,
 * and selects the initial character. OnResume and OnPause add and remove the same input handlers
 * in pairs, so each resume must be matched by a pause or handlers pile up. DecksCheck sets each
 * record's invalidDeckSize flag. Dismiss reads that flag to decide between closing the screen and
 * prompting the player to open the deck builder.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.DeckBuilder;
using Agents.HeistEvents.Combat.Players;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using Combat;
using AlvoNia.Agents.UI.Components;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Heist;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace AlvoNia.Agents.CharacterScreen
{
    public class CharacterScreenControl : ScreenControl
    {
        public TabController tabController;
        public CharacterStatsControl characterStatsControl;

        [Space]
        public CharacterRecord[] characters;
        /// <summary>
        /// Must match a characterId in characters, or the First lookup in SetCharacter throws when
        /// the screen opens.
        /// </summary>
        public string initCharacterId;

        /// <summary>
        /// Set by SetCharacter. OpenDeckbuilder reads it, so it is only usable after OnOpen has
        /// run.
        /// </summary>
        private CharacterRecord _selectedCharacter;

        [Space]
        public Button backBtn;
        public Button deckbuilderBtn;

        public DeckBuilderControl deckBuilderPrefab;
        public GameObject buttonsGroup;
        
        [Space]
        public GameObject noCyberwareMessage;
        
        [Space]
        public MessageDialogControl hpTooLowDialog;
        public MessageDialogControl invalidDeckDialog;

        /// <summary>
        /// Created in InitGamepadBar and shared with the stats panel, which enables and disables
        /// its install and uninstall entries.
        /// </summary>
        private GamepadLayout.GamepadBarState _gamepadBarState;

        /// <summary>
        /// First throws InvalidOperationException when no record has this id. The stats panel
        /// rebuilds its cyberware rows before ReinitSelection runs, so gamepad focus lands on the
        /// new rows. The no-cyberware message shows only when the character's available list is
        /// empty.
        /// </summary>
        public void SetCharacter(string characterId)
        {
            _selectedCharacter = characters.First(character => character.characterId == characterId);

            characterStatsControl.SetCharacter(_selectedCharacter);
            tabController.TabClicked(characterId);

            CharacterState state = MainControl.CurrentProgressScope().GetCharacter(_selectedCharacter.characterId);
            noCyberwareMessage.SetActive(state.cyberwareAvailable.Count == 0);

            ReinitSelection();
        }

        /// <summary>
        /// The order matters. The bar state must exist before it is handed to the stats panel, and
        /// tabs of absent characters must be removed before SetCharacter so that tab cycling skips
        /// them.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();

            InitGamepadBar();
            InitCharacters();

            characterStatsControl.SetGamepadBarState(_gamepadBarState);

            SetCharacter(initCharacterId);
            UpdateCursor();
        }
        
        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            
            // Every subscription here is removed again in OnPause. UI/Cancel is only subscribed,
            // never enabled or disabled, by this class.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;

            InputActions().FindAction("UI/Toggle").Enable();
            InputActions().FindAction("UI/Toggle").performed += OnToggle;
            
            InputActions().FindAction("CharacterScreen/OpenDeckbuilder").Enable();
            InputActions().FindAction("CharacterScreen/OpenDeckbuilder").performed += OnDeckbuilder;
            
            InputActions().FindAction("UI/Cancel").performed += OnCancel;

            // Deck sizes are rechecked on every resume before the stats refresh, because
            // UpdateStats shows the invalidDeckSize flag that DecksCheck sets.
            DecksCheck();
            characterStatsControl.UpdateStats();
            
            UpdateCursor();
        }

        public override void OnPause()
        {
            base.OnPause();
            
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            
            InputActions().FindAction("UI/Toggle").Disable();
            InputActions().FindAction("UI/Toggle").performed -= OnToggle;
            
            InputActions().FindAction("CharacterScreen/OpenDeckbuilder").Disable();
            InputActions().FindAction("CharacterScreen/OpenDeckbuilder").performed -= OnDeckbuilder;
            
            InputActions().FindAction("UI/Cancel").performed -= OnCancel;
        }

        /// <summary>
        /// A character not listed in the current character state definition has its tab hidden and
        /// dropped from tabController.tabs, so OnToggle's index arithmetic cycles over present
        /// characters only. Removing tabs inside this loop is fine because the loop walks
        /// characters, not tabs.
        /// </summary>
        private void InitCharacters()
        {
            string characterStateId = MainControl.CurrentProgressScope().GetCurrentCharacterStateId();
            CharacterStateDefinition characterStateDefinition = MainControl.characterStateRegistry.states[characterStateId];

            foreach (CharacterRecord characterRecord in characters)
            {
                TabController.TabItem tabItem = tabController.tabs.First(tab => tab.tabTag == characterRecord.characterId);
                
                bool characterPresent = characterStateDefinition.states.Any(state => state.characterId == characterRecord.characterId);
                tabItem.tabControl.gameObject.SetActive(characterPresent);

                if (!characterPresent)
                {
                    tabController.tabs.Remove(tabItem);
                }
            }
        }

        /// <summary>
        /// Two entries share UI/Submit and are told apart by their text ids. UpdateRowActions in
        /// the stats panel looks them up with ById, so renaming either id here breaks that lookup.
        /// </summary>
        private void InitGamepadBar()
        {
            _gamepadBarState = new GamepadLayout.GamepadBarState();
            _gamepadBarState.Add("UI/Cancel", "character_screen_exit", GamepadLayout.Side.Left);
            _gamepadBarState.Add("UI/Toggle", "common_switch_tabs");
            _gamepadBarState.Add("CharacterScreen/OpenDeckbuilder", "character_screen_deckbuilder");
            _gamepadBarState.Add("UI/Navigate", "common_navigate");
            _gamepadBarState.Add("UI/Submit", "character_screen_install", GamepadLayout.Side.Right, false);
            _gamepadBarState.Add("UI/Submit", "character_screen_uninstall", GamepadLayout.Side.Right, false);
            gamepadLayout.AddState(_gamepadBarState);
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        /// <summary>
        /// With a gamepad, the pointer is hidden, focus is put back on a row, and the mouse-only
        /// buttons are hidden; otherwise the cursor and those buttons are restored. Row indicators
        /// are refreshed in both modes.
        /// </summary>
        private void UpdateCursor()
        {
            if (MainControl.IsGamepadOn())
            {
                MainControl.Cursor().SetCursorMode(false, false, false);
                ReinitSelection();
                
                backBtn.gameObject.SetActive(false);
                buttonsGroup.SetActive(false);
            }
            else
            {
                MainControl.Cursor().SetCursorMode(true, true, true);
                
                backBtn.gameObject.SetActive(true);
                buttonsGroup.SetActive(true);
            }
            
            characterStatsControl.cyberwareRowControls.ForEach(rowControl =>
            {
                rowControl.UpdateIndicators();
            });
        }

        /// <summary>
        /// A positive axis steps to the next tab and anything else to the previous one, wrapping at
        /// both ends. With three tabs and the third selected, a positive axis gives index 3, which
        /// equals Count and wraps to 0. With the first selected, a negative axis gives -1, which
        /// wraps to 2.
        /// </summary>
        private void OnToggle(InputAction.CallbackContext ctx)
        {
            float axis = ctx.ReadValue<float>();
            int selectedIndex = tabController.tabs.IndexOf(tabController.SelectedTab) + (axis > 0 ? 1 : -1);

            if (selectedIndex < 0)
            {
                selectedIndex = tabController.tabs.Count - 1;
            }

            if (selectedIndex == tabController.tabs.Count)
            {
                selectedIndex = 0;
            }

            TabController.TabItem tabItem = tabController.tabs[selectedIndex];
            SetCharacter(tabItem.tabTag);
        }

        private void OnCancel(InputAction.CallbackContext ctx)
        {
            // Acts only on the frame the press begins, so later performed callbacks from the same
            // press do not dismiss again. Reset then clears the action's state.
            if (!ctx.action.WasPressedThisFrame())
            {
                return;
            }
            ctx.action.Reset();

            Dismiss();
        }

        private void OnDeckbuilder(InputAction.CallbackContext ctx)
        {
            ctx.action.Reset();
            
            OpenDeckbuilder();
        }
        
        /// <summary>
        /// Passes the selected character to the deck builder prefab through initCharacterId before
        /// showing it as a helper screen, so SetCharacter must have run first.
        /// </summary>
        public void OpenDeckbuilder()
        {
            deckBuilderPrefab.initCharacterId = _selectedCharacter.characterId;
            MainControl.SetHelperScreen(deckBuilderPrefab);
        }

        /// <summary>
        /// Does nothing unless a gamepad is in use. Focus goes to the first cyberware row, or to
        /// the deck builder button when the character has no rows, so some element always holds
        /// focus.
        /// </summary>
        public void ReinitSelection()
        {
            if (!MainControl.IsGamepadOn())
            {
                return;
            }

            GameObject toSelected = characterStatsControl.cyberwareRowControls.FirstOrDefault()?.gameObject;

            if (toSelected == null)
            {
                toSelected = deckbuilderBtn.gameObject;
            }

            SetSelected(toSelected);
        }

        /// <summary>
        /// Closes the screen only when no record is flagged. The first flagged record opens the
        /// invalid-deck dialog and returns at once. The dialog's action dismisses the current
        /// helper screen and opens the deck builder on that character. The flags are those left by
        /// the last DecksCheck run.
        /// </summary>
        public void Dismiss()
        {
            foreach (CharacterRecord characterRecord in characters)
            {
                if (characterRecord.invalidDeckSize)
                {
                    DialogScreenHelper deckSizeDialog = MainControl.InitDialogScreenHelper(invalidDeckDialog);
                    MessageDialogControl messageDialogControl = deckSizeDialog.GetDialog<MessageDialogControl>();
                
                    UnityAction resolutionAction = () =>
                    {
                        deckBuilderPrefab.initCharacterId = characterRecord.characterId;
                        MainControl.DismissHelperScreen();
                        MainControl.SetHelperScreen(deckBuilderPrefab);
                    };
                    
                    messageDialogControl.SetMessage("ui.character_screen.labels.invalid_deck_title",
                        "ui.character_screen.labels.invalid_deck_description",
                        "ui.character_screen.buttons.edit_deck",
                        resolutionAction);
                
                    deckSizeDialog.ActivateDialog();
                    
                    return;
                }
            }
            
            MainControl.DismissHelperScreen();
        }

        /// <summary>
        /// For each record present in the current character state definition, sums the card counts
        /// of that state's deck. The total is compared with the character's DeckSize for combat
        /// decks or StackSize for hacking decks. For example, counts 3, 3 and 4 total 10, which
        /// against a DeckSize of 12 sets invalidDeckSize. Records absent from the definition keep
        /// their previous flag, and any other deck type throws.
        /// </summary>
        public void DecksCheck()
        {
            string characterStateId = MainControl.CurrentProgressScope().GetCurrentCharacterStateId();
            CharacterStateDefinition characterStateDefinition = MainControl.characterStateRegistry.states[characterStateId];
            
            foreach (CharacterRecord characterRecord in characters)
            {
                CharacterStateDefinition.State characterState =
                    characterStateDefinition.states.FirstOrDefault(state => state.characterId == characterRecord.characterId);
                
                if (characterState != null)
                {
                    CharacterState characterStateSerialization = MainControl.CurrentProgressScope().GetCharacter(characterState.characterId);
                    DeckDefinition chosenDeck = MainControl.GetDeckDefinition(characterState.deckId);

                    int count = chosenDeck.cards.Sum(cardRecord => cardRecord.Count);
                    bool invalidSize = false;
                    
                    switch (chosenDeck.deckType)
                    {
                        case DeckDefinition.DeckType.Combat:
                            invalidSize = count != characterStateSerialization.DeckSize;
                            break;
                        case DeckDefinition.DeckType.Hacking:
                            invalidSize = count != characterStateSerialization.StackSize;
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }

                    characterRecord.invalidDeckSize = invalidSize;
                }
            }
        }

    }
}
