/*
 * Runs a branching dialogue screen from a node graph loaded from a text asset, with the graph's
 * nodes calling back into this control. InitDialogue processes the start node, and each node later
 * calls MoveToNode, AddTextBubble, AddChoices, SelectChoice, AddLoot or ExitDialogue to go
 * forward. A voice line plays through an FMOD event when one exists for the text id, and otherwise
 * an optional timer auto-advances the line. FMOD callbacks may arrive off the main thread, so they
 * only queue the event path and type into a static list under a lock, and Update drains that list
 * on the main thread. OnResume and OnPause subscribe and unsubscribe the same input handlers and
 * resume or pause the current line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.HeistEvents.Choice.ChoicesList;
using Agents.HeistEvents.Combat.EncounterResult;
using Agents.HeistEvents.Dialogue.Actor;
using Agents.HeistEvents.Dialogue.Text;
using AOT;
using FMOD.Studio;
using FMODUnity;
using static AlvoNia.GamepadLayout;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Graph;
using Logic.Graph.Points;
using Logic.Graph.Nodes.Common;
using Logic.Graph.Nodes.Dialogue;
using static Logic.Loot;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using STOP_MODE = FMOD.Studio.STOP_MODE;

namespace Agents.HeistEvents.Dialogue
{
    public class DialogueControl : HeistEventScreenControl<Model, DialogueView>
    {
        private GraphData _data;
        private DialogueInit _initialNode;
        private DialogueNode _currentNode;
        public TextAsset dialogueGraph;
        public string dialogueId;
        public ActorControl[] actors;
        public List<UnityEvent> exitEvents;
        /// <summary>
        /// Shared by the static FMOD callback and Update, and guarded by locking the list itself;
        /// each entry is an event path and a callback type name.
        /// </summary>
        private static List<Tuple<string, string>> _fmodEvents = new List<Tuple<string, string>>();
        private EventInstance _currentLineAudio;
        private Coroutine _currentLineWait;
        public GameObject leftActorTitle;
        public TMPro.TMP_Text leftActorTitleText;
        public GameObject rightActorTitle;
        public TMPro.TMP_Text rightActorTitleText;
        public GameObject continueIndicator;
        public List<DialoguePlaySound> _currentSoundEvents = new List<DialoguePlaySound>();
        public List<DialogueActorAnimation> _currentAnimationEvents = new List<DialogueActorAnimation>();
        public List<string> hiddenOptionIds = new List<string>();
        public List<ChoiceListItemControl> currentChoices = new List<ChoiceListItemControl>();

        private GamepadBarState _gamepadBarState;

        private Vector2 _lastMoveVector = Vector2.zero;
        public ScrollRect scrollView;
        private Coroutine _focusCoroutine;
        public EventResultControl failedScreenHelper;
        
        
        /// <summary>
        /// Copied from configuration on open and again after each resume, so a change to the
        /// setting takes effect when the screen comes back.
        /// </summary>
        private bool _autoadvance = false;

        /// <summary>
        /// Kept in a field so the delegate handed to native FMOD code stays referenced for the life
        /// of the screen.
        /// </summary>
        private EVENT_CALLBACK _lineStoppedCallback;

        public override void Awake()
        {
            base.Awake();
            _lineStoppedCallback = OnCurrentLineAudioStopped;
            // Clears entries queued by any earlier instance, since the list is static.
            _fmodEvents = new List<Tuple<string, string>>();
        }

        public override void OnOpen()
        {
            base.OnOpen();

            _autoadvance = MainControl.Configuration.data.dialogueAutoAdvance;

            InitGamepadBar();
            // In development mode no graph is loaded here, and InitDialogue must be called from
            // elsewhere.
            if (!MainControl.development)
            {
                // With an active heist and team, the graph comes from the heist event whose name
                // matches the team's active data node; otherwise the graph assigned on the
                // component is used.
                if (MainControl.currentProgress.activeHeist && MainControl.HeistProgress() != null && MainControl.HeistProgress().GetActiveTeam() != null)
                {
                    var eventNodeId = MainControl.HeistProgress().GetActiveTeam().activeDataNode.name;
                    var eventNode = MainControl.GetCurrentHeistDefinition().events.Find(x => x.eventName == eventNodeId);
                    
                    InitDialogue(eventNode.graphDefinition);
                }
                else
                {                    
                    InitDialogue(dialogueGraph);
                }
            }
        }

        public override void OnResume(ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);

            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
            UpdateCursor();

            InputActions().FindAction("UI/Submit").performed += OnSubmit;
            InputActions().FindAction("UI/PanView").performed += OnPanView;
            // Also subscribed to canceled, so releasing the stick writes its zero value and
            // scrolling stops.
            InputActions().FindAction("UI/PanView").canceled += OnPanView;
            InputActions().FindAction("UI/PanView").Enable();

            // Must run after the handlers are attached so an auto-advance triggered here sees a
            // resumed screen.
            ResumeCurrentNode();
        }

        public override void OnPause()
        {
            base.OnPause();

            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;

            InputActions().FindAction("UI/Submit").performed -= OnSubmit;
            InputActions().FindAction("UI/PanView").performed -= OnPanView;
            InputActions().FindAction("UI/PanView").canceled -= OnPanView;
            InputActions().FindAction("UI/PanView").Disable();

            PauseCurrentNode();

            // Clears any held stick value so the view does not keep scrolling after the screen
            // comes back.
            _lastMoveVector = Vector2.zero;
        }

        private void InitGamepadBar()
        {
            _gamepadBarState = new GamepadBarState();
            _gamepadBarState.Add("UI/PanView", "common_scroll", Side.Left, true);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", Side.Right, true);
            _gamepadBarState.Add("UI/Submit", "common_select", Side.Right, true);
            gamepadLayout.AddState(_gamepadBarState);
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            UpdateCursor();
        }

        private void UpdateCursor()
        {
            // On gamepad the cursor is hidden and focus goes to the first interactable choice, or
            // to nothing when there are no choices, which lets Submit advance text; the continue
            // hint is shown only for mouse use.
            if (MainControl.IsGamepadOn())
            {
                MainControl.Cursor().SetCursorMode(false, false, false);
                var firstInteractable = currentChoices.FirstOrDefault(choice => choice.button.interactable);
                SetSelected(firstInteractable != null ? firstInteractable.gameObject : null);
                continueIndicator.SetActive(false);
            }
            else
            {
                MainControl.Cursor().SetCursorMode(true, true, true);
                continueIndicator.SetActive(true);
                _lastMoveVector = Vector2.zero;
            }
        }

        private void OnSubmit(InputAction.CallbackContext callbackContext)
        {
            // Submit advances text only when no UI element is selected, so a selected choice
            // button handles the press instead.
            if (EventSystem.current.currentSelectedGameObject == null &&
                (_currentNode is DialogueText dialogueText))
            {
                dialogueText.Continue(this);
                // Resets the action after advancing, cancelling the press that was just handled.
                callbackContext.action.Reset();
            }
        }

        public void OnPanView(InputAction.CallbackContext ctx)
        {
            Vector2 value = ctx.ReadValue<Vector2>();

            // Scaled by 10 before Update turns it into a scroll step.
            _lastMoveVector = value * 10;
        }

        public void InitDialogue(TextAsset graph)
        {
            dialogueId = graph.name;
            // The graph must contain a DialogueInit node, or an exception is thrown before any
            // node runs.
            _data = GraphData.Load(graph, MainControl);
            UpdateCharacterTitles();
            var startNode = _data.Nodes.Find(node => node is DialogueInit);
            if (startNode == null)
            {
                throw new Exception("Invalid graph");
            }

            _initialNode = (DialogueInit)startNode;
            _currentNode = _initialNode;
            _initialNode.Process(this);
        }

        public GraphData GetGraph()
        {
            return _data;
        }

        public void MoveToNode(OutPoint outPoint)
        {
            // Ends the side-effect nodes started by the previous step before the new step's ones
            // begin.
            foreach (var soundEvent in _currentSoundEvents)
            {
                soundEvent.Exit(this);
            }
            
            foreach (var animEvent in _currentAnimationEvents)
            {
                animEvent.Exit(this);
            }

            // Only these node types can become the current node; sound and animation nodes on the
            // same out-point are collected separately and run alongside it.
            var connections = outPoint.connections.Where(connection =>
                connection.inNode is DialogueText or DialogueDecision
                    or DialogueExit or DialogueInit or DialogueOutcomeEvent 
                    or DialogueHideOption or DialogueActorSwitch or DialogueValueSwitch
                    or DialogueValueWrite or DialogueJump or DialogueAchievement).Select(connection => connection.inNode as DialogueNode);
            
            _currentSoundEvents = outPoint.connections.Where(connection =>
                    connection.inNode is DialoguePlaySound).Select(connection => connection.inNode as DialoguePlaySound)
                .ToList();
            
            _currentAnimationEvents = outPoint.connections.Where(connection =>
                    connection.inNode is DialogueActorAnimation).Select(connection => connection.inNode as DialogueActorAnimation)
                .ToList();
            
            // Sound and animation nodes are processed before the single-target check, so they run
            // even when that check throws.
            foreach (var soundEvent in _currentSoundEvents)
            {
                soundEvent.Process(this);
            }
            
            foreach (var animEvent in _currentAnimationEvents)
            {
                animEvent.Process(this);
            }
            
            // Exactly one main node must follow: a DialogueText plus a DialoguePlaySound is valid,
            // but two DialogueText nodes, or only a sound node, throw.
            if (connections.Count() != 1)
            {
                throw new Exception("Invalid next node in graph");
            }

            _currentNode = connections.First();
            _currentNode.Process(this);
        }

        public void AddTextBubble(string actorName, string textId, int durationOverride)
        {
            // Text ids resolve to translation keys under this dialogue's id, for example
            // "dialogues.<dialogueId>.texts.<textId>".
            var translationId = $"dialogues.{dialogueId}.texts.{textId}";
            var actor = ActorById(actorName);
            View.CreateTextBubble(actor, translationId);

            // Stops and releases the previous voice line and cancels any pending auto-advance
            // timer, so only the newest line can advance the dialogue.
            _currentLineAudio.stop(STOP_MODE.ALLOWFADEOUT);
            _currentLineAudio.release();

            if (_currentLineWait != null)
            {
                StopCoroutine(_currentLineWait);
                _currentLineWait = null;
            }

            var lineEventName = $"event:/Voiceover/Dialogues/{dialogueId}/{textId}";
            RuntimeManager.StudioSystem.getEvent(lineEventName, out var eventDescription);
            // A voice line plays only when an FMOD event exists at the path built from the
            // dialogue and text ids; otherwise the timer is used when auto-advance is on, and with
            // neither the line waits for Submit or a click.
            if (eventDescription.isValid())
            {
                _currentLineAudio = RuntimeManager.CreateInstance(lineEventName);
                _currentLineAudio.start();
                // Registers for every callback type; Update acts only on STOPPED for the current
                // line.
                _currentLineAudio.setCallback(_lineStoppedCallback, EVENT_CALLBACK_TYPE.ALL);
            }
            else if (_autoadvance)
            {
                _currentLineWait = StartCoroutine(DialogueTextWait(durationOverride));
            }
        }

        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private static FMOD.RESULT OnCurrentLineAudioStopped(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
        {
            var eventInstance = new EventInstance(instancePtr);
            lock (_fmodEvents)
            {
                if (eventInstance.isValid())
                {
                    eventInstance.getDescription(out var description);
                    description.getPath(out var path);
                    _fmodEvents.Add(new Tuple<string, string>(path, type.ToString()));
                }
            }
            return FMOD.RESULT.OK;
        }

        private IEnumerator DialogueTextWait(int durationOverride)
        {
            // The override is in milliseconds, and zero or a negative value means one second; an
            // override of 2500 waits 2.5 seconds.
            var duration = durationOverride > 0 ? durationOverride : 1000;
            yield return new WaitForSeconds(duration / 1000f);

            // Make sure we are in our text node still
            var textNode = _currentNode as DialogueText;
            // Advances only if the current node is still a text node, the screen is resumed and
            // auto-advance is still on; a paused screen lets the timer lapse without advancing.
            if (textNode != null && state == ScreenControl.State.Resumed && _autoadvance)
            {
                textNode.Continue(this);
            }

            _currentLineWait = null;
        }

        public void AddChoices(List<string> choiceIds, List<ConnectionPoint> inPoints, List<ConnectionPoint> outPoints)
        {
            // choiceIds, outPoints and inPoints line up by index, except that inPoints is offset
            // by one: choice i reads its prerequisite from inPoints[i + 1].
            for (int i = 0; i < choiceIds.Count; i++)
            {
                string choiceId = choiceIds[i];
                // Options hidden earlier in the dialogue are skipped, but the index keeps counting
                // so the point lists stay aligned.
                if (hiddenOptionIds.Contains(choiceId))
                {
                    continue;
                }

                var translationId = $"dialogues.{dialogueId}.texts.{choiceId}";
                var choiceButton = View.CreateChoiceButton(choiceId, translationId);
                currentChoices.Add(choiceButton);
                // Captures the per-iteration choiceId, so each button selects its own option.
                choiceButton.button.onClick.AddListener(() => { SelectChoice(choiceId); });

                // If the node attached to the option is an outcome node
                // We need to specifically highlight it
                if (outPoints[i].connections[0].inNode is DialogueOutcomeEvent outcomeEventNode)
                {
                    OutcomeEventType eventType = outcomeEventNode.Type;
                    choiceButton.ShowOutcomeEvent(eventType);
                }

                // Iterates over every option and checks if it has a pre-requisite 
                // node attached to the box
                var prerequisiteConnectionList = inPoints[i + 1].connections;
                var prerequisiteNode =
                    prerequisiteConnectionList.FirstOrDefault(connection => connection.outNode is DialoguePrerequisite);
                if (prerequisiteNode != null)
                {
                    var prerequisiteConnection = prerequisiteNode.outNode as DialoguePrerequisite;
                    choiceButton.ShowPrerequisite(prerequisiteConnection.Type, prerequisiteConnection.Value);
                    // A choice with a prerequisite is interactable only when the current progress
                    // holds the required loot; choices without one are always interactable.
                    choiceButton.SetInteractible(CheckPrerequisite(
                        prerequisiteConnection.Type, 
                        prerequisiteConnection.CharacterId,
                        prerequisiteConnection.Value));
                    
                } else 
                {
                    choiceButton.SetInteractible(true);
                }
            }

            // Refreshes gamepad focus so it lands on the first interactable choice just created.
            UpdateCursor();
        }

        public void SelectChoice(string choiceId)
        {
            if (_currentNode == null)
            {
                return;
            }

            // Clicks are ignored unless the current node is a decision; its buttons are removed
            // before the decision node moves on.
            if (_currentNode is DialogueDecision decisionNode)
            {
                View.RemoveChoices();
                currentChoices.Clear();
                
                if (MainControl.IsGamepadOn()) SetSelected(null);

                decisionNode.SelectChoice(this, choiceId);
            }
        }

        public void ExitDialogue(string name)
        {
            if (_currentLineAudio.isValid())
            {
                _currentLineAudio.stop(STOP_MODE.ALLOWFADEOUT);
                _currentLineAudio.release();
            }

            // A non-empty exit name is matched, after trimming, against the active heist event's
            // text options, and the first connection of each matching out-point is added to the
            // team's path.
            if (name != null && name.Length > 0)
            {
                var team = MainControl.HeistProgress().GetActiveTeam();
                var activeHeistEvent = (Logic.Graph.Nodes.Map.HeistEvent)team.activeDataNode;
                
                for (var i = 0; i < activeHeistEvent.TextOptions.Count; i++)
                {
                    if (activeHeistEvent.TextOptions[i].text?.Trim() == name?.Trim())
                    {
                        team.currentNodePath.Add(activeHeistEvent.OutPoints[i].connections[0]);
                    }
                }
            }

            // Exit events are invoked whether or not a name matched.
            foreach (var exitEvent in exitEvents)
            {
                exitEvent.Invoke();
            }
        }

        public void OnPointerClick()
        {
            if (_currentNode == null)
            {
                return;
            }
            
            if (_currentNode is DialogueText text)
            {

                text.Continue(this);
                
            }
        }

        public ActorControl ActorById(string id)
        {
            // First throws InvalidOperationException when no actor's GameObject name equals the
            // id.
            return actors.First(actor => actor.name == id);
        }

        private bool CheckPrerequisite(LootType type, string characterId, string value)
        {
            return MainControl.CurrentProgressScope().HasLoot(type, characterId, value);
        }

        public void HideActor(ActorControl actor)
        {
            actor.gameObject.SetActive(false);
            actor.currentSide = ActorSide.None;
            UpdateCharacterTitles();
        }
        
        public void ShowActor(ActorControl actor, ActorSide side)
        {
            actor.gameObject.SetActive(true);
            actor.currentSide = side;
            UpdateCharacterTitles();
        }

        public void UpdateCharacterTitles()
        {
            // The first active actor on each side supplies that side's title, using actorName when
            // it is non-empty and the GameObject name otherwise; a side with no active actor hides
            // its title.
            ActorControl leftActor = actors.FirstOrDefault(character => character.gameObject.activeSelf && character.currentSide == ActorSide.Left);
            ActorControl rightActor = actors.FirstOrDefault(character => character.gameObject.activeSelf && character.currentSide == ActorSide.Right);

            if (leftActor != null)
            {
                leftActorTitle.SetActive(true);
                leftActorTitleText.text = leftActor.actorName is {Length: > 0} ? leftActor.actorName : leftActor.name;
            } else {
                leftActorTitle.SetActive(false);
            }

            if (rightActor != null)
            {
                rightActorTitle.SetActive(true);
                rightActorTitleText.text = rightActor.actorName is {Length: > 0} ? rightActor.actorName : rightActor.name;
            } else {
                rightActorTitle.SetActive(false);
            }
        }

        public override void Update()
        {
            base.Update();

            // Queued FMOD events are drained only while resumed; while paused they stay in the
            // list until the screen resumes.
            if (state == ScreenControl.State.Resumed)
            {
                lock (_fmodEvents)
                {
                    while (_fmodEvents.Count > 0)
                    {
                        var (path, eventType) = _fmodEvents[0];
                        _fmodEvents.RemoveAt(0);
                        // An event advances the dialogue only if it comes from the current line's
                        // path, is STOPPED and auto-advance is on; other events are discarded.
                        if (_currentNode is DialogueText text && _currentLineAudio.isValid())
                        {
                            _currentLineAudio.getDescription(out EventDescription description);
                            description.getPath(out var lineVoicePath);
                            if (path == lineVoicePath)
                            {
                                if (_autoadvance && eventType == EVENT_CALLBACK_TYPE.STOPPED.ToString())
                                {
                                    text.Continue(this);
                                    // Stops draining after advancing, leaving any remaining events
                                    // for the next frame.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (MainControl.IsGamepadOn())
            {
                // If the user is panning the view, we want to cancel any focus animations
                if (_lastMoveVector.magnitude > 0 && _focusCoroutine != null) {
                    StopCoroutine(_focusCoroutine);
                }
                
                // Source: https://discussions.unity.com/t/scroll-down-scrollrect-content-using-one-button-controller/724403/8
                
                var viewRect = ((RectTransform)scrollView.transform).rect;
                var contentRect = scrollView.content.rect;

                // When content and view are about the same size there is nothing to scroll, and
                // the step is zero instead of dividing by nearly zero.
                var isContentContainerHorizontalFull = Mathf.Approximately(contentRect.width, viewRect.width);
                var isContentContainerVerticalFull = Mathf.Approximately(contentRect.height, viewRect.height);

                // Converts the pixel step to normalized scroll: stick x of 1 gives 10, and with
                // content 1200 wide in an 800 view that is 10/400 = 0.025, times deltaTime*50
                // (about 0.83 at 60 fps) for about 0.021 per frame.
                var scrollNormalizedH = isContentContainerHorizontalFull ? 0 : _lastMoveVector.x / (contentRect.width - viewRect.width);
                var scrollNormalizedV = isContentContainerVerticalFull ? 0 : _lastMoveVector.y / (contentRect.height - viewRect.height);

                // Well the limit of this method is visible here. We can clamp normalized position between 0 and 1.
                // This won't work on the circular scrollview.
                var pendingScrollValue = scrollView.normalizedPosition + new Vector2(scrollNormalizedH, scrollNormalizedV) * (Time.deltaTime * 50);
                scrollView.normalizedPosition = new Vector2(Mathf.Clamp01(pendingScrollValue.x), Mathf.Clamp01(pendingScrollValue.y));
            }
        }

        public void AddLoot(DialogueLoot lootNode)
        {
            LootItem lootItem;
            // Numeric loot types parse Value with int.Parse, which throws on non-numeric text; an
            // unlisted type throws ArgumentOutOfRangeException.
            switch (lootNode.Type)
            {
                case LootType.Alertness:
                    lootItem = new LootItemAlertness(int.Parse(lootNode.Value), lootNode.Positive);
                    break;
                case LootType.Card:
                    lootItem = new LootItemCard(lootNode.CharacterId, lootNode.Value, lootNode.Positive);
                    break;
                case LootType.Money:
                    lootItem = new LootItemMoney(int.Parse(lootNode.Value), lootNode.Positive);
                    break;
                case LootType.Asset:
                    lootItem = new LootItemAsset(lootNode.Value, lootNode.Positive);
                    break;
                case LootType.HP:
                    lootItem = new LootItemHP(lootNode.CharacterId, int.Parse(lootNode.Value), lootNode.Positive);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            MainControl.GlobalProgress().ApplyLootItem(MainControl, lootItem);
            
            // After the loot is applied, failing the character check opens the failure helper
            // screen, whose main button rolls back the run and fails this node.
            if (!MainControl.CurrentProgressScope().CheckCharacters())
            {
                EventResultControl resultControl = MainControl.SetHelperScreen(failedScreenHelper, null);
                resultControl.mainButton.onClick.AddListener(() =>
                {
                    MainControl.HeistProgress().RollbackRun();
                    FailNode();
                });
            }
        }
        
        private void ResumeCurrentNode()
        {
            // A paused voice line is simply unpaused; with no line and auto-advance on, the text
            // advances at once instead of restarting the timer.
            if (_currentNode is DialogueText textNode)
            {
                if (_currentLineAudio.isValid())
                {
                    _currentLineAudio.getPaused(out var paused);
                    if (paused)
                    {
                        _currentLineAudio.setPaused(false);
                    }
                }
                else if (_autoadvance)
                {
                    if (_currentLineWait != null)
                    {
                        StopCoroutine(_currentLineWait);
                        _currentLineWait = null;
                    }

                    textNode.Continue(this);
                }
            }
            
            // Refreshed only after the check above, so that check uses the setting from before the
            // pause.
            _autoadvance = MainControl.Configuration.data.dialogueAutoAdvance;
        }

        private void PauseCurrentNode()
        {
            // Only the voice line is paused; a pending timer keeps running, and DialogueTextWait
            // will not advance while the screen is not resumed.
            if (_currentNode is DialogueText)
            {
                if (_currentLineAudio.isValid())
                {
                    _currentLineAudio.setPaused(true);
                }
            }
        }


    }
}
