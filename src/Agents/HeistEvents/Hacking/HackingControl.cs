/*
 * Runs a turn-based card hacking screen over a graph of nodes and connections. It links the
 * model's state machine, the cards and table controls, the objectives panel and the dialogs.
 * OnOpen builds everything and fires StartTurn. Each turn then runs OnTurnInit, the table
 * animation, TurnInit and HandleActionResult before control is given to the player. OnTurnEnd
 * leads back to StartTurn. The effects of each card or turn step are gathered in one shared
 * ActionResult. HandleActionResult works out which nodes can be reached from the initial node,
 * checks the objectives and picks the dialog to show. The map mode and the input scheme decide
 * which nodes react to input and which gamepad hints are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.DeckScreen;
using Agents.HeistEvents.Hacking.Cards;
using Agents.HeistEvents.Hacking.ObjectivesList;
using Agents.HeistEvents.Hacking.Nodes;
using Agents.HeistEvents.Hacking.Table;
using Agents.HeistEvents.Hacking.Dialog;
using Agents.Misc;
using Agents.UI;
using Agents.UI.Components;
using Animation;
using Combat;
using AlvoNia;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Generics;
using CALRIVAN.Queue;
using CALRIVAN.Serialization;
using Logic.Graph.Nodes.Map;
using UnityEngine.InputSystem;
using UnityEngine;
using Unity.Services.Analytics;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking
{
    /// <summary>
    /// The Model passed as the type argument drives the turn cycle: Fire sends triggers and
    /// CurrentState is checked before input is handled.
    /// </summary>
    public class HackingControl : HeistEventScreenControl<HackingState, HackingView>, ICardsPlayerControl, ICardQueueHandler, ICardsScreenControl
    {
        public HackingCardsControl cardsControl;
        public HackingTableControl tableControl;
        /// <summary>
        /// handSize is copied from the character's Memory in InitHacking and is the limit shown
        /// next to the hand count in the memory display.
        /// </summary>
        public HackingPlayerModel playerModel;

        // Dialogs
        public LootDialogControl lootedDialogPrefab;
        public LootDialogControl hackingFailedDialogPrefab;
        public ObjectiveCompleteDialogControl objectiveCompleteDialogPrefab;
        public JackOutDialogControl jackOutDialogPrefab;
        /// <summary>
        /// When true, HackingFailedDismiss raises alertness by 1 after rolling the run back.
        /// </summary>
        public bool failedIncreasingAlertness = true;
        public DialogControl connectionTracedDialogPrefab;

        public LootItemList lootItemList;

        public DeckScreenControl deckScreenHelper;

        /// <summary>
        /// True while the objectives panel is open; ObjectivesToggle flips it and sets the matching
        /// gamepad hints.
        /// </summary>
        public bool objectivesState;
        public HackingObjectivesListControl hackingObjectives;

        /// <summary>
        /// Update stops this coroutine whenever the pan vector is non-zero, so manual panning wins
        /// over a running focus move.
        /// </summary>
        private Coroutine _focusCoroutine;

        public Button jackOutBtn;

        public CardInspectControl cardInspectPrefab;

        public TopPanelControl topPanelControl;

        // SCROLL VIEW NAVIGATION
        public ScrollRect scrollView;

        /// <summary>
        /// Pan input already multiplied by 10 and applied every frame in Update. It is reset on
        /// pause and when switching to keyboard and mouse, so the view stops drifting.
        /// </summary>
        private Vector2 _lastMoveVector = Vector2.zero;




        /// <summary>
        /// Built once in InitGamepadBar; its entries are later switched on and off by id.
        /// </summary>
        private GamepadLayout.GamepadBarState _mainGamepadBarState;
        /// <summary>
        /// Primary objectives followed by secondary ones. OnObjectivesNavigate steps and wraps over
        /// this order.
        /// </summary>
        private List<HackingNodeControl> _objectives;

        public string characterId;
        public string deckId;

        private DeckDefinition _deck;
        /// <summary>
        /// Replaced by PrepareActionResult and read by HandleActionResult, which dereferences it. A
        /// result must be prepared before any action is handled.
        /// </summary>
        private ActionResult _currentActionResult;

        /// <summary>
        /// Current map mode
        /// </summary>
        public MapMode _mapMode = MapMode.Mouse;

        /// <summary>
        /// Cached animator parameter hash, triggered on the jack out button when an objective is
        /// completed.
        /// </summary>
        private static readonly int Hinted = Animator.StringToHash("Hinted");


        /// <summary>
        /// Mouse and GamepadNormal let node clicks play the activated card; GamepadInspect only
        /// browses nodes and tooltips.
        /// </summary>
        [Serializable]
        public enum MapMode
        {
            Mouse = 1,
            GamepadNormal = 2,
            GamepadInspect = 3
        }

        /// <summary>
        /// Collects what one action or turn step produced. Each tracer adds a turn, each node
        /// played on is checked for ravens, and the loot feeds the dialogs. handled records whether
        /// HandleActionResult has processed it.
        /// </summary>
        public class ActionResult
        {
            public string name;
            public bool objectivesComplete;
            public bool hackingFailed;
            public List<Loot> lootList = new List<Loot>();

            public List<HackingNodeTracerControl> tracersList = new List<HackingNodeTracerControl>();
            public List<HackingNodeControl> cardPlayedOnNodes = new List<HackingNodeControl>();

            public bool handled;

            public ActionResult(string name)
            {
                this.name = name;
            }

            public void AddLootItems(Loot[] lootItems)
            {
                this.lootList.AddRange(lootItems);
            }
        }

        /// <summary>
        /// InitMapMode calls SetMapMode, which looks up gamepad bar entries by id, so
        /// InitGamepadBar must run before it.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();

            InitHacking();
            InitGamepadBar();
            InitMapMode();
        }



        /// <summary>
        /// Every handler added here is removed in OnPause, so pausing and resuming never doubles a
        /// subscription. PanView is routed on both performed and canceled, so the value read on
        /// release replaces the last pan vector.
        /// </summary>
        public override void OnResume(ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);

            Model.QueueHandler().Resume();

            InputActions().FindAction("Cards/JackOut").performed += OnJackOut;
            InputActions().FindAction("UI/RightClick").performed += OnRightClickDeselectCard;
            InputActions().FindAction("UI/PanView").Enable();
            InputActions().FindAction("UI/PanView").performed += OnPanView;
            InputActions().FindAction("UI/PanView").canceled += OnPanView;
            InputActions().FindAction("Hacking/InspectMode").performed += OnInspectMode;
            InputActions().FindAction("Hacking/ObjectivesPanelToggle").performed += OnObjetivesPanelToggle;
            InputActions().FindAction("Hacking/ObjectivesNavigate").performed += OnObjectivesNavigate;
            InputActions().FindActionMap("Hacking").Enable();
        }

        /// <summary>
        /// Mirrors OnResume: the queue is paused and all input handlers and the Hacking action map
        /// are detached.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            Model.QueueHandler().Pause();

            InputActions().FindAction("Cards/JackOut").performed -= OnJackOut;
            InputActions().FindAction("UI/RightClick").performed -= OnRightClickDeselectCard;
            InputActions().FindAction("UI/PanView").Disable();
            InputActions().FindAction("UI/PanView").performed -= OnPanView;
            InputActions().FindAction("UI/PanView").canceled -= OnPanView;
            InputActions().FindAction("Hacking/InspectMode").performed -= OnInspectMode;
            InputActions().FindAction("Hacking/ObjectivesPanelToggle").performed -= OnObjetivesPanelToggle;
            InputActions().FindAction("Hacking/ObjectivesNavigate").performed -= OnObjectivesNavigate;
            InputActions().FindActionMap("Hacking").Disable();

            _lastMoveVector = Vector2.zero;
        }

        /// <summary>
        /// Once player input is ready, the cursor and the map mode are set for the active control
        /// scheme.
        /// </summary>
        protected override void PlayerInputInit(PlayerInput playerInput)
        {
            base.PlayerInputInit(playerInput);

            UpdateCursor();
        }

        /// <summary>
        /// Keyboard&amp;Mouse shows the cursor and clears any leftover pan. Gamepad hides the
        /// cursor. Any other scheme throws NotSupportedException. The map mode is then chosen again
        /// for the scheme.
        /// </summary>
        private void UpdateCursor()
        {
            switch (MainControl.MainPlayerInput().currentControlScheme)
            {
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true, true, true);
                    _lastMoveVector = Vector2.zero;
                    break;
                case "Gamepad":
                    MainControl.Cursor().SetCursorMode(false, false, false);
                    break;
                default:
                    throw new NotSupportedException();
            }

            InitMapMode();
        }

        /// <summary>
        /// A right click only drops the activated card while the queue is still waiting for its
        /// first target; once targeting has moved on, it is ignored.
        /// </summary>
        private void OnRightClickDeselectCard(InputAction.CallbackContext obj)
        {
            if (!Model.QueueWaitingForInitialTarget())
            {
                return;
            }

            Model.SetActivatedCard(null);
        }

        /// <summary>
        /// Works only in GamepadNormal and only on the frame of the press. It sends a submit event
        /// to the jack out button, so the gamepad takes the same path as clicking it.
        /// </summary>
        private void OnJackOut(InputAction.CallbackContext ctx)
        {
            if (_mapMode != MapMode.GamepadNormal)
            {
                return;
            }

            if (!ctx.action.WasPressedThisFrame())
            {
                return;
            }

            ExecuteEvents.Execute(jackOutBtn.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }

        private void OnPanView(InputAction.CallbackContext ctx)
        {
            var lastMoveVector = ctx.ReadValue<Vector2>();
            this._lastMoveVector = lastMoveVector * 10; // speed boost!
        }

        /// <summary>
        /// The action is reset at once, even when it is ignored outside TurnControl. Clearing
        /// lastSelected makes SetMapMode pick a new selection. From Mouse or GamepadInspect this
        /// switches to GamepadNormal; from GamepadNormal it switches to GamepadInspect.
        /// </summary>
        private void OnInspectMode(InputAction.CallbackContext ctx)
        {
            ctx.action.Reset();

            if (Model.CurrentState() != CardsBaseState.State.TurnControl)
            {
                return;
            }

            lastSelected = null;

            if (_mapMode == MapMode.GamepadNormal)
            {
                SetMapMode(MapMode.GamepadInspect, true);
            }
            else
            {
                SetMapMode(MapMode.GamepadNormal, true);
            }
        }

        /// <summary>
        /// Turns the pan vector into a change of normalized scroll position. Example: pan x 10,
        /// content width 2000, viewport 1000 gives 10/1000 = 0.01. At 60 fps that is multiplied by
        /// 0.0167*50 ≈ 0.83, so the view moves about 0.0083 per frame, or half its range per
        /// second. The result is clamped to 0..1.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (MainControl.IsGamepadOn())
            {
                if (_lastMoveVector.magnitude > 0 && _focusCoroutine != null)
                {
                    StopCoroutine(_focusCoroutine);
                }

                // manual calc cause the scroll view is not precise
                var viewportRect = ((RectTransform) scrollView.transform).rect;
                var contentRect = scrollView.content.rect;

                // An axis whose content is about the size of the viewport gets no movement, which
                // also avoids dividing by zero below.
                var horizontalEnabled = !Mathf.Approximately(contentRect.width, viewportRect.width);
                var verticalEnabled = !Mathf.Approximately(contentRect.height, viewportRect.height);

                var horizontal = horizontalEnabled ? this._lastMoveVector.x / (contentRect.width - viewportRect.width) : 0;
                var vertical = verticalEnabled ? this._lastMoveVector.y / (contentRect.height - viewportRect.height) : 0;

                var position = scrollView.normalizedPosition + new Vector2(horizontal, vertical) * (Time.deltaTime * 50);

                // clamp position to valid range
                scrollView.normalizedPosition = new Vector2(Mathf.Clamp01(position.x), Mathf.Clamp01(position.y));
            }
        }


        /// <summary>
        /// Must run once before the first turn. Connections are set up before nodes, and
        /// reachability is marked before the initial node is captured. Objectives are gathered
        /// before the turn display and the cards. Cards are generated from the deck and registered
        /// on the table before the hand is dealt. Firing StartTurn last begins the turn cycle once
        /// all of this is ready.
        /// </summary>
        public void InitHacking()
        {
            Model.Init(this, Model.turnLimit);

            CharacterState character = MainControl.CurrentProgressScope().GetCharacter(characterId);
            playerModel.handSize = character.Memory;
            _deck = MainControl.GetDeckDefinition(deckId);

            foreach (HackingNodeConnection connection in Model.connections)
            {
                connection.InitConnection();
            }

            foreach (HackingNodeControl node in Model.nodes)
            {
                node.InitNode(NodeClicked, NodeSelected, NodeHovered);
            }

            // Any Invisible or Revealed node that cannot be reached from the initial node becomes
            // Inaccessible here, before play starts.
            MarkAccessibleNetwork();

            Model.initialNode.Capture();

            // The trash node is optional; it is captured only when it is present and active.
            if (Model.trashNode && Model.trashNode.isActiveAndEnabled)
            {
                Model.trashNode.Capture();
            }

            hackingObjectives.InitObjectives(Model.nodes);
            _objectives = new List<HackingNodeControl>();
            _objectives.AddRange(hackingObjectives.primaryObjectives);
            _objectives.AddRange(hackingObjectives.secondaryObjectives);

            View.UpdateTurn(Model.turnLimit, Model.currentTurn);

            cardsControl.playerStats = playerModel;
            cardsControl.GenerateCards(this, _deck.cards);

            foreach (CardInstanceControl card in cardsControl.AllCards())
            {
                tableControl.RegisterCard(card);
            }

            cardsControl.SetMain(true);
            cardsControl.SetCurrent(true);

            playerModel.SubscribeStatsChange(OnCurrentPlayerStatsChange);

            tableControl.InitTableControlForPlayer(this);
            tableControl.CurrentPlayerChanged(null, this);

            cardsControl.SetDisplayed(true, true, new Callback(() => { Debug.Log("cards initiated"); }));
            cardsControl.CardManipulationSubscribe(CardManipulation);
            cardsControl.InitHand();

            Model.Fire(CardsBaseState.Trigger.StartTurn);
        }

        private void InitMapMode()
        {
            if (MainControl.MainPlayerInput().currentControlScheme == "Gamepad")
            {
                SetMapMode(MapMode.GamepadNormal, false);
            }
            else
            {
                SetMapMode(MapMode.Mouse, false);
            }
        }

        /// <summary>
        /// Runs on every card move. The memory display is refreshed with the hand count against
        /// handSize. A card moved to Garbage also damages the Garmr nodes.
        /// </summary>
        private void CardManipulation(ICardsControl cardscontrol, CardInstanceControl card, ICardsControl.CardTarget from, ICardsControl.CardTarget to,
            Callback callback)
        {
            tableControl.UpdateMemory(cardsControl.hand.CardsCount(), playerModel.handSize);
            
            if (to == ICardsControl.CardTarget.Garbage)
            {
                ProcessGarmrDamage();
            }
        }

        /// <summary>
        /// Each Garmr node that is neither Destroyed nor Captured takes 1 damage for each card sent
        /// to Garbage. Example: with three Garmr nodes, one of them captured, a discard damages the
        /// other two by 1 each.
        /// </summary>
        private void ProcessGarmrDamage()
        {
            foreach (HackingNodeGarmrControl garmrNodeControl in Model.nodes.OfType<HackingNodeGarmrControl>())
            {
                if (garmrNodeControl.CurrentStats().state != HackingNodeState.Destroyed && garmrNodeControl.CurrentStats().state != HackingNodeState.Captured)
                {
                    garmrNodeControl.TakeDamage(1);
                }
            }
        }

        private void DismissMessage()
        {
            MainControl.DismissHelperScreen();
        }

        public void OnCurrentPlayerStatsChange(PlayerStatsModel stats)
        {
            tableControl.UpdateHandActivable();
        }

        public void CardManipulationSubscribe(CardManipulationEvent manipulationEvent)
        {
            cardsControl.CardManipulationSubscribe(manipulationEvent);
        }

        public void CardManipulationUnsubscribe(CardManipulationEvent manipulationEvent)
        {
            cardsControl.CardManipulationUnsubscribe(manipulationEvent);
        }

        public void StatsChangeSubscribe(PlayerStatsModel.OnStatsChangeDelegate listener)
        {
            playerModel.SubscribeStatsChange(listener);
        }

        public void StatsChangeUnsubscribe(PlayerStatsModel.OnStatsChangeDelegate listener)
        {
            playerModel.UnsubscribeStatsChange(listener);
        }


        private void OnObjetivesPanelToggle(InputAction.CallbackContext ctx)
        {
            ObjectivesToggle();
        }

        /// <summary>
        /// Closing the panel while in GamepadInspect returns to GamepadNormal without resetting the
        /// interaction state. The open hint shows while the panel is closed; the close and navigate
        /// hints show while it is open.
        /// </summary>
        public void ObjectivesToggle()
        {
            objectivesState = !objectivesState;

            if (objectivesState == false && _mapMode == MapMode.GamepadInspect)
            {
                SetMapMode(MapMode.GamepadNormal, false);
            }

            _mainGamepadBarState.ById("hacking_objectives_open").SetEnabled(!objectivesState);
            _mainGamepadBarState.ById("hacking_objectives_close").SetEnabled(objectivesState);
            _mainGamepadBarState.ById("hacking_objectives_navigate").SetEnabled(objectivesState);

            hackingObjectives.Toggle();
        }

        /// <summary>
        /// Only during TurnControl. It opens the panel and enters inspect mode if needed, then
        /// moves the selection along _objectives. A negative input steps forward and a positive one
        /// steps back. With no current selection it picks the first item (negative) or the last.
        /// Example with 3 objectives: selected 2 and move -1 gives 3, which wraps to 0; selected 0
        /// and move +1 gives -1, which wraps to 2.
        /// </summary>
        private void OnObjectivesNavigate(InputAction.CallbackContext ctx)
        {
            if (Model.CurrentState() != CardsBaseState.State.TurnControl)
            {
                return;
            }

            if (!objectivesState)
            {
                ObjectivesToggle();
            }

            if (_mapMode != MapMode.GamepadInspect)
            {
                SetMapMode(MapMode.GamepadInspect, true);
            }

            var move = ctx.ReadValue<float>();
            var index = 0;

            var currTracingIndex = _objectives.FindIndex(objective => objective.selected);

            if (currTracingIndex == -1)
            {
                index = move < 0 ? 0 : _objectives.Count - 1;
            }
            else
            {
                index = currTracingIndex + (move < 0 ? 1 : -1);
                
                if (index < 0)
                {
                    // First item reached, pick last one
                    index = _objectives.Count - 1;
                }
                if (index == _objectives.Count)
                {
                    // Last item reached, pick first one
                    index = 0;
                }
            }


            var item = _objectives[index];

            var itemGameObject = item.gameObject;
            SetSelected(itemGameObject);
            item.CenterView();
        }


        /** CALLBACK METHODS *******/
        public void OnTurnInit()
        {
            Debug.Log("on loop turn init");
            PrepareActionResult("loop turn init");
            tableControl.OnTurnInit(new Callback(initTurnAnimationCallback));
        }

        /// <summary>
        /// If HandleActionResult returns false, objectives have just failed and the failure dialog
        /// is open. InitializeControl is then not fired, and the player gets no control this turn.
        /// </summary>
        private void initTurnAnimationCallback()
        {
            Debug.Log("init turn callback");

            TurnInit(new Callback(() =>
            {
                if (!HandleActionResult())
                {
                    return;
                }

                Model.Fire(CardsBaseState.Trigger.InitializeControl);
            }));
        }

        /// <summary>
        /// The nodes are updated first, and the callback then runs synchronously.
        /// </summary>
        public void TurnInit(Callback callback)
        {
            tableControl.UpdateHandActivable();

            foreach (HackingNodeControl node in Model.nodes)
            {
                node.OnTurnInit(Model.currentTurn, Model.round);
            }

            callback?.Invoke();
        }

        /// <summary>
        /// Turns top panel navigation back on (OnCardSelector turns it off) and resets node
        /// interactivity. On a gamepad, a previous selection is kept only if it is a card view. If
        /// the event system did not end up on the initial selection, it is set again.
        /// </summary>
        public void OnTurnControl()
        {
            tableControl.OnTurnControl();
            ToggleTopPanelNavigation(true);
            UpdateNodesNavigation();

            if (MainControl.IsGamepadOn())
            {
                // when turn changes we should reset the selection
                if (lastSelected != null && lastSelected.GetComponent<CardInstanceView>() == null)
                {
                    lastSelected = null;
                }

                SetSelected(GetInitSelection());

                var newItem = GetInitSelection();
                if (newItem != EventSystem.current.currentSelectedGameObject)
                {
                    SetSelected(newItem);
                }
            }
        }

        public void OnTurnControlExit()
        {
        }

        public void DrawCard(Callback callback)
        {
            cardsControl.EvtDrawCard(null, callback);
        }

        /// <summary>
        /// Records the card as last played and refreshes the memory display. It then resets the
        /// interaction state, handles the current result (its return value is ignored) and finally
        /// runs the callback.
        /// </summary>
        public void CardPlayed(CardInstanceControl card, Callback callback)
        {
            cardsControl.CardPlayed(card);
            playerModel.LastPlayedCard = card;
            tableControl.UpdateMemory(cardsControl.hand.CardsCount(), playerModel.handSize);

            Model.ResetInteractionState();
            HandleActionResult();

            callback?.Invoke();
        }

        public bool IsMain()
        {
            return true;
        }

        /// <summary>
        /// This control is always the main one (IsMain returns true), and calling this setter
        /// throws.
        /// </summary>
        public void SetMain(bool main)
        {
            throw new InvalidCastException("This method should not be called");
        }

        public CardInstanceControl LastPlayedCard()
        {
            return playerModel.LastPlayedCard;
        }

        public DeckDefinition GetDeckDefinition()
        {
            return _deck;
        }

        public ICardsControl CardsControl()
        {
            return cardsControl;
        }

        /**
         * NODE EVENTS CALLBACKS
         */

        /// <summary>
        /// When a hackable node is clicked => select it with the activated card
        /// </summary>
        /// <param name="node">node clicked</param>
        public void NodeClicked(HackingNodeControl node)
        {

            // In GamepadInspect, clicks are ignored so browsing cannot play cards.
            if (_mapMode != MapMode.Mouse && _mapMode != MapMode.GamepadNormal)
            {
                return;
            }

            // A node captured by this shortcut ends the click, so no card is applied.
            if (HaxSuccessCapture(node))
            {
                return;
            }

            if (Model.ActivatedCard() == null)
            {
                // no card selected, action not available
                return;
            }

            if (!node.IsSelectable())
            {
                // node is not selectable - in range list
                return;
            }

            // select this node with actual card
            Model.nodeSelector.SelectNode(node);
        }

        /// <summary>
        /// In Mouse and GamepadNormal the tooltip shows only during TurnControl, and hover goes to
        /// the node selector. In GamepadInspect the second ToggleTooltip overrides the first, so
        /// the tooltip follows selection in any state. Objective nodes also show or hide their
        /// expanded item.
        /// </summary>
        public void NodeSelected(HackingNodeControl node, bool selected)
        {
            node.ToggleTooltip(selected && Model.CurrentState() == CardsBaseState.State.TurnControl);

            if (node.objectiveType != ObjectiveType.None)
            {
                node.objectiveExpandedItem.SetActive(selected);
            }

            switch (_mapMode)
            {
                case MapMode.Mouse:
                case MapMode.GamepadNormal:
                    Model.nodeSelector.NodeHovered(node, selected);
                    break;
                case MapMode.GamepadInspect:
                    node.ToggleTooltip(selected);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Node highlight is done by the visual event listener in the node
        /// </summary>
        /// <param name="node"></param>
        /// <param name="hovered"></param>
        public void NodeHovered(HackingNodeControl node, bool hovered)
        {
            node.ToggleTooltip(hovered && Model.CurrentState() == CardsBaseState.State.TurnControl);
        }

        // QUEUE HANDLER INTERFACE

        public void QueueEnded(QueueHandler queueHandler)
        {
            // When the card queue finishes, the queued card counts as played. The activated card
            // is then cleared so the next click needs a new card.
            CardPlayed(queueHandler.queueCard, null);
            Model.SetActivatedCard(null);
        }

        /// <summary>
        /// Top panel navigation is off while a target is being chosen and comes back in
        /// OnTurnControl.
        /// </summary>
        public void OnCardSelector()
        {
            ToggleTopPanelNavigation(false);

            Debug.Log("card selector");
        }

        public void OnCardQueue()
        {
            Debug.Log("card queue");
        }

        public void EndTurn()
        {
            Model.Fire(CardsBaseState.Trigger.EndTurn);
        }

        /// <summary>
        /// The end-turn draw balancing is queued, and the table's end animation then fires
        /// StartTurn through EndTurnAnimationCallback, which closes the turn loop.
        /// </summary>
        public void OnTurnEnd()
        {
            View.UpdateTurn(Model.turnLimit, Model.currentTurn);

            ActionQueue.Enqueue(cardsControl.EndTurnBalanceDraw());

            tableControl.EndTurn(new Callback(EndTurnAnimationCallback));
        }

        private void EndTurnAnimationCallback()
        {
            Model.Fire(CardsBaseState.Trigger.StartTurn);
        }

        /// <summary>
        /// If objectives check as met, the traced dialog is shown and leads to the success
        /// dismissal; otherwise the failed dialog is shown.
        /// </summary>
        public void OnGameOver()
        {
            if (Model.CheckObjectives())
            {
                DialogHackingTraced();
            }
            else
            {
                DialogHackingFailed();
            }
        }

        public GamepadLayout GetGamepadLayout()
        {
            return gamepadLayout;
        }

        public GamepadLayout.GamepadBarState MainGamepadBarState()
        {
            return _mainGamepadBarState;
        }

        /// <summary>
        /// The primary button jacks out as a success and the secondary one only closes the dialog
        /// so hacking goes on. Loot items are added before Resize so the layout covers them. The
        /// jack out button is then given the Hinted animation.
        /// </summary>
        private void DialogObjectiveComplete(Loot[] lootItems)
        {
            var dialogScreenHelper = MainControl.InitDialogScreenHelper(objectiveCompleteDialogPrefab);
            var dialog = dialogScreenHelper.GetDialog<ObjectiveCompleteDialogControl>();

            var title = "ui.hacking.dialogs.objective_complete_title";
            var desc = "ui.hacking.dialogs.objective_complete_desc";
            var btnJackOut = "ui.hacking.dialogs.objective_complete_ended_jackout_btn";
            var btnContinue = "ui.hacking.dialogs.objective_complete_ended_continue_btn";

            dialog.SetMessage(title, desc, btnJackOut, HackingSucceededDismiss);
            dialog.secondaryBtn.SetTextId(btnContinue);
            dialog.secondaryBtn.GetComponent<Button>().onClick.AddListener(DismissMessage);
            foreach (Loot lootItem in lootItems)
            {
                var lootItemControl = Instantiate(lootItemList.Get(lootItem.lootType, lootItem.lootPositive), dialog.lootItems);
                lootItemControl.SetValue(lootItem.lootType, lootItem.lootValue);
                dialog.AddLootItem(lootItemControl);
            }

            dialog.Resize();

            dialogScreenHelper.ActivateDialog();

            jackOutBtn.animator.SetTrigger(Hinted);
            
        }

        /// <summary>
        /// The jack out outcome is decided when the dialog opens: success if objectives check as
        /// met at that moment, failure otherwise. Both the secondary and close buttons just dismiss
        /// it.
        /// </summary>
        public void DialogJackOut()
        {
            var dialogScreenHelper = MainControl.InitDialogScreenHelper(jackOutDialogPrefab);
            var dialog = dialogScreenHelper.GetDialog<JackOutDialogControl>();

            var title = "ui.hacking.dialogs.jack_out_title";
            var desc = "ui.hacking.dialogs.jack_out_desc";
            var btnJackOut = "ui.hacking.dialogs.jack_out_jack_out";
            var btnContinue = "ui.hacking.dialogs.jack_out_keep_hacking";

            dialog.SetMessage(title, desc, btnJackOut, Model.CheckObjectives() ? HackingSucceededDismiss : HackingFailedDismiss);
            dialog.secondaryBtn.SetTextId(btnContinue);
            dialog.secondaryBtn.GetComponent<Button>().onClick.AddListener(DismissMessage);
            dialog.closeBtn.onClick.AddListener(DismissMessage);

            dialogScreenHelper.ActivateDialog();
        }

        private void DialogHackingTraced()
        {
            var dialogScreenHelper = MainControl.InitDialogScreenHelper(connectionTracedDialogPrefab);
            var dialog = dialogScreenHelper.GetDialog<MessageDialogControl>();

            var title = "ui.hacking.dialogs.hacking_ended_title";
            var desc = "ui.hacking.dialogs.hacking_ended_desc";
            var btn = "ui.hacking.dialogs.hacking_ended_btn";

            dialog.SetMessage(title, desc, btn, HackingSucceededDismiss);
            dialogScreenHelper.ActivateDialog();
        }

        /// <summary>
        /// Shows one Alertness loot item with the value "1" next to the failure message.
        /// </summary>
        private void DialogHackingFailed()
        {
            var dialogScreenHelper = MainControl.InitDialogScreenHelper(hackingFailedDialogPrefab);
            var dialog = dialogScreenHelper.GetDialog<LootDialogControl>();

            var title = "ui.hacking.dialogs.hacking_failed_title";
            var desc = "ui.hacking.dialogs.hacking_failed_desc";
            var btn = "ui.hacking.dialogs.hacking_failed_btn";

            dialog.SetMessage(title, desc, btn, HackingFailedDismiss);

            var lootItemControl = Instantiate(lootItemList.Get(Logic.Loot.LootType.Alertness, false));
            lootItemControl.SetValue(Logic.Loot.LootType.Alertness, "1");
            dialog.AddLootItem(lootItemControl);

            dialog.Resize();

            dialogScreenHelper.ActivateDialog();
        }

        /// <summary>
        /// Used for loot gained when no objective was completed by the same action; dismissing just
        /// closes it.
        /// </summary>
        private void DialogLooted(Loot[] lootItems)
        {
            var dialogScreenHelper = MainControl.InitDialogScreenHelper(lootedDialogPrefab);
            var dialog = dialogScreenHelper.GetDialog<LootDialogControl>();

            var title = "ui.hacking.dialogs.loot_info_title";
            var desc = "ui.hacking.dialogs.loot_info_desc";
            var btn = "ui.hacking.dialogs.loot_info_btn";

            dialog.SetMessage(title, desc, btn, DismissMessage);

            foreach (Loot lootItem in lootItems)
            {
                var lootItemControl = Instantiate(lootItemList.Get(lootItem.lootType, lootItem.lootPositive));
                lootItemControl.SetValue(lootItem.lootType, lootItem.lootValue);
                dialog.AddLootItem(lootItemControl);
            }

            dialog.Resize();

            dialogScreenHelper.ActivateDialog();
        }

        /// <summary>
        /// Sends a hackingSuccess analytics event with the active team's data node id and name, or
        /// "-" when there is no team or node, then finalizes the node.
        /// </summary>
        private void HackingSucceededDismiss()
        {
            HeistMapNode node = MainControl.HeistProgress().GetActiveTeam()?.activeDataNode;

            AnalyticsService.Instance.CustomData("hackingSuccess", new Dictionary<string, object>()
                {
                    { "itemId", node?.id ?? "-" },
                    { "itemName", node?.name ?? "-" }
                }
            );

            FinalizeNode();
        }

        /// <summary>
        /// Sends the failure analytics event, rolls the run back, optionally raises alertness and
        /// then fails the node, in that order.
        /// </summary>
        private void HackingFailedDismiss()
        {
            HeistMapNode node = MainControl.HeistProgress().GetActiveTeam()?.activeDataNode;

            AnalyticsService.Instance.CustomData("hackingFail", new Dictionary<string, object>()
                {
                    { "itemId", node?.id ?? "-" },
                    { "itemName", node?.name ?? "-" }
                }
            );

            MainControl.HeistProgress().RollbackRun();

            if (failedIncreasingAlertness)
            {
                MainControl.HeistProgress().IncreaseAlertness(1);
            }

            FailNode();
        }

        /// <summary>
        /// ACTION RESULT
        /// </summary>
        /// <returns></returns>
        public ActionResult GetCurrentActionResult()
        {
            return _currentActionResult;
        }

        /// <summary>
        /// A result that was never handled is only logged; it is replaced anyway.
        /// </summary>
        public void PrepareActionResult(string name)
        {
            if (_currentActionResult != null && !_currentActionResult.handled)
            {
                Debug.Log("unhandled ! " + _currentActionResult.name);
            }

            _currentActionResult = new ActionResult(name);
        }

        public void ClearActionResult()
        {
            _currentActionResult = null;
        }

        /// <summary>
        /// Reachability is recomputed first, because captures may open or close paths. The
        /// objective flags are saved before CheckObjectives so that only changes made by this
        /// action show a dialog. Dialog priority: newly failed shows the failed dialog and returns
        /// false; newly completed shows the objective dialog with the loot; otherwise any loot
        /// shows the loot dialog. Otherwise it returns true with no dialog.
        /// </summary>
        public bool HandleActionResult()
        {
            MarkAccessibleNetwork();

            var objectivesWereFailed = Model.objectivesFailed;
            var objectivesWereCompleted = Model.objectivesCompleted;

            Model.CheckObjectives();

            _currentActionResult.handled = true;

            // ravens must be toggled after objective check!

            foreach (HackingNodeRavensControl ravensControl in _currentActionResult.cardPlayedOnNodes.OfType<HackingNodeRavensControl>())
            {
                if (ravensControl.CurrentStats().state == HackingNodeState.Captured)
                {
                    continue;
                }

                ravensControl.ToggleRaven(this);
            }

            // Each tracer raises the turn limit and the current turn by 1 each, so the turns left
            // stay the same. Example: limit 10, current 4 and two tracers give 12 and 6.
            if (_currentActionResult.tracersList.Count > 0)
            {
                foreach (HackingNodeTracerControl tracer in _currentActionResult.tracersList)
                {
                    // sum +1 to both values (no matter tracer state)
                    Model.turnLimit++;
                    Model.currentTurn++;
                }

                View.UpdateTurn(Model.turnLimit, Model.currentTurn);
            }

            foreach (HackingNodeControl node in Model.nodes)
            {
                node.UpdateView();
            }

            if (!objectivesWereFailed && Model.objectivesFailed)
            {
                DialogHackingFailed();
                return false;
            }

            if (!objectivesWereCompleted && Model.objectivesCompleted)
            {
                DialogObjectiveComplete(_currentActionResult.lootList.ToArray());
                return true;
            }

            if (_currentActionResult.lootList.Count > 0)
            {
                DialogLooted(_currentActionResult.lootList.ToArray());
                return true;
            }
            
            return true;
        }

        /// <summary>
        /// Works only when MainControl.haxMode is on and a keyboard exists. A click with Shift and
        /// Space held captures the node directly. It uses a new result named after this object and
        /// handles it at once, and returning true stops NodeClicked.
        /// </summary>
        private bool HaxSuccessCapture(HackingNodeControl nodeControl)
        {
            if (MainControl.haxMode && Keyboard.current != null)
            {
                bool leftShiftPressed = Keyboard.current.shiftKey.isPressed;
                bool spaceKeyPressed = Keyboard.current.spaceKey.isPressed;
                if (leftShiftPressed && spaceKeyPressed)
                {
                    _currentActionResult = new ActionResult(name);
                    nodeControl.Capture();
                    HandleActionResult();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// DECK - GARBAGE - CARD INSPECTION
        /// </summary>
        /// <param name="card">card to inspect</param>
        public void ShowCardInspect(CardInstanceControl card)
        {
            // do nothing :)
        }

        /// <summary>
        /// A remembered selection comes first. Otherwise it is the view of the first interactable
        /// card in the hand, or null when no card can be played.
        /// </summary>
        public override GameObject GetInitSelection()
        {
            if (lastSelected != null)
            {
                return lastSelected;
            }

            var cards = cardsControl.Hand().Cards().Where(card => card.ObtainStats().interactable)
                .ToList();

            if (cards.Count > 0)
            {
                return cards[0].ObtainView().gameObject;
            }

            return null;
        }


        // GAMEPAD LAYOUT

        private void InitGamepadBar()
        {
            // Paired entries share an action and swap by id: inspect enable and disable,
            // objectives open and close. Those added with false start hidden until SetMapMode or
            // ObjectivesToggle turns them on.
            _mainGamepadBarState = new GamepadLayout.GamepadBarState();

            _mainGamepadBarState.Add("UI/PanView", "common_pan", GamepadLayout.Side.Left);
            _mainGamepadBarState.Add("Cards/DeckInspect", "hacking_deck_inspect", GamepadLayout.Side.Left);
            _mainGamepadBarState.Add("Cards/GarbageInspect", "hacking_garbage_inspect", GamepadLayout.Side.Left);
            _mainGamepadBarState.Add("Hacking/InspectMode", "hacking_inspect_enable", GamepadLayout.Side.Left);
            _mainGamepadBarState.Add("Hacking/InspectMode", "hacking_inspect_disable", GamepadLayout.Side.Left, false);
            _mainGamepadBarState.Add("Hacking/ObjectivesPanelToggle", "hacking_objectives_open", GamepadLayout.Side.Left);
            _mainGamepadBarState.Add("Hacking/ObjectivesPanelToggle", "hacking_objectives_close", GamepadLayout.Side.Left, false);
            _mainGamepadBarState.Add("Hacking/ObjectivesNavigate", "hacking_objectives_navigate", GamepadLayout.Side.Left, false);
            _mainGamepadBarState.Add("Cards/JackOut", "hacking_jack_out", GamepadLayout.Side.Right);
            _mainGamepadBarState.Add("Cards/EndTurn", "hacking_end_turn", GamepadLayout.Side.Right);
            _mainGamepadBarState.Add("UI/Navigate", "common_navigate", GamepadLayout.Side.Right);
            _mainGamepadBarState.Add("UI/Submit", "card_activate", GamepadLayout.Side.Right, false);

            gamepadLayout.AddState(_mainGamepadBarState);
        }

        public void ToggleTopPanelNavigation(bool navigationEnabled)
        {
            topPanelControl.ToggleNavigation(navigationEnabled);
        }

        /// <summary>
        /// Updates node interactivity first, then swaps the inspect hints. Entering inspect mode
        /// can clear hand and bottom panel interaction, re-docks the hand and selects the node
        /// nearest the view center. Leaving it can reset interaction and always re-selects from the
        /// hand. withInterctionState is false for mode changes not made by the player.
        /// </summary>
        private void SetMapMode(MapMode newMode, bool withInterctionState)
        {
            _mapMode = newMode;

            // update nodes states
            UpdateNodesNavigation();

            if (_mapMode == MapMode.GamepadInspect)
            {
                // gamepad bar
                _mainGamepadBarState.ById("hacking_inspect_enable").SetEnabled(false);
                _mainGamepadBarState.ById("hacking_inspect_disable").SetEnabled(true);

                // reset cards interaction state
                if (withInterctionState)
                {
                    Model.GetInteractionState().BottomPanel = false;
                    Model.GetInteractionState().Hand = false;
                }

                // update hand
                cardsControl.Hand().UpdateDockedCardsPositionsAndMove();

                // select center node
                SelectCenterNode();
            }
            else
            {
                // gamepad bar
                _mainGamepadBarState.ById("hacking_inspect_enable").SetEnabled(true);
                _mainGamepadBarState.ById("hacking_inspect_disable").SetEnabled(false);

                if (withInterctionState)
                {
                    Model.ResetInteractionState();
                }

                lastSelected = null;
                SetSelected(GetInitSelection());
            }
        }

        /// <summary>
        /// Selects the nearest node to center of the viewport
        /// </summary>
        private void SelectCenterNode()
        {
            var viewport = scrollView.transform as RectTransform;
            var viewportCenter = viewport.TransformPoint(viewport.rect.center);

            // select nearest
            var nearestNode = Model.nodes.First();
            var dNear = Vector3.Distance(viewportCenter, nearestNode.transform.position);
            foreach (HackingNodeControl node in Model.nodes)
            {
                var d = Vector3.Distance(viewportCenter, node.transform.position);
                if (dNear > d)
                {
                    nearestNode = node;
                    dNear = d;
                }
            }

            SetSelected(nearestNode.gameObject);
        }

        /// <summary>
        /// Nodes must be enabled/disabled for interaction so we can use views (mouse hover, turn on preview, etc)
        /// </summary>
        private void UpdateNodesNavigation()
        {
            // Nodes take pointer interaction and show tooltips in Mouse and GamepadInspect but not
            // in GamepadNormal. The selectable flag is cleared for every node either way.
            var interactable = _mapMode != MapMode.GamepadNormal;

            // WE MUST LOOP HERE TO AVOID ITERATION ERROR - hackingnodes are iterating too
            foreach (HackingNodeControl node in Model.nodes)
            {
                node.SetInteractable(interactable);
                node.SetSelectable(false);
                node.SetTooltipVisible(interactable);
            }

        }

        /// <summary>
        /// Find accessible network of nodes from the first node
        /// Change nodes state to reflect which nodes are accessible by their current state
        /// </summary>
        private void MarkAccessibleNetwork()
        {
            // invalidate visited and check nodes - which are supposed to change the accessibility!
            foreach (var node in Model.nodes)
            {
                node.CurrentStats().accessible = false;
            }

            // invalidate visited state - may change accessibleNetwork
            foreach (var connection in Model.connections)
            {
                connection.CurrentState().visited = false;
                connection.CurrentState().accessibleNetwork = false;
            }

            AccessibleNetworkRecursive(Model.initialNode);

            foreach (HackingNodeControl node in Model.nodes)
            {
                switch (node.CurrentStats().state)
                {
                    case HackingNodeState.Invisible:
                    case HackingNodeState.Revealed:
                        // revealed or invisible blocks may become inaccessible
                        if (!node.CurrentStats().accessible)
                        {
                            node.UpdateState(HackingNodeState.Inaccessible);
                        }

                        break;
                    case HackingNodeState.Inaccessible:
                    case HackingNodeState.Captured:
                    case HackingNodeState.Destroyed:
                    case HackingNodeState.Disabled:
                        // blocks already accessed, nothing to do
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // update connections colors
            foreach (HackingNodeConnection connection in Model.connections)
            {
                connection.UpdateState();
            }
        }

        /// <summary>
        /// Depth-first walk. Each unvisited connection is followed once and marked as part of the
        /// network. The walk enters a node only if it is not yet accessible, after clearing visited
        /// on that node's other connections. Example with a triangle A-B-C from A: AB leads to B,
        /// BC leads to C, and CA is marked but stops at A, so all three connections are painted.
        /// Recursion depth grows with the longest path.
        /// </summary>
        private void AccessibleNetworkRecursive(HackingNodeControl node)
        {
            node.CurrentStats().accessible = true;

            // get connections from it
            foreach (HackingNodeConnection connection in node.Connections())
            {
                // find a connection to follow
                if (!connection.CurrentState().visited)
                {
                    // follow the connection ONLY ONCE to avoid endless loops
                    connection.CurrentState().visited = true;

                    // go to the other node from the condition
                    HackingNodeControl otherNode = connection.OtherNode(node);

                    // mark connection as accessible network to paint it later
                    connection.CurrentState().accessibleNetwork = true;

                    // follow recursive only if node was not yet flagged as accessible - just to reduce recursion calls
                    if (!otherNode.CurrentStats().accessible)
                    {
                        // reset visited connections from other nodes! cause other node was not visited by the connection before
                        foreach (HackingNodeConnection otherConnection in otherNode.connections)
                        {
                            // safe comparision - not equals
                            if (otherConnection != connection)
                            {
                                otherConnection.CurrentState().visited = false;
                            }
                        }

                        AccessibleNetworkRecursive(otherNode);
                    }

                    // continue finding other connections...
                }
            }
        }

        /// <summary>
        /// Reveals only nodes that are both Invisible and reachable; unreachable ones stay hidden.
        /// </summary>
        public void RevealAllNodes()
        {
            foreach (HackingNodeControl node in Model.nodes)
            {
                if (node.CurrentStats().state == HackingNodeState.Invisible && node.CurrentStats().accessible)
                {
                    node.Reveal();
                }
            }
        }

        /// <summary>
        /// Sets the preview flag on the model, every node and every connection under a lock on
        /// Model. Only switching preview on asks the model queue to preview.
        /// </summary>
        public void SetPreviewMode(bool preview)
        {
            lock (Model)
            {
                Debug.Log($"preview mode: {preview}");
                Model.preview = preview;

                foreach (HackingNodeControl node in Model.nodes)
                {
                    node.SetPreview(preview);
                }

                foreach (HackingNodeConnection connection in Model.connections)
                {
                    connection.SetPreview(preview);
                }

                if (preview)
                {
                    Model.QueuePreview();
                }
            }
        }


        /// <summary>
        /// Scrolls the node into view and makes it the event system's selection.
        /// </summary>
        public void CenterToNode(HackingNodeControl node)
        {
            ScrollViewFocusFunctions.FocusOnItem(scrollView, node.transform as RectTransform);
            EventSystem.current.SetSelectedGameObject(node.gameObject);
        }
    }
}
