/*
 * Runs the world map screen: a ScrollRect of heist icons that the gamepad stick pans, that scrolls
 * to each selected icon, and that has arrows pointing at icons outside a navigation rectangle.
 * OnOpen hooks each icon's onSelect and builds the gamepad hint bar. OnResume does the first-time
 * selection and focus, rebuilds the arrows and subscribes the input handlers, and OnPause removes
 * those subscriptions. OnPanView stores the stick vector, and Update turns it into normalized
 * scroll movement every frame, then repositions the arrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.WorldMap.MissionIcon;
using Agents.WorldMap.MissionModal;
using static AlvoNia.GamepadLayout;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Agents.WorldMap
{
    public class WorldMapControl : CALRIVAN.Generics.ScreenControl
    {
        public ScrollRect scrollView;
        public Transform sceneTransform;
        public HeistIconControl homeIconControl;
        public HeistIconControl objectiveIconControl;
        public IntermissionObjectivesList objectivesList;
        public RectTransform navigationTransform;

        /// <summary>
        /// Holds the stick input times 10. OnPanView writes it and Update reads it every frame. It
        /// is reset on pause and when a gamepad takes over, so the map does not keep drifting.
        /// </summary>
        private Vector2 _lastMoveVector = Vector2.zero;
        private GamepadBarState _gamepadBarState = new();
        private MainInputActions _inputActions;
        /// <summary>
        /// Limits the initial selection and focus to the first resume; later resumes skip them.
        /// </summary>
        private bool _initialized;

        public override void OnOpen()
        {
            base.OnOpen();
            InitSelectables();
            InitGamepadBar();
        }

        public override void OnResume(CALRIVAN.Generics.ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);
            // Only on the first resume: in gamepad mode, select the default icon, then jump
            // instantly to the highest-index focus point if there is one.
            if (!_initialized)
            {
                if (MainControl.IsGamepadOn())
                {
                    SetSelected(GetIndexedPointer());
                }

                var focusTransform = Focus();
                
                if (focusTransform != null)
                {
                    ScrollRectFocusOnTransform(focusTransform, true);
                }

                _initialized = true;
            }

            // The arrows are rebuilt on every resume so they match whichever icons are active now.
            InitializeNavigationHelpers();

            // Each += here has a matching -= in OnPause; without it, each resume would stack
            // another copy of the handler.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            
            UpdateCursor();
            
            InputActions().FindActionMap("WorldMap", false).Enable();
            InputActions().FindAction("UI/PanView", false).Enable();
            
            InputActions().FindAction("UI/PanView", false).performed += OnPanView;
            // Canceled goes to the same handler, where the released stick reads as zero and stops
            // the panning.
            InputActions().FindAction("UI/PanView", false).canceled += OnPanView;
            InputActions().FindAction("WorldMap/ToggleObjectives", false).performed += ToggleObjectives;
            InputActions().FindAction("WorldMap/Focus", false).performed += OnFocus;
        }

        public override void OnPause()
        {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;

            InputActions().FindActionMap("WorldMap", false).Disable();
            InputActions().FindAction("UI/PanView", false).Disable();
            
            InputActions().FindAction("UI/PanView", false).performed -= OnPanView;
            InputActions().FindAction("UI/PanView", false).canceled -= OnPanView;
            InputActions().FindAction("WorldMap/ToggleObjectives", false).performed -= ToggleObjectives;
            InputActions().FindAction("WorldMap/Focus", false).performed -= OnFocus;

            _lastMoveVector = Vector2.zero;
        }

        void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        /// <summary>
        /// In gamepad mode it passes all-false cursor flags and, if nothing is selected yet,
        /// selects the default icon with a smooth scroll. In mouse mode it passes all-true flags.
        /// </summary>
        void UpdateCursor()
        {
            if (MainControl.IsGamepadOn())
            {
                _lastMoveVector = Vector2.zero;
                MainControl.Cursor().SetCursorMode(false, false, false);

                if (lastSelected == null)
                {
                    var go = GetIndexedPointer();
                    
                    SetSelected(go);
                    ScrollRectFocusOnTransform(go.transform as RectTransform, false);
                }
            }
            else
            {
                MainControl.Cursor().SetCursorMode(true, true, true);
            }
        }

        void InitGamepadBar()
        {
            // A fresh bar state is made on each open. Each entry pairs an input action path with a
            // hint label key and a side of the bar.
            _gamepadBarState = new GamepadBarState();
            
            _gamepadBarState.Add("UI/PanView", "common_pan", Side.Left);
            _gamepadBarState.Add("WorldMap/Focus", "world_map_focus", Side.Right);
            _gamepadBarState.Add("WorldMap/ToggleObjectives", "world_map_todo", Side.Right);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", Side.Right);
            _gamepadBarState.Add("UI/Submit", "common_select", Side.Right);

            gamepadLayout.AddState(_gamepadBarState);
        }

        void InitSelectables()
        {
            // Passing true includes inactive icons, so icons that become active later still have
            // the handler. The handler scrolls only in gamepad mode.
            foreach (HeistIconControl selectable in scrollView.content.GetComponentsInChildren<HeistIconControl>(true))
            {
                selectable.onSelect += () =>
                {
                    if (!MainControl.IsGamepadOn())
                    {
                        return;
                    }

                    ScrollRectFocusOnTransform(selectable.transform as RectTransform, false);
                };
            }
        }

        /// <summary>
        /// Pairs of (icon object, its arrow instance), read by PositionNavigationHelpers.
        /// </summary>
        private List<Tuple<GameObject, GameObject>> _navigationHelpers = new List<Tuple<GameObject,GameObject>>();

        void InitializeNavigationHelpers()
        {
            var selectables = GetComponentsInChildren<HeistIconControl>();
            
            // Only the arrow instances are destroyed; the icons they point at stay.
            while (_navigationHelpers.Count > 0)
            {
                Destroy(_navigationHelpers[0].Item2);
                _navigationHelpers.RemoveAt(0);
            }

            foreach (var selectable in selectables)
            {
                if (!selectable.gameObject.activeInHierarchy) continue;
                
                var navigationHelper = Instantiate(selectable.navigationArrowPrefab, navigationTransform);
                navigationHelper.transform.position = selectable.transform.position;
                // PositionNavigationHelpers sets the real rotation later.
                navigationHelper.transform.rotation = Quaternion.identity;
                _navigationHelpers.Add(new Tuple<GameObject, GameObject>(selectable.gameObject, navigationHelper));
            }

            PositionNavigationHelpers();
        }

        public void MapMoved(Vector2 vector2)
        {
            
        }

        void OnPanView(InputAction.CallbackContext ctx)
        {
            Vector2 value = ctx.ReadValue<Vector2>();

            _lastMoveVector = value * 10f;
        }

        void ToggleObjectives(InputAction.CallbackContext ctx)
        {
            objectivesList.Toggle();
        }

        void OnFocus(InputAction.CallbackContext ctx)
        {
            var go = GetIndexedPointer();
                    
            SetSelected(go);
            ScrollRectFocusOnTransform(go.transform as RectTransform, false);
        }

        public override void Update()
        {
            base.Update();

            if (state != State.Resumed) return;
                
            if (MainControl.IsGamepadOn())
            {
                // Any stick movement cancels a running focus scroll, so manual panning takes over.
                if (_lastMoveVector.magnitude > 0) if (_focusCoroutine != null) StopCoroutine(_focusCoroutine);

                Rect viewRect = ((RectTransform)scrollView.transform).rect;
                Rect contentRect = scrollView.content.rect;

                // True when the content and view sizes differ. Equal sizes leave nothing to
                // scroll, so the delta stays 0 instead of dividing by zero.
                bool horizontalDimensionsMatch =! Mathf.Approximately(contentRect.width,  viewRect.width);
                bool verticalDimensionsMatch =! Mathf.Approximately(contentRect.height,  viewRect.height);

                // Dividing by the scrollable range turns the pixel-scale move into normalized
                // units. For example, content 3000 wide in a 1000-wide view gives a range of 2000,
                // so x = 10 yields 0.005; at 60 fps the Time.deltaTime * 50 factor (about 0.83)
                // makes that about 0.0042 per frame.
                float horizontalDelta = horizontalDimensionsMatch
                                          ? _lastMoveVector.x / (contentRect.width - viewRect.width)
                                          : 0.0f;

                float verticalDelta = verticalDimensionsMatch
                                          ? _lastMoveVector.y / (contentRect.height - viewRect.height)
                                          : 0.0f;

                var pos = scrollView.normalizedPosition + new Vector2(horizontalDelta, verticalDelta) * (Time.deltaTime * 50f);
                scrollView.normalizedPosition = new Vector2(Mathf.Clamp01(pos.x), Mathf.Clamp01(pos.y));
            }

            // The arrows follow the content every frame, in mouse mode as well.
            PositionNavigationHelpers();
        }

        void BackToHub(InputAction.CallbackContext obj)
        {
            BackToHub();
        }

        public void BackToHub()
        {
            MainControl.Transition(Main.MainControl.Trigger.GoToHub);
        }

        public void OpenScreen(string id)
        {
            // The id is stored in currentProgress.customScreenId before the GoToScreen transition
            // fires.
            MainControl.currentProgress.customScreenId = id;
            MainControl.Transition(Main.MainControl.Trigger.GoToScreen);
        }

        private Coroutine _focusCoroutine;

        /// <summary>
        /// Converts the item's rect center into the content's local space, then adds the content
        /// size scaled by its pivot, so the point is measured from the content's bottom-left
        /// corner. For example, content 2000 by 1000 with pivot (0.5, 0.5) maps a centered item to
        /// (1000, 500).
        /// </summary>
        void ScrollRectFocusOnTransform(RectTransform itemTransform, bool instant)
        {
            Vector2 targetViewportPosition = scrollView.content.InverseTransformPoint(itemTransform.transform.TransformPoint(itemTransform.rect.center));

            Vector2 offsetVector = scrollView.content.rect.size;
            offsetVector.Scale(scrollView.content.pivot);
            Vector2 point = targetViewportPosition + offsetVector;
            
            ScrollRectFocusAtPoint(point, instant);
        }

        /// <summary>
        /// Focuses on the midpoint between the item and the home icon, in the same
        /// bottom-left-based space. For example, home at (0, 0) and the item at (400, 200) give a
        /// center of (200, 100) before the offset is added.
        /// </summary>
        void ScrollRectFocusOnItem(HeistIconControl item, bool instant)
        {
            RectTransform iconRectTransform = item.transform as RectTransform;
            RectTransform homeRectTransform = homeIconControl.transform as RectTransform;
            
            Vector2 iconTargetViewportPosition = scrollView.content.InverseTransformPoint(iconRectTransform.transform.TransformPoint(iconRectTransform.rect.center));
            Vector2 homeTargetViewportPosition = scrollView.content.InverseTransformPoint(homeRectTransform.transform.TransformPoint(homeRectTransform.rect.center));

            Vector2 offsetVector = scrollView.content.rect.size;
            offsetVector.Scale(scrollView.content.pivot);
            
            Vector2 center = (iconTargetViewportPosition - homeTargetViewportPosition) / 2 + homeTargetViewportPosition;
            Vector2 point = center + offsetVector;
            
            ScrollRectFocusAtPoint(point, instant);
        }

        /// <summary>
        /// Only one focus coroutine runs at a time. A new request stops the old one, then either
        /// jumps instantly or starts a new animated scroll.
        /// </summary>
        void ScrollRectFocusAtPoint(Vector2 point, bool instant)
        {
            if (_focusCoroutine != null)
            {
                StopCoroutine(_focusCoroutine);
                _focusCoroutine = null;
            }

            if (instant)
            {
                ScrollViewFocusFunctions.FocusAtPoint(scrollView, point);
            }
            else
            {
                _focusCoroutine = StartCoroutine(ScrollViewFocusFunctions.FocusAtPointCoroutine(scrollView, point));
            }
        }
        
        /// <summary>
        /// Sorts the active icons by index, highest first, and returns the first. LINQ First throws
        /// when there are no active icons. Ties come out in no fixed order, because List.Sort is
        /// unstable.
        /// </summary>
        public GameObject GetIndexedPointer()
        {
            var selectables = GetComponentsInChildren<HeistIconControl>().ToList();
            selectables.Sort((a, b) => b.index.CompareTo(a.index));

            return selectables.First().gameObject;
        }

        RectTransform Focus()
        {
            var foci = GetComponentsInChildren<WorldMapFocusPoint>().ToList();
            foci.Sort((a, b) => b.index.CompareTo(a.index));

            // Same highest-index rule for focus points, except FirstOrDefault returns null when
            // there are none.
            return foci.Select((fp) => fp.transform as RectTransform).FirstOrDefault();
        }
        
        /// <summary>
        /// For each arrow, finds where the line from the navigation rectangle's center toward its
        /// icon crosses the rectangle's edge. The arrow is hidden when the icon is at the center,
        /// or when the icon lies inside the rectangle (the edge crossing is farther away than the
        /// icon). Otherwise the arrow sits on the edge, rotated by the signed angle from straight
        /// down to the icon's direction; an icon directly to the right gives +90 degrees.
        /// </summary>
        private void PositionNavigationHelpers()
        {
            var corners = new Vector3[4];
            // Unity orders world corners bottom-left, top-left, top-right, bottom-right;
            // GetClosestIntersectionPoint depends on that order.
            navigationTransform.GetWorldCorners(corners);
            
            Vector3 centerPoint = navigationTransform.TransformPoint(navigationTransform.rect.center);
            
            foreach (var navigationHelper in _navigationHelpers)
            {
                Vector3 iconPosition = navigationHelper.Item1.transform.position;

                Vector3 diff = iconPosition - centerPoint;

                if (diff.magnitude == 0f)
                {
                    navigationHelper.Item2.SetActive(false);
                    continue;
                }

                Vector2 closestIntersection = GetClosestIntersectionPoint(corners, centerPoint, iconPosition);

                // Vector2.zero doubles as the "no hit" result from GetClosestIntersectionPoint.
                if (closestIntersection == Vector2.zero || Vector2.Distance(closestIntersection, centerPoint) > diff.magnitude)
                {
                    navigationHelper.Item2.SetActive(false);
                }
                else
                {
                    navigationHelper.Item2.SetActive(true);
                    navigationHelper.Item2.transform.position = closestIntersection;
                    float angle = Vector2.SignedAngle(Vector2.down, diff);
                    navigationHelper.Item2.transform.eulerAngles = new Vector3(0f, 0f, angle);
                }
            }
        }

        /// <summary>
        /// Tests at most one vertical edge (left if the icon is to the left, otherwise right) and
        /// one horizontal edge (bottom or top), then keeps the hit nearest the center. The edges
        /// are treated as infinite lines, so the nearer hit is where the ray actually exits. For
        /// example, with center (0, 0), half-size 100 by 50 and the icon at (400, 100), the right
        /// edge gives (100, 25) at about 103 and the top gives (200, 50) at about 206, so (100, 25)
        /// is chosen.
        /// </summary>
        private Vector2 GetClosestIntersectionPoint(Vector3[] corners, Vector2 centerPoint, Vector2 iconPosition)
        {
            Vector2[] intersectionPoints = new Vector2[4];
            bool[] pointsDidIntersect = new bool[4];
            Vector2 diff = iconPosition - centerPoint;
            
            // Edges that are not tested leave their pointsDidIntersect entry false, so the loop
            // below skips them.
            intersectionPoints[0] = diff.x < 0 ? GetIntersectionPointCoordinates(corners[0], corners[1], centerPoint, iconPosition, out pointsDidIntersect[0]) : Vector2.zero;
            intersectionPoints[1] = diff.x >= 0 ? GetIntersectionPointCoordinates(corners[2], corners[3], centerPoint, iconPosition, out pointsDidIntersect[1]) : Vector2.zero;
            intersectionPoints[2] = diff.y < 0 ? GetIntersectionPointCoordinates(corners[0], corners[3], centerPoint, iconPosition, out pointsDidIntersect[2]) : Vector2.zero;
            intersectionPoints[3] = diff.y >= 0 ? GetIntersectionPointCoordinates(corners[1], corners[2], centerPoint, iconPosition, out pointsDidIntersect[3]) : Vector2.zero;
            
            var min = float.MaxValue;
            Vector2 closestIntersection = Vector2.zero;

            for (int i = 0; i < intersectionPoints.Length; i++)
            {
                if (pointsDidIntersect[i])
                {
                    var distance = Vector2.Distance(intersectionPoints[i], centerPoint);
                    if (distance < min)
                    {
                        min = distance;
                        closestIntersection = intersectionPoints[i];
                    }
                }
            }

            return closestIntersection;
        }

        /// <summary>
        /// Intersects the infinite lines through A1-A2 and B1-B2. tmp is the 2D cross product of
        /// their directions, which is zero when they are parallel. mu is the position along B, so
        /// the result is B1 + mu(B2 - B1), and mu is not limited to 0..1. For example, A as the
        /// line x = 100 and B from (0, 0) to (400, 100) give tmp 40000, mu 0.25 and the point (100,
        /// 25).
        /// </summary>
        public Vector2 GetIntersectionPointCoordinates(Vector2 A1,
            Vector2 A2, Vector2 B1, Vector2 B2, out bool found)
        {
            float tmp = (B2.x - B1.x) * (A2.y - A1.y) - (B2.y - B1.y) * (A2.x - A1.x);
 
            if (tmp == 0)
            {
                // No solution!
                found = false;
                return Vector2.zero;
            }
        
            var mu = ((A1.x - B1.x) * (A2.y - A1.y) - (A1.y - B1.y) * (A2.x - A1.x)) / tmp;
 
            found = true;
 
            return new Vector2(
                B1.x + (B2.x - B1.x) * mu,
                B1.y + (B2.y - B1.y) * mu
            );
        }
    }
}
