/*
 * Shows one character's stats, installed cyberware slots and a scrollable list of available
 * cyberware rows, and installs or removes cyberware on the character's progress state.
 * SetCharacter swaps the avatar, rebuilds every row and wires its buttons and selection events,
 * then calls UpdateStats. UpdateStats refreshes slot icons and indicators and decides which stat
 * rows are visible. Install and uninstall change the shared CharacterState, ask the parent screen
 * to recheck deck sizes, and refresh the view. UpdateRowActions keeps the gamepad bar's install
 * and uninstall entries in step with the selected row, so SetGamepadBarState must be called before
 * any row is selected.
 */
using System;
using System.Collections.Generic;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using Cards;
using Logic.Heist;
using UnityEngine;
using UnityEngine.UI;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;

namespace AlvoNia.Agents.CharacterScreen
{
    public class CharacterStatsControl : ChildControl<CharacterScreenControl, Model, Model, View>
    {
        [Serializable]
        public class CyberwareSlot
        {
            public Image icon;
        }

        /// <summary>
        /// Set together by SetCharacter. The update, install and uninstall methods read them, so
        /// those methods must run after it.
        /// </summary>
        private CharacterRecord _characterRecord;
        private CharacterState _characterState;
        
        public StatsRowControl[] statRows;
        /// <summary>
        /// Must hold at least Constants.CyberwareLimit entries, because UpdateStats indexes one
        /// slot for each step up to that limit.
        /// </summary>
        public CyberwareSlot[] cyberwareSlots;

        public Sprite cyberwareEmptyIcon;

        [Space]
        public List<CyberwareRowControl> cyberwareRowControls = new();

        public ScrollRect scrollView;
        public Transform cyberwareRowParent;
        /// <summary>
        /// The row that currently holds focus, or null. Row selection events set and clear it, and
        /// UpdateRowActions reads it.
        /// </summary>
        public CyberwareRowControl selectedCyberwareRow;
        public CyberwareRowControl cyberwareRowControlPrefab;

        public Translate cyberwareManagerTranslate;

        private GamepadLayout.GamepadBarState _gamepadBarState;

        public GameObject invalidDeckConfigGameObject;

        [Space]
        public Translate characterNameTranslate;

        public void SetCharacter(CharacterRecord selectedCharacter)
        {
            CharacterRecord oldCharacter = _characterRecord;
            
            _characterRecord = selectedCharacter;
            _characterState = MainControl.CurrentProgressScope().GetCharacter(selectedCharacter.characterId);
            
            characterNameTranslate.SetTextId($"characters.{_characterRecord.characterId}.texts.full_name");

            // Null on the first call, hence the null-conditional. Setting the same character again
            // turns its avatar off and straight back on.
            oldCharacter?.avatar.SetActive(false);
            _characterRecord.avatar.SetActive(true);

            foreach (StatsRowControl statRow in statRows)
            {
                statRow.SetRow(_characterRecord, _characterState);
            }

            // Old rows are destroyed and the list cleared before rebuilding, so no rows or
            // listeners from the previous character remain.
            foreach (CyberwareRowControl cyberwareRowControl in cyberwareRowControls)
            {
                Destroy(cyberwareRowControl.gameObject);
            }
            cyberwareRowControls.Clear();
            
            foreach (string cyberwareId in _characterState.cyberwareAvailable)
            {
                CyberwareRowControl cyberwareRow = Instantiate(cyberwareRowControlPrefab, cyberwareRowParent);
                cyberwareRow.name = $"row {cyberwareId}";
                cyberwareRowControls.Add(cyberwareRow);
                cyberwareRow.SetRow(_characterState, cyberwareId);

                // Each listener captures its own cyberwareId from this loop iteration, so every
                // row acts on its own item.
                cyberwareRow.installBtn.onClick.AddListener(() =>
                {
                    InstallCyberware(cyberwareId);
                });
                
                cyberwareRow.uninstallBtn.onClick.AddListener(() =>
                {
                    UninstallCyberware(cyberwareId);
                });

                // Submit toggles the item: an installed item is uninstalled, and any other item is
                // installed.
                cyberwareRow.OnSubmitted.AddListener(() =>
                {
                    if (_characterState.cyberwareInstalled.Contains(cyberwareId))
                    {
                        UninstallCyberware(cyberwareId);
                    }
                    else
                    {
                        InstallCyberware(cyberwareId);
                    }
                });

                // Scrolls to the row only under gamepad control, where focus can move off-screen;
                // selection by mouse does not scroll.
                cyberwareRow.OnSelected.AddListener(() =>
                {
                    if (MainControl.IsGamepadOn())
                    {
                        ScrollViewFocusFunctions.FocusOnItem(scrollView, cyberwareRow.transform as RectTransform);
                    }
                    
                    selectedCyberwareRow = cyberwareRow;
                    UpdateRowActions();
                });
                cyberwareRow.OnDeselected.AddListener(() =>
                {
                    // Clears the tracked row only if it is still this one, so it never wipes a row
                    // that was selected in the meantime.
                    if (cyberwareRow == selectedCyberwareRow)
                    {
                        selectedCyberwareRow = null;
                    }
                    UpdateRowActions();
                });
            }

            // The label receives the character's class name as its class variable.
            cyberwareManagerTranslate.id = "ui.character_screen.labels.available_cyberware";
            cyberwareManagerTranslate.variables["class"] = _characterState.className; 
            cyberwareManagerTranslate.DoTranslate();

            UpdateStats();
        }

