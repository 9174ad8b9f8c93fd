/*
 * Runs target selection in combat. It works out which living characters may be picked from a
 * SelectionSetup of kind and cardinality, then collects the picks by pointer hover, by gamepad
 * navigation, or by a random automatic choice, and fires the stored selection event once the
 * selection is complete. SetSelection must run before StartSelection, because nearly every step
 * reads _setup. StartSelection marks the targets, links the gamepad navigation and starts the UI.
 * While selecting, a line is drawn each frame from the activation point to the cursor.
 * EndSelection undoes the per-character hooks, navigation and cursor changes. OnResume and OnPause
 * add and remove the input handlers in matching pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using Agents.HeistEvents.Combat.Players.Avatars.Instance;

using Agents.Main;
using static AlvoNia.GamepadLayout;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = UnityEngine.Random;

#nullable enable

namespace CALRIVAN.Interaction {
  public class PlayerSelector : BaseSelector<CombatControl, CombatState> {
    /// <summary>
    /// Fixed depth for every line vertex and for the converted cursor position, so the whole line
    /// sits on one plane.
    /// </summary>
    private static readonly float LinePositionZ = -4f;

    /// <summary>
    /// Per-selection settings passed to SetSelection. EndSelection clears activationPoint, so each
    /// new selection that draws a line needs a fresh point.
    /// </summary>
    public class SelectionSetup {
      public Kind kind;
      public Cardinality cardinality;
      public bool automatic;
      public Transform? activationPoint;
    }

    public enum Cardinality {
      NONE = 0,
      ONE = 1,
      ALL = 2,
    }

    public enum Kind {
      NONE = 0,
      ANY = 1,
      ALLY = 2,
      ENEMY = 3,
      SELF = 4,
    }

    /// <summary>
    /// SelectablePlayers is filled by PlayerSetSelectable, and SelectedPlayers collects the picks.
    /// StartSelection replaces both with new lists.
    /// </summary>
    public List<CombatPlayerControl> SelectablePlayers = new();
    public List<CombatPlayerControl> SelectedPlayers = new();
    /// <summary>
    /// True when kind is SELF or cardinality is ALL. In that case targets are picked up front, the
    /// selection waits for Submit or ConfirmSelection instead of ending on the last pick, and hover
    /// is ignored.
    /// </summary>
    private bool _preselectedMode;
    private bool _displayLine;
    private Vector3 _cursorPosition;
    private LineRenderer _lineRenderer;
    public Color colorInactive;
    public Color colorActive;
    /// <summary>
    /// Whether this is set decides the line colour and the targeting cursor type in UpdateLine.
    /// </summary>
    private CombatPlayerControl? _hoveredPlayer;
    private SelectionSetup _setup;
    /// <summary>
    /// Kept so FinishSelection removes the same bar state that StartSelection added. It is only
    /// created when the current side is the player.
    /// </summary>
    private GamepadBarState? _gamepadBarState;

    public override void Awake() {
      base.Awake();
      _selecting = false;
      _lineRenderer = GetComponent<LineRenderer>();
    }

    /// <summary>
    /// If the screen resumes in the middle of a selection, the line and cursor mode are refreshed
    /// straight away instead of waiting for input.
    /// </summary>
    public override void OnResume(CALRIVAN.Generics.ScreenControl.ScreenResult? result = null) {
      base.OnResume(result);

      MainControl
        .MainPlayerInput()
        .onControlsChanged += OnControlsChanged;

      InputActions()
        .FindAction("UI/Submit")
        .performed += OnSubmit;

      InputActions()
        .FindAction("UI/Point")
        .performed += SetPointerPosition;

      if (_selecting) {
        UpdateLine();
        UpdateGamepadCursor();
      }
    }

    public override void OnPause() {
      base.OnPause();

      MainControl
        .MainPlayerInput()
        .onControlsChanged -= OnControlsChanged;

      InputActions()
        .FindAction("UI/Submit")
        .performed -= OnSubmit;

      InputActions()
        .FindAction("UI/Point")
        .performed -= SetPointerPosition;
    }

    /// <summary>
    /// Only preselected mode ends here. Otherwise SelectPlayer ends the selection itself as soon as
    /// it is complete.
    /// </summary>
    public void OnSubmit(InputAction.CallbackContext callbackContext) {

      if (_selecting && _preselectedMode && IsSelectionComplete()) {
        EndSelection();
        _selectionEvent?.Invoke();
      }
    }

    public void SetSelection(SelectionSetup setup) {
      _setup = setup;
      // For example, ENEMY with ALL, or SELF with ONE, is preselected, while ALLY with ONE is not.
      _preselectedMode = _setup.kind == Kind.SELF || _setup.cardinality == Cardinality.ALL;
    }

    public override void StartSelection(ISelector.SelectionEvent selectionEvent) {
      base.StartSelection(selectionEvent);
      _displayLine = false;

      // Fresh lists, so nothing from the previous selection carries over.
      SelectedPlayers = new List<CombatPlayerControl>();
      SelectablePlayers = new List<CombatPlayerControl>();

      RootModel
        .GetInteractionState()
        .SetState(
          true,
          false,
          false,
          false);

      // Humans are visited before enemies, which fixes the order of SelectablePlayers used by
      // AutomaticSelection.
      foreach (CombatPlayerControl combatPlayerControl in RootModel.humanCharacters) {
        PlayerSetSelectable(combatPlayerControl);
      }
      foreach (CombatPlayerControl combatPlayerControl in RootModel.enemyCharacters) {
        PlayerSetSelectable(combatPlayerControl);
      }

      UpdateNavigation();

      // NONE ends at once, but only after the marking loop, so EndSelection still undoes the hover
      // subscriptions and navigation changes made there.
      if (_setup.kind == Kind.NONE) {
        EndSelection();
        _selectionEvent?.Invoke();
        return;
      }
      if (_setup.automatic) {
        AutomaticSelection();
      } else {
        if (RootModel.CurrentSideIsPlayer()) {
          InitPlayerSelectionUI();
        } else {
          InitAISelectionUI();
        }

        // Assumes a current acting character exists during a manual selection.
        RootModel.currentCombatPlayerControl!.PlayerSelection();
      }
      RootControl
        .avatarsControl
        .UpdateNavigation();

      // The confirm and cancel hints appear only for the player's side. FinishSelection removes
      // them.
      if (RootModel.CurrentSideIsPlayer()) {
        _gamepadBarState = new GamepadBarState();
        _gamepadBarState.Add("UI/Submit", "character_selector_confirm", Side.Right, hasKeyboardVariant: true);
        _gamepadBarState.Add("UI/Cancel", "character_selector_deactivate", Side.Right, hasKeyboardVariant: true);

        RootControl.GetGamepadLayout()
          .AddState(_gamepadBarState);
      }
    }

    /// <summary>
    /// On a gamepad outside preselected mode, focus moves to the first interactable target. The !
    /// assumes FindFirstTarget finds one. On a mouse, the cursor world position is seeded from the
    /// current pointer.
    /// </summary>
    private void InitPlayerSelectionUI() {
      UpdateGamepadCursor();

      _displayLine = !_preselectedMode;
      if (MainControl.IsGamepadOn()) {
        if (!_preselectedMode) {
          CombatPlayerControl? combatPlayerControl = FindFirstTarget();
          RootControl.SetSelected(combatPlayerControl!.ObtainView().selectable!.gameObject);
        }
      }
      else{
        UpdatePointerPosition(InputActions().FindAction("UI/Point").ReadValue<Vector2>());
      }

      // Each selectable target is picked, outlined and made non-interactable. With ALL, the first
      // SelectPlayer call already adds every selectable, and later calls return early once the
      // count matches.
      if (_preselectedMode) {
        foreach (CombatPlayerControl combatPlayerControl in SelectablePlayers) {
          SelectPlayer(combatPlayerControl);
          combatPlayerControl.ObtainView().viewScene.ToggleOutline(true);
          combatPlayerControl.Model.Interactable = false;
        }
        MainControl.SetCursorType(MainControl.CursorType.Hidden);
      } else {
        MainControl.SetCursorType(MainControl.CursorType.PlayerTargetingInactive);
      }

      UpdateLine();
    }

    private void InitAISelectionUI() {
    }

    /// <summary>
    /// Drops the event subscription, turns off avatar interaction, ends the selection and takes
    /// down the gamepad hints, if any were added.
    /// </summary>
    public override void FinishSelection(ISelector.SelectionEvent selectionEvent) {
      SelectionCompleteUnsubscribe(selectionEvent);
      RootControl.avatarsControl.UpdateInteraction(interactable: false);
      EndSelection();

      if (_gamepadBarState != null) {
        RootControl.GetGamepadLayout()
          .RemoveState(_gamepadBarState);
      }
    }

    public override void Clear() {

    }

    private void OnControlsChanged(PlayerInput obj) {
      UpdateGamepadCursor();
    }

    /// <summary>
    /// On a gamepad the cursor mode follows _selecting. Any other device gets the fixed (true,
    /// true, true) mode.
    /// </summary>
    private void UpdateGamepadCursor() {
      if (MainControl.IsGamepadOn()) {
        Debug.Log($"set cursor mode - player selector {_selecting}");
        MainControl.Cursor()
          .SetCursorMode(_selecting, _selecting);
      } else {
        MainControl.Cursor()
          .SetCursorMode(true, true, true);
      }
    }

    [CanBeNull]
    private CombatPlayerControl FindFirstTarget() {
      bool searchPlayer = false;
      bool searchEnemy = false;
      switch (_setup.kind) {
        case Kind.ANY:
          searchEnemy = true;
          searchPlayer = true;
          break;
        case Kind.NONE:
          return null;
        case Kind.ENEMY:
          searchEnemy = true;
          break;
        case Kind.ALLY:
          bool currentSideIsPlayer = RootModel.CurrentSideIsPlayer();
          searchEnemy = !currentSideIsPlayer;
          searchPlayer = currentSideIsPlayer;
          break;
        case Kind.SELF:
          var combatPlayerControl = RootModel.currentCombatPlayerControl!;
          return (combatPlayerControl.Model.Interactable) ? combatPlayerControl : null;
        default:
          throw new ArgumentOutOfRangeException();
      }

      if (searchPlayer) {
        foreach (CombatPlayerControl characters in RootModel.humanCharacters) {
          if (characters.Model.Interactable) {
            return characters;
          }
        }
      }
      if (searchEnemy) {
        foreach (CombatPlayerControl characters in RootModel.enemyCharacters) {
          if (characters.Model.Interactable) {
            return characters;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Redraws the line every frame, so it follows the cursor even without pointer events.
    /// </summary>
    private void Update() {
      UpdateLine();
    }

    /// <summary>
    /// Public confirm path. Unlike OnSubmit, it does not need _selecting or preselected mode, only
    /// a complete selection.
    /// </summary>
    public void ConfirmSelection() {
      if (IsSelectionComplete()) {
        EndSelection();
        _selectionEvent?.Invoke();
      }
    }

    /// <summary>
    /// Builds a four-point path from the activation point to the cursor. With the origin at (0,0)
    /// and the cursor at (4,2): xOffset is 4, yOffset is 2, smallestOffset is 2, and alongX and
    /// alongY are both 1, giving (0,0), (0,1), (1,2), (4,2). That is a vertical rise, a diagonal,
    /// then a horizontal run.
    /// </summary>
    private void UpdateLine() {
      // The enabled state is synced before the early return, so the line is hidden as soon as
      // _displayLine goes false.
      if (_lineRenderer.enabled != _displayLine) {
        _lineRenderer.enabled = _displayLine;
      }

      if (!_selecting ||
          !_displayLine) {
        return;
      }

      var zero = _setup
                        .activationPoint!
                        .position;

      var xOffset = _cursorPosition.x - _setup
                                                 .activationPoint
                                                 .position
                                                 .x;

      var xOffsetAbs = Math.Abs(xOffset);

      var yOffset = _cursorPosition.y - _setup
                                                .activationPoint
                                                .position
                                                .y;

      var yOffsetAbs = Math.Abs(yOffset);

      var smallestOffset = Math.Min(xOffsetAbs, yOffsetAbs);

      // A zero offset takes the -1 branch, but it is multiplied by a smallestOffset of 0, so it
      // adds nothing.
      var alongX = smallestOffset * 0.5f * ((xOffset > 0f) ? 1 : -1);
      var alongY = smallestOffset * 0.5f * ((yOffset > 0f) ? 1 : -1);

      _lineRenderer.SetPositions(new Vector3[]{
        new Vector3(zero.x, zero.y, LinePositionZ),
        new Vector3(zero.x, _cursorPosition.y - alongY, LinePositionZ),
        new Vector3(zero.x + alongX, _cursorPosition.y , LinePositionZ),
        _cursorPosition,
      });
      _lineRenderer.positionCount = 4;

      var active = _hoveredPlayer != null;

      _lineRenderer.startColor = active ? colorActive : colorInactive;
      _lineRenderer.endColor = active ? colorActive : colorInactive;

      // Uses a temporary cursor type that EndSelection undoes with UnsetCursorType.
      MainControl.TempCursorType(active ? MainControl.CursorType.PlayerTargetingActive : MainControl.CursorType.PlayerTargetingInactive);
    }

    private void SetPointerPosition(InputAction.CallbackContext callbackContext) {
      UpdatePointerPosition(callbackContext.ReadValue<Vector2>());
      UpdateLine();
    }

    /// <summary>
    /// The screen Vector2 has a z of 0 when passed to ScreenToWorldPoint. The result's z is then
    /// forced to the line depth.
    /// </summary>
    private void UpdatePointerPosition(Vector2 cursorPosition) {
      _cursorPosition = MainControl.mainCamera
        .ScreenToWorldPoint(cursorPosition);
      _cursorPosition.z = LinePositionZ;
    }

    /// <summary>
    /// Handler for each character's OnSelectionChangedEvent. A hover-off only clears _hoveredPlayer
    /// if it still points at that character. When focus arrives without cursor hover (from gamepad
    /// navigation), the cursor snaps to the character's targeting marker so the line points there.
    /// </summary>
    public void PlayerHovered(bool selected, CombatPlayerControl player, BaseEventData pointereventdata) {
      if (_preselectedMode) {
        return;
      }

      if (selected) {
        _hoveredPlayer = player;
      } else if (_hoveredPlayer == player) {
        _hoveredPlayer = null;
      }

      var viewHUD = player.ObtainView().viewHUD;
      Debug.Log($"{player.name} - {selected} - {viewHUD.cursorHover}");
      if (!player.ObtainView().viewHUD.cursorHover && selected) {
        Vector2 cursorPosition = MainControl
          .mainCamera
          .WorldToScreenPoint(viewHUD.targetting.transform.position);
        MainControl
          .Cursor()
          .SetCursorPosition(cursorPosition);
        UpdatePointerPosition(cursorPosition);
      }

      UpdateLine();
    }

    /// <summary>
    /// Does nothing once the selection is complete, so repeated or extra calls are harmless. With
    /// ALL the argument is ignored and every selectable is added. Outside preselected mode,
    /// completion ends the selection and fires the event; with ONE, that happens on the first pick.
    /// </summary>
    public void SelectPlayer(CombatPlayerControl combatPlayerControl) {

      if (IsSelectionComplete()) {
        return;
      }

      if (_setup.cardinality == Cardinality.ALL) {
        SelectedPlayers.AddRange(SelectablePlayers);

        foreach (CombatPlayerControl playerControl in SelectedPlayers) {
          playerControl.SetSelected(true);
        }
      } else {
        SelectedPlayers.Add(combatPlayerControl);
        combatPlayerControl.SetSelected(true);
      }

      if (IsSelectionComplete() && !_preselectedMode) {
        EndSelection();
        _selectionEvent?.Invoke();
      }
    }

    /// <summary>
    /// Counts only living characters. For example, on the player's turn with ENEMY and ALL, three
    /// living enemies need exactly three selected. NONE cardinality is complete only while nothing
    /// is selected.
    /// </summary>
    public bool IsSelectionComplete() {
      switch (_setup.cardinality) {
        case Cardinality.NONE:
          return SelectedPlayers.Count == 0;

        case Cardinality.ALL: {
          var activePlayers = RootModel.humanCharacters.Count(character => character.Model.Alive);
          var activeEnemies = RootModel.enemyCharacters.Count(character => character.Model.Alive);
          switch (_setup.kind) {
            case Kind.NONE:
              return SelectedPlayers.Count == 0;
            case Kind.ANY:
              return SelectedPlayers.Count == (activePlayers + activeEnemies);
            case Kind.ALLY:
              return SelectedPlayers.Count == (RootModel.CurrentSideIsPlayer() ? activePlayers : activeEnemies);
            case Kind.ENEMY:
              return SelectedPlayers.Count == (RootModel.CurrentSideIsPlayer() ? activeEnemies : activePlayers);
            case Kind.SELF:
              return SelectedPlayers.Count == 1;
            default:
              throw new ArgumentOutOfRangeException();
          }
        }

        case Cardinality.ONE:
          return SelectedPlayers.Count == 1;

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Dead characters are skipped entirely: they are not marked, not subscribed and their
    /// navigation is left alone. Living ones get Navigation.None while selecting, and EndSelection
    /// restores Automatic on all characters.
    /// </summary>
    private void PlayerSetSelectable(CombatPlayerControl character) {
      var stats = character.Model;
      if (!stats.Alive) {
        return;
      }

      var newSelectable = true;
      switch (_setup.kind) {
        case Kind.ANY:
          newSelectable = true;
          break;
        case Kind.NONE:
          newSelectable = false;
          break;
        case Kind.ENEMY:
          // Side is compared directly, so ENEMY means any side other than the acting one.
          newSelectable = RootModel.CurrentSide() != stats.side;
          break;
        case Kind.ALLY:
          newSelectable = RootModel.CurrentSide() == stats.side;
          break;
        case Kind.SELF:
          newSelectable = character == RootModel.currentCombatPlayerControl;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      character.SetSelectable(newSelectable, RootModel.CurrentSideIsPlayer());
      if (newSelectable) {
        SelectablePlayers.Add(character);
      }

      // Hover subscriptions are added only on the player's turn. EndSelection uses the same check
      // when removing them.
      if (RootModel.CurrentSideIsPlayer()) {
        character.OnSelectionChangedEvent += PlayerHovered;
      }

      character.ObtainView().selectable!.navigation = new Navigation{
        mode = Navigation.Mode.None
      };
    }

    /// <summary>
    /// For ONE, the integer Random.Range excludes its upper bound, so the index runs from 0 to
    /// Count-1. This expects at least one selectable.
    /// </summary>
    public void AutomaticSelection() {
      switch (_setup.cardinality) {
        case Cardinality.NONE:
          return;
        case Cardinality.ONE:
          int selectedPlayer = Random.Range(0, SelectablePlayers.Count);
          SelectPlayer(SelectablePlayers[selectedPlayer]);
          break;
        case Cardinality.ALL:
          foreach (CombatPlayerControl playerControl in SelectablePlayers) {
            SelectPlayer(playerControl);
          }

          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      // Preselected mode needs an explicit confirm. Non-preselected ONE has already ended inside
      // SelectPlayer.
      if (_preselectedMode) {
        ConfirmSelection();
      }
    }

    /// <summary>
    /// Order matters: _selecting and _displayLine are cleared before UpdateLine, so that call
    /// disables the renderer and skips drawing. The cursor mode is refreshed after _selecting is
    /// false.
    /// </summary>
    private void EndSelection() {
      _selecting = false;
      _displayLine = false;
      _setup.activationPoint = null;
      _hoveredPlayer = null;
      foreach (var characterView in RootModel.AllCharacters()) {
        if (RootModel.CurrentSideIsPlayer()) {
          characterView.OnSelectionChangedEvent -= PlayerHovered;
        }

        characterView.ObtainView().selectable!.navigation = new Navigation{
          mode = Navigation.Mode.Automatic
        };
      }

      UpdateLine();

      MainControl.UnsetCursorType();
      UpdateGamepadCursor();
    }

    /// <summary>
    /// Links living, interactable characters into a wrap-around ring for left and right navigation.
    /// With three active characters A, B and C, A's neighbours are C and B. A single active
    /// character points to itself. All others get no neighbours.
    /// </summary>
    private void UpdateNavigation() {
      List<CombatPlayerControl> left = new List<CombatPlayerControl>();
      List<CombatPlayerControl> right = new List<CombatPlayerControl>();
      foreach (var characterControl in RootModel.AllCharacters()) {
        bool isActive = true;
        if (!characterControl.Model.Alive) {
          isActive = false;
        }

        if (!characterControl.Model.Interactable) {
          isActive = false;
        }

        if (isActive) {
          left.Add(characterControl);
        } else {
          right.Add(characterControl);
        }
      }

      for (int i = 0; i < left.Count; i++) {
        AvatarSelectable? sideA = i > 0 ? left[i - 1].ObtainView().selectable : left.Last().ObtainView().selectable;
        AvatarSelectable? sideB = i < left.Count - 1 ? left[i + 1].ObtainView().selectable : left.First().ObtainView().selectable;
        left[i].ObtainView().UpdateNavigation(sideA, sideB);
      }
      for (int i = 0; i < right.Count; i++) {
        right[i].ObtainView().UpdateNavigation(null, null);
      }
    }
  }
}
