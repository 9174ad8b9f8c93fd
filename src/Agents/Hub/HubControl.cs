/*
 * Runs the hub screen. On open it registers the gamepad bar hints. On each resume it subscribes to
 * control-scheme changes and to the pan-view and objectives-toggle actions, and enables the Hub
 * action map; pause undoes all of this, so handlers are not stacked across resumes. Pan input is
 * stored as a scaled vector, and Update turns it into scroll-view movement each frame while a
 * gamepad is in use. The public Open methods switch to the world map or push helper screens: deck
 * builder, black market, character screen and masterplan.
 */
using Agents.Common;
using Agents.DeckBuilder;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using AlvoNia;
using AlvoNia.Agents.CharacterScreen;
using static AlvoNia.GamepadLayout;
using Logic.Heist;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Agents.Main;

namespace Agents.Hub
{
    public class HubControl : ScreenControl<Model, HubView>
    {
        public ScreenControl introTutorialScreen;

        public DeckBuilderControl deckBuilderPrefab;
        public CharacterScreenControl characterScreenPrefab;
        public IntermissionObjectivesList objectivesList;

        public ScrollRect scrollView;

        /// <summary>
        /// Last pan stick value times 10. Update scales it by the scrollable extent. It is reset to
        /// zero on pause and when switching to keyboard and mouse, so the view stops drifting.
        /// </summary>
        Vector2 _lastMoveVector = Vector2.zero;


        public override void OnOpen()
        {
            base.OnOpen();
            InitGamepadBar();
        }

        private GamepadBarState _gamepadBarState = new GamepadBarState();
        private void InitGamepadBar()
        {
            // A fresh state on each open, so the four hints are not added again to an earlier
            // instance.
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add("UI/PanView", "common_pan", Side.Left, true);
            _gamepadBarState.Add("Hub/ToggleObjectives", "hub_todo", Side.Right, true);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", Side.Right, true);
            _gamepadBarState.Add("UI/Submit", "common_select", Side.Right, true);
            gamepadLayout.AddState(_gamepadBarState);
        }

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateCursor();
            InputActions().FindAction("UI/PanView").Enable();
            // Both performed and canceled feed OnPanView. Releasing the stick fires canceled,
            // which reads a zero vector and stops the panning.
            InputActions().FindAction("UI/PanView").performed += OnPanView;
            InputActions().FindAction("UI/PanView").canceled += OnPanView;
            InputActions().FindAction("Hub/ToggleObjectives").performed += ToggleObjectives;

            InputActions().FindActionMap("Hub").Enable();
        }


        public override void OnPause()
        {
            base.OnPause();
            // Every subscription made in OnResume is removed here. Skipping one would leave a
            // handler firing while the screen is paused, or doubled after the next resume.
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            InputActions().FindAction("UI/PanView").Disable();
            InputActions().FindAction("UI/PanView").performed -= OnPanView;
            InputActions().FindAction("UI/PanView").canceled -= OnPanView;
            InputActions().FindAction("Hub/ToggleObjectives").performed -= ToggleObjectives;
            InputActions().FindActionMap("Hub").Disable();
            _lastMoveVector = Vector2.zero;
        }

        void ToggleObjectives(InputAction.CallbackContext ctx)
        {
            objectivesList.Toggle();
        }

        public void OpenWorldMap()
        {
            MainControl.Transition(MainControl.Trigger.GoToWorldMap);
        }

        public void OpenDeckBuilder()
        {
            MainControl.SetHelperScreen(deckBuilderPrefab, (deckBuilder) =>
            {
                deckBuilder.initCharacterId = "Alex";
            });
        }

        public void OpenBlackMarket()
        {
            // The as-cast gives null if the mapped asset is not a GameObject, and the GetComponent
            // call then throws.
            var prefab = (MainControl.screenMap["BlackMarket"].Asset as GameObject).GetComponent<ScreenControl>();
            MainControl.SetHelperScreen(prefab, null);
        }

        public void OpenCharacterScreen()
        {
            MainControl.SetHelperScreen(characterScreenPrefab, (CharacterScreenControl screen) => {
                // Looks up the current character state definition and opens the screen on the
                // character id of its first state. First throws if that list is empty.
                var cId = MainControl.CurrentProgressScope().GetCurrentCharacterStateId();
                var cDef = MainControl.characterStateRegistry.states[cId];
                screen.initCharacterId = cDef.states.First().characterId;

        });
        }

        public void OpenMasterplan()
        {
            MainControl.SetHelperScreen((MainControl.screenMap["Masterplan"].Asset as GameObject).GetComponent<Masterplan.MasterplanControl>());
        }

        void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        public void UpdateCursor()
        {
            string scheme = MainControl.MainPlayerInput().currentControlScheme;
            switch (scheme)
            {
                // Keyboard and mouse mode also clears any leftover pan, so the view does not keep
                // scrolling from the last stick input.
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true, true, true);
                    _lastMoveVector = Vector2.zero;
                    break;
                case "Gamepad":
                    MainControl.Cursor().SetCursorMode(false, false, false);
                    break;
                default:
                    // Any other scheme name throws, and so does a null scheme.
                    throw new System.NotSupportedException();
            }
        }

        public override void Update()
        {
            base.Update();

            if (MainControl.IsGamepadOn())
            {
                var viewSize = (scrollView.transform as RectTransform).rect;
                var rectSize = scrollView.content.rect;

                bool noHorizontalScroll = Mathf.Approximately(rectSize.width, viewSize.width);
                bool noVerticalScroll = Mathf.Approximately(rectSize.height, viewSize.height);

                // Pan is converted to normalized scroll units by dividing by the scrollable
                // extent. Example: 3000 px of content in a 1000 px view leaves 2000 px, so a
                // full-right stick (x = 10) gives 0.005. Times deltaTime*50 at 60 fps, that moves
                // about 0.0042 per frame. When content and view sizes match, that axis is set to
                // 0, which avoids a division by zero.
                var normX = noHorizontalScroll ? 0 : _lastMoveVector.x / (rectSize.width - viewSize.width);
                var normY = noVerticalScroll ? 0 : _lastMoveVector.y / (rectSize.height - viewSize.height);
                Vector2 movePos = scrollView.normalizedPosition + new Vector2(normX, normY) * (Time.deltaTime * 50.0f);

                // Clamping keeps the position within 0..1, so panning stops at the content edges.
                scrollView.normalizedPosition = new Vector2(Mathf.Clamp01(movePos.x), Mathf.Clamp01(movePos.y));

            }
        }

        private void OnPanView(InputAction.CallbackContext ctx)
        {
            var moveVec2 = ctx.ReadValue<Vector2>();
            _lastMoveVector = moveVec2 * 10.0f;
        }
    }
}