        /// <summary>
        /// Slot i shows the icon of the i-th installed cyberware, or the empty icon once i passes
        /// the end of the installed list. For example, with two installed and a limit of four,
        /// slots 0 and 1 show icons and slots 2 and 3 show the empty sprite. Health rows always
        /// show, every other stat row follows the record's display flag, and an unknown stat type
        /// throws.
        /// </summary>
        public void UpdateStats()
        {
            for (int i = 0; i < Constants.CyberwareLimit; i++)
            {
                CyberwareSlot slot = cyberwareSlots[i];

                if (_characterState.cyberwareInstalled.Count >= i + 1)
                {
                    CyberwareRegistry.Cyberware cyberware = MainControl.cyberwareRegistry.ById(_characterState.cyberwareInstalled[i]);
                    slot.icon.sprite = cyberware.icon;
                }
                else
                {
                    slot.icon.sprite = cyberwareEmptyIcon;
                }
            }
            
            foreach (CyberwareRowControl cyberwareRowControl in cyberwareRowControls)
            {
                cyberwareRowControl.UpdateIndicators();
            }

            foreach (StatsRowControl statRow in statRows)
            {
                statRow.UpdateIndicators();
                
                bool display = statRow.statType switch
                {
                    StatsRowControl.Type.Health => true,
                    StatsRowControl.Type.Shield => _characterRecord.displayShield,
                    StatsRowControl.Type.ActionPoints => _characterRecord.displayAP,
                    StatsRowControl.Type.HandSize => _characterRecord.displayHandSize,
                    StatsRowControl.Type.DeckSize => _characterRecord.displayDeckSize,
                    StatsRowControl.Type.Memory => _characterRecord.displayMemory,
                    StatsRowControl.Type.StackSize => _characterRecord.displayStackSize,
                    _ => throw new ArgumentOutOfRangeException()
                };

                statRow.gameObject.SetActive(display);
            }

            // Shows the warning according to the flag that DecksCheck last set.
            invalidDeckConfigGameObject.SetActive(_characterRecord.invalidDeckSize);
        }

        /// <summary>
        /// Returns without effect once four items are installed. Otherwise chippin_in is tracked on
        /// every call, even for an item already installed, and hardwired is tracked whenever the
        /// count is four after the call. Only a new item changes state, reruns DecksCheck against
        /// the updated character and refreshes the view.
        /// </summary>
        public void InstallCyberware(string cyberwareId)
        {
            if (_characterState.cyberwareInstalled.Count == 4)
            {
                return;
            }
            
            MainControl.TrackAchievement("chippin_in");

            if (!_characterState.cyberwareInstalled.Contains(cyberwareId))
            {
                _characterState.InstallCyberware(MainControl.cyberwareRegistry.ById(cyberwareId));
                RootControl.DecksCheck();
                UpdateStats();
            }
            
            if (_characterState.cyberwareInstalled.Count == 4)
            {
                MainControl.TrackAchievement("hardwired");
            }

            UpdateRowActions();
        }

        /// <summary>
        /// Estimates HP after removal by subtracting every MaxHP mod of the item from current HP.
        /// For example, HP 5 and a MaxHP mod of 6 give -1, so the HP-too-low dialog opens and
        /// nothing is removed. Items that are not installed skip straight to UpdateRowActions.
        /// </summary>
        public void UninstallCyberware(string cyberwareId)
        {
            if (_characterState.cyberwareInstalled.Contains(cyberwareId))
            {
                CyberwareRegistry.Cyberware cyberware = MainControl.cyberwareRegistry.ById(cyberwareId);

                int minResultingHP = _characterState.HP;

                foreach (CyberwareRegistry.CyberwareMod mod in cyberware.mods)
                {
                    if (mod.kind == CyberwareRegistry.CyberwareMod.Kind.MaxHP)
                    {
                        minResultingHP -= mod.value;
                    }
                }

                if (minResultingHP < 1)
                {
                    DialogScreenHelper hpDialog = MainControl.InitDialogScreenHelper(RootControl.hpTooLowDialog);
                    // The dialog's primary button only dismisses the helper screen.
                    hpDialog.GetDialog<MessageDialogControl>().primaryBtn.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        MainControl.DismissHelperScreen();
                    });

                    hpDialog.ActivateDialog();

                    return;
                }
                
                _characterState.UninstallCyberware(cyberware);
                RootControl.DecksCheck();
                UpdateStats();
            }

            UpdateRowActions();
        }

        public void SetGamepadBarState(GamepadLayout.GamepadBarState gamepadBarState)
        {
            _gamepadBarState = gamepadBarState;
        }
        
        /// <summary>
        /// With no row selected, both entries are disabled; otherwise exactly one is enabled,
        /// depending on whether the selected item is installed. These ids must match the ones added
        /// in the parent screen's InitGamepadBar.
        /// </summary>
        public void UpdateRowActions()
        {
            bool selected = selectedCyberwareRow != null;
            bool installed = selected && _characterState.cyberwareInstalled.Contains(selectedCyberwareRow.cyberwareId);
            
            _gamepadBarState.ById("character_screen_install").SetEnabled(selected && !installed);
            _gamepadBarState.ById("character_screen_uninstall").SetEnabled(selected && installed);
        }
    }
}
