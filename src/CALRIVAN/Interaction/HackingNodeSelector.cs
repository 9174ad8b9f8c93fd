/*
 * Runs a targeting step in a hacking encounter. SetSelection sets which nodes qualify, how many
 * picks are needed and the transform that the targeting line starts from. StartSelection then
 * marks the qualifying nodes, and node controls report back through NodeHovered and SelectNode.
 * When enough nodes are picked, they are appended to the current action result, EndSelection
 * resets nodes, line, cursor and interaction state, and the selection event fires. Update redraws
 * the elbowed line from the start point to the pointer every frame, and with a gamepad the pointer
 * snaps to the hovered node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Agents.Common.Cards.CardInstance.CardInstanceStats;
using Agents.HeistEvents.Hacking;
using Agents.HeistEvents.Hacking.Nodes;
using Agents.Main;
using AlvoNia;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using static AlvoNia.GamepadLayout;
using static CALRIVAN.Generics.ScreenControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace CALRIVAN.Interaction
{
    public class HackingNodeSelector : BaseSelector<HackingControl, HackingState>
    {
        /// <summary>
        /// All line points and the pointer's world position are placed at this depth, so the line
        /// lies in one plane.
        /// </summary>
        private static readonly float LinePositionZ = -4f;

        /// <summary>
        /// Mirrored into LineRenderer.enabled by UpdateLine.
        /// </summary>
        bool _displayLine = false;
        Vector3 _cursorPosition;
        LineRenderer _lineRenderer;

        /// <summary>
        /// Set by SetSelection and nulled by EndSelection; StartSelection reads its position, so
        /// SetSelection must run again before each selection.
        /// </summary>
        Transform _activationPointStart;

        public Color colorInactive;
        public Color colorActive;
        string _currentControllerScheme;
        HackingNodeControl _hoveredNode;

        public enum Kind
        {
            None,
            Init,
            Interactible,
            Invisible,
        }

        /// <summary>
        /// SelectedNodes is replaced at each StartSelection; SelectableNodes is only emptied by
        /// EndSelection.
        /// </summary>
        public List<HackingNodeControl> SelectedNodes = new List<HackingNodeControl>();
        public List<HackingNodeControl> SelectableNodes = new List<HackingNodeControl>();
        Kind _selectKind = Kind.None;
        /// <summary>
        /// The required pick count, with values below 1 treated as 1 by IsSelectionComplete: size 0
        /// completes after one pick, size 3 after three.
        /// </summary>
        int _selectionSize;
        bool _ignoreGuardians = false;
        bool _virusSelector;

        GamepadBarState _gamepadBarState;

        public override void Awake()
        {
            base.Awake();
            _selecting = false;
            _lineRenderer = GetComponent<LineRenderer>();
            _currentControllerScheme = MainControl.MainPlayerInput().currentControlScheme;
        }

        public override void OnResume(
            ScreenResult result = null
        )
        {
            base.OnResume(
                result
            );

            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            this.InputActions().FindAction("UI/Point").performed += SetPointerPosition;

            // When resumed mid-selection, the line and cursor mode are restored at once rather
            // than on the next frame.
            if (_selecting)
            {
                UpdateLine();
                this.UpdateGamepadCursor();
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            this.InputActions().FindAction("UI/Point").performed -= SetPointerPosition;

            if (_selecting)
            {
                // A pause mid-selection drops the targeting cursor; the next UpdateLine sets it
                // again through TempCursorType.
                MainControl.UnsetCursorType();
            }
        }

        public override void FinishSelection(ISelector.SelectionEvent selectionEvent)
        {
            this.SelectionCompleteUnsubscribe(selectionEvent);
            EndSelection();
            RootControl.GetGamepadLayout().RemoveState(_gamepadBarState);
        }

        public override void Clear()
        {
            while (SelectedNodes.Count > 0)
            {
                SelectedNodes[0].SetSelectable(false);
                SelectedNodes[0].SetSelected(false);
                SelectedNodes.RemoveAt(0);
            }

            _hoveredNode = null;
        }

        public void SetSelection(
            Kind kind,
            int size,
            bool ignoreGuardians,
            bool virusSelector,
            Transform activationPoint
        )
        {
            this._selectKind = kind;
            this._selectionSize = size;
            this._activationPointStart = activationPoint;
            this._ignoreGuardians = ignoreGuardians;
            this._virusSelector = virusSelector;
        }

        public override void StartSelection(
            ISelector.SelectionEvent selectionEvent
        )
        {
            base.StartSelection(selectionEvent);
            // A fresh list is used here; SelectableNodes is not reset, so this relies on
            // EndSelection having cleared it after the previous selection.
            SelectedNodes = new List<HackingNodeControl>();

            int validNodes = 0;
            foreach (HackingNodeControl node in RootModel.nodes)
            {
                bool isValid;

                switch (_selectKind)
                {
                    // Kind.None qualifies no ordinary node, so only trash nodes can keep the
                    // selection open.
                    case Kind.None:
                        isValid = false;
                        break;
                    case Kind.Init:
                        isValid = node == RootModel.initialNode;
                        break;
                    case Kind.Interactible:
                        isValid = node.CurrentStats().state == HackingNodeState.Interactive;
                        break;
                    case Kind.Invisible:
                        isValid = node.CurrentStats().state == HackingNodeState.Invisible && node.CurrentStats().accessible;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // With ignoreGuardians set, guardian nodes are excluded even if their kind
                // matches.
                if (_ignoreGuardians && node.guardian)
                {
                    isValid = false;
                }

                // Trash nodes always qualify, overriding both the kind rule and the guardian rule.
                if (node is HackingNodeTrashControl)
                {
                    isValid = true;
                }

                if (isValid)
                {
                    SelectableNodes.Add(node);
                }

                // Every node is updated, so nodes left over from an earlier selection lose their
                // flags when they no longer qualify.
                node.SetInteractable(isValid);
                node.SetSelectable(isValid);
                node.SetSelected(false);

                validNodes += isValid ? 1 : 0;
            }

            // The bar is added before the early return, so it stays until FinishSelection removes
            // it, even when the selection ends at once.
            InitGamepadBar();

            // With nothing to pick, the selection ends without setting _selecting and without
            // firing the selection event.
            if (validNodes == 0)
            {
                EndSelection();
                return;
            }

            RootModel.GetInteractionState().SetState(true);
            RootControl.SetPreviewMode(true);

            Vector2 cursorPosition = MainControl.mainCamera.WorldToScreenPoint(_activationPointStart.position);
            // The pointer starts 50 screen pixels left of the activation point.
            cursorPosition.x -= 50;

            // This is the first selectable node in RootModel.nodes order, or null.
            HackingNodeControl firstTarget = FindFirstTarget();
            UpdateGamepadCursor();

            if (MainControl.IsGamepadOn() && firstTarget != null)
            {
                // Set selection in event system for drag,
                RootControl.SetSelected(firstTarget.gameObject);
            }
            else
            {
                // move cursor to the node position.
                MainControl.Cursor().SetCursorPosition(cursorPosition);
                UpdatePointerPosition(cursorPosition);
            }

            _selecting = true;
            _displayLine = true;
            // Old points are cleared so that the previous selection's line never appears before
            // the first redraw.
            _lineRenderer.SetPositions(Array.Empty<Vector3>());
            _lineRenderer.startColor = this.colorInactive;
            _lineRenderer.endColor = this.colorInactive;
            MainControl.SetCursorType(MainControl.CursorType.PlayerTargetingInactive);
            UpdateLine();
        }

        private void InitGamepadBar()
        {
            // Update the gamepad bar
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add(
                "UI/Submit",
                "node_selector_confirm",
                Side.Right,
                true
            );
            _gamepadBarState.Add(
                "UI/Cancel",
                "node_selector_deactivate",
                Side.Right,
                true
            );
            RootControl.GetGamepadLayout().AddState(_gamepadBarState);
        }

        void Update()
        {
            this.UpdateLine();
        }

        void UpdateLine()
        {
            // The enabled state is synced before the early return, so the line hides once
            // EndSelection clears _displayLine.
            if (_lineRenderer.enabled != _displayLine)
            {
                _lineRenderer.enabled = _displayLine;
            }

            if (!_selecting || !_displayLine)
            {
                return;
            }

            bool isHovered = _hoveredNode != null;

            // With a gamepad, the pointer is pinned to the hovered node every frame.
            if (MainControl.IsGamepadOn() && isHovered)
            {
                Vector2 cursorPosition = MainControl.mainCamera.WorldToScreenPoint(_hoveredNode.transform.position);

                MainControl.Cursor().SetCursorPosition(cursorPosition);
                UpdatePointerPosition(cursorPosition);
            }

            Vector3 startPosition = _activationPointStart.position;

            // The path runs across to the x midpoint, then vertically, then across again: with a
            // start of (0,0) and a cursor of (4,2), halfXOffset is 2 and the points are (0,0),
            // (2,0), (2,2), (4,2).
            float x_offset = _cursorPosition.x - startPosition.x;
            float absX = Math.Abs(x_offset);
            float absY = Math.Abs(_cursorPosition.y - startPosition.y);
            float absoluteOffset = Math.Min(absX, absY);

            float halfXOffset = x_offset / 2;

            _lineRenderer.SetPositions(new Vector3[4]
            {
                new Vector3(startPosition.x, startPosition.y, LinePositionZ),
                new Vector3(_cursorPosition.x - halfXOffset, startPosition.y, LinePositionZ),
                new Vector3(_cursorPosition.x - halfXOffset, _cursorPosition.y, LinePositionZ),
                _cursorPosition,
            });

            _lineRenderer.positionCount = 4;
            // The line colour and the cursor type both show whether a node is currently hovered.
            _lineRenderer.startColor = isHovered ? colorActive : colorInactive;
            _lineRenderer.endColor = isHovered ? colorActive : colorInactive;
            
            MainControl.TempCursorType(isHovered
                ? MainControl.CursorType.PlayerTargetingActive
                : MainControl.CursorType.PlayerTargetingInactive
            );
        }

        void SetPointerPosition(InputAction.CallbackContext callbackContext)
        {
            this.UpdatePointerPosition(callbackContext.ReadValue<Vector2>());
            this.UpdateLine();
        }

        void UpdatePointerPosition(Vector2 cursorPosition)
        {
            // The depth is overwritten so the pointer sits in the line's plane.
            this._cursorPosition = MainControl.mainCamera.ScreenToWorldPoint(cursorPosition);
            this._cursorPosition.z = LinePositionZ;
        }

        public HackingNodeControl CurrentlyHoveredNode()
        {
            return this._hoveredNode;
        }

        public void NodeHovered(
            HackingNodeControl hackingNode,
            bool hovered
        )
        {
            if (!_selecting)
            {
                return;
            }

            // Leaving a node clears the hover only if it is still the current one, so an exit that
            // arrives after the next node's enter does not clear the new hover.
            if (hovered)
            {
                _hoveredNode = hackingNode;
                RootControl.SetPreviewMode(true);
            }
            else if (_hoveredNode == hackingNode)
            {
                _hoveredNode = null;
                RootControl.SetPreviewMode(false);
            }

            // A hover that did not come from the mouse moves the gamepad pointer onto the node.
            if (!hackingNode.cursorHover && hovered)
            {
                Vector2 cursorPosition = MainControl.mainCamera.WorldToScreenPoint(hackingNode.transform.position);

                if (MainControl.IsGamepadOn())
                {
                    MainControl.Cursor().SetCursorPosition(cursorPosition);
                    UpdatePointerPosition(cursorPosition);
                }
            }

            UpdateLine();
        }

        public void SelectNode(HackingNodeControl hackingNode)
        {
            // Picks after completion are ignored.
            if (IsSelectionComplete())
            {
                return;
            }

            RootControl.SetPreviewMode(false);

            // In virus mode, a node that already has a virus is rejected with a message, and the
            // selection stays open.
            if (_virusSelector && hackingNode.CurrentStats().HasVirus())
            {
                RootControl.tableControl.ShowNodeHasVirusMessage();
                return;
            }

            SelectedNodes.Add(hackingNode);
            hackingNode.SetSelected(true);

            // The picks are recorded and the state is reset before the event fires, so listeners
            // see a finished selection.
            if (IsSelectionComplete())
            {
                if (SelectedNodes.Count > 0)
                {
                    RootControl.GetCurrentActionResult().cardPlayedOnNodes.AddRange(SelectedNodes);
                }

                EndSelection();
                _selectionEvent?.Invoke();
            }
        }

        public bool IsSelectionComplete()
        {
            return (SelectedNodes.Count >= Math.Max(1, _selectionSize));
        }

        void EndSelection()
        {
            // Only the selectable marks are removed; the selected marks stay until Clear.
            RootControl.SetPreviewMode(false);

            foreach (HackingNodeControl selectableNode in SelectableNodes)
            {
                selectableNode.SetSelectable(false);
            }

            SelectableNodes.Clear();
            _selecting = false;
            _displayLine = false;
            // UpdateLine returns early here because _selecting is false, so the nulled start point
            // is not read.
            _activationPointStart = null;
            UpdateLine();
            MainControl.UnsetCursorType();
            RootModel.ResetInteractionState();
            UpdateGamepadCursor();
        }

        void OnControlsChanged(PlayerInput obj)
        {
            _currentControllerScheme = obj.currentControlScheme;

            if (_selecting)
            {
                // The cursor mode is refreshed when the scheme changes mid-selection.
                this.UpdateGamepadCursor();
            }
        }

        void UpdateGamepadCursor()
        {
            if (MainControl.IsGamepadOn())
            {
                // With a gamepad, both cursor flags follow _selecting; otherwise both are always
                // true.
                MainControl.Cursor().SetCursorMode(_selecting, _selecting);
            }
            else
            {
                MainControl.Cursor().SetCursorMode(true, true);
            }
        }

        HackingNodeControl FindFirstTarget()
        {
            return SelectableNodes.FirstOrDefault();
        }
    }
}
