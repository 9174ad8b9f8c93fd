/*
 * Runs a multiple-choice heist event screen by walking a node graph loaded from a text asset. On
 * open, the name of the active team's current data node picks the matching event definition, whose
 * graph is loaded and started at its init node. Each node's Process is handed this control, which
 * exposes the operations a step needs: showing choices, granting loot, playing sounds, animations
 * and image switches, and finishing the event. A clicked choice is passed to the current decision
 * node, and MoveToNode advances the graph. MoveToNode exits the previous step's side-effect nodes,
 * processes the new ones and then processes exactly one next node. Gamepad scrolling and focus are
 * wired while the screen is resumed and unwired on pause.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Logic.Heist;
using Agents.Misc;
using CALRIVAN.Generics;
using AlvoNia;
using Logic.Graph;
using Logic.Graph.Points;
using Logic.Graph.Nodes.Choice;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Agents.HeistEvents.Choice
{
    using System;
    using UnityEngine;
    using CALRIVAN.Serialization;
    using Logic;
    using UI.Components;
    using UI;
    using Combat.EncounterResult;
    using UnityEngine.InputSystem;
    using Unity.Services.Analytics;
    using ChoicesList;
    using Dialogue.Actor;
    using Loot = Logic.Loot;

    public class ChoiceControl : HeistEventScreenControl<Model, ChoiceView>
	{
        /// <summary>
        /// Graph loaded by InitChoice; GetGraph returns it, and it stays null until InitChoice has
        /// run.
        /// </summary>
        private GraphData _data;
        private MultipleChoiceInit _initialNode;
        /// <summary>
        /// Node the graph currently sits on. SelectChoice ignores clicks while this is null and
        /// otherwise casts it to MultipleChoiceDecision, so it must be a decision node whenever a
        /// choice button can be clicked.
        /// </summary>
        private MultipleChoiceNode _currentNode;

        /// <summary>
        /// Loot nodes applied since the last choice selection. Start creates this list, so AddLoot
        /// and SelectChoice rely on Start having run first.
        /// </summary>
        public List<MultipleChoiceLoot> lootedItems;
        public List<OutcomeListItemControl> outcomeListItems = new List<OutcomeListItemControl>();

        public GameObject choicesGameObject;
        public LootItemList lootItemList;
        /// <summary>
        /// Side-effect nodes attached to the most recent out point. MoveToNode calls Exit on each
        /// before replacing these lists, so sounds and animations end when the graph moves on.
        /// </summary>
        public List<MultipleChoicePlaySound> _currentSoundEvents = new List<MultipleChoicePlaySound>();
        public List<MultipleChoiceActorAnimation> _currentActorAnimationEvents = new List<MultipleChoiceActorAnimation>();
        public List<MultipleChoiceSceneAnimation> _currentSceneAnimationEvents = new List<MultipleChoiceSceneAnimation>();
        public GameObject lootOutcomesObject;

        public Transform lootOutcomesRoot;
        public OutcomeListItemControl lootOutcomePrefab;

		public EventResultControl failedScreenHelper;

        private static readonly int TriggerExit = Animator.StringToHash("Exit");
        private static readonly int TriggerStart = Animator.StringToHash("Start");

        public ActorControl[] actors;
        /// <summary>
        /// Timeline directors looked up by the names passed to StartAnimation and ExitAnimation.
        /// </summary>
        public GenericDictionary<string, PlayableDirector> animations;

        /// <summary>
        /// The director's first two output tracks cross-fade from currentImage to a child of
        /// imagesTransform; currentImage always holds the image shown last.
        /// </summary>
        public PlayableDirector imageSwitchDirector;
        public Transform imagesTransform;
        public Transform currentImage;

        private GamepadLayout.GamepadBarState _gamepadBarState;

        /// <summary>
        /// Name of the graph asset. It forms the middle part of every translation key built here,
        /// as in choices.&lt;graph name&gt;.texts.&lt;id&gt;.
        /// </summary>
        private string _choiceId;

        /// <summary>
        /// Latest PanView stick value, which Update turns into scrolling each frame. Pausing, or
        /// switching away from the gamepad, resets it to zero so scrolling stops.
        /// </summary>
        private Vector2 _lastScrollValue;
        public ScrollRect scrollView;

#region New Input System

/// <summary>
/// Bound to both performed and canceled, so releasing the stick stores the zero value that a
/// canceled callback reports and stops the scroll.
/// </summary>
protected void OnScroll(InputAction.CallbackContext ctx) {
    _lastScrollValue = ctx.ReadValue<Vector2>();
}
#endregion

        public override void OnOpen()
        {
            base.OnOpen();
            InitGamepadBar();
            
            // A graph starts only when an active team is positioned on a data node; otherwise the
            // screen opens with no choices.
            if (MainControl.HeistProgress().GetActiveTeam() != null &&
                MainControl.HeistProgress().GetActiveTeam().activeDataNode != null)
            {
                string eventNodeId = MainControl.HeistProgress().GetActiveTeam().activeDataNode.name;
                // Matches the definition's eventName against the node's name; that definition's
                // graph asset drives the whole screen.
                var eventDefinition = MainControl.GetCurrentHeistDefinition().events.Find(x=>x.eventName == eventNodeId);
                InitChoice(eventDefinition.graphDefinition);
            }
        }

        public override void OnResume(ScreenControl.ScreenResult result = null) {
            base.OnResume(result);
            // Every subscription made here is removed in OnPause, so repeated pause/resume cycles
            // don't stack duplicate handlers.
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;

            InputActions().FindAction("UI/PanView").Enable();
            InputActions().FindAction("UI/PanView").performed += OnScroll;
            InputActions().FindAction("UI/PanView").canceled += OnScroll;
            UpdateCursor();
        }

        public override void OnPause() {
            base.OnPause();
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
            
            InputActions().FindAction("UI/PanView").Disable();
            InputActions().FindAction("UI/PanView").performed -= OnScroll;
            InputActions().FindAction("UI/PanView").canceled -= OnScroll;
            // Clears leftover stick input so scrolling doesn't resume by itself after the next
            // OnResume.
            _lastScrollValue = Vector2.zero;
        }

        public override void Update() {
            base.Update();
            if (MainControl.IsGamepadOn()) {
                // Each frame adds a tenth of the stick's y to the normalized position and clamps
                // the result to 0..1. For example, a full up-stick (y = 1) at position 0.5 gives
                // 0.6, while at 0.95 it gives 1.05, which is clamped to 1.
                float newScrollValue = scrollView.verticalNormalizedPosition + _lastScrollValue.y * 0.1f;
                scrollView.verticalNormalizedPosition = Mathf.Clamp01(newScrollValue);
            }
        }

        private void Start()
        {
            lootedItems = new List<MultipleChoiceLoot>();
        }

        private void OnControlsChanged(PlayerInput playerInput) {
            UpdateCursor();
        }

        private void UpdateCursor() {
            if (MainControl.IsGamepadOn()) {
                MainControl.Cursor().SetCursorMode(false, false, false);
                // With a gamepad, focus moves to the first clickable choice so navigation has a
                // starting point; when none is interactable, null is passed instead.
                var firstChoice = View.choiceButtons.FirstOrDefault(choice => choice.button.interactable == true);
                SetSelected(firstChoice != null ? firstChoice.gameObject : null);
            }
            else {
                MainControl.Cursor().SetCursorMode(true, true, true);
                _lastScrollValue = Vector2.zero;
            }
        }

        private void InitGamepadBar() {
            _gamepadBarState = new GamepadLayout.GamepadBarState();
            _gamepadBarState.Add("UI/PanView", "common_scroll", GamepadLayout.Side.Left);
            _gamepadBarState.Add("UI/Navigate", "common_navigate", GamepadLayout.Side.Right);
            _gamepadBarState.Add("UI/Submit", "common_select", GamepadLayout.Side.Right);
            gamepadLayout.AddState(_gamepadBarState);
        }

        public void InitChoice(TextAsset graph)
        {
            // The id is set before loading because every translation key built later in AddChoices
            // depends on it.
            _choiceId = graph.name;
            _data = GraphData.Load(graph, MainControl);

            // The first init node found is used; a graph without one is rejected before the
            // current node is set.
            var initialNode = _data.Nodes.Find(node => node is MultipleChoiceInit);
            if (initialNode == null)
                throw new Exception("Invalid graph");
            _initialNode = (MultipleChoiceInit) initialNode;
            _currentNode = _initialNode;
            // Processing the init node starts the event; after that the graph advances only
            // through MoveToNode.
            _initialNode.Process(this);
        }

        public GraphData GetGraph()
        {
            return _data;
        }
        
        /// <summary>
        /// Advances the graph along one out point. The old side-effect nodes are exited first. The
        /// out point's connections are then split by node type: sound, actor animation and scene
        /// animation nodes become the new side-effect lists, and scene image nodes are processed
        /// once without being kept. All remaining connections must amount to exactly one node,
        /// which becomes current.
        /// </summary>
        public void MoveToNode(OutPoint outPoint)
        {
            foreach (var entry in _currentSoundEvents)
            {
                entry.Exit(this);
            }
            
            foreach (var entry in _currentActorAnimationEvents)
            {
                entry.Exit(this);
            }
            
            foreach (var entry in _currentSceneAnimationEvents)
            {
                entry.Exit(this);
            }
            
            // Deferred LINQ query: it is evaluated by Count and again by First further down, both
            // after the side-effect nodes have been processed.
            var nextNode =
                from connection in outPoint.connections
                where !(connection.inNode is MultipleChoicePlaySound) &&
                      !(connection.inNode is MultipleChoiceActorAnimation) &&
                      !(connection.inNode is MultipleChoiceSceneAnimation) &&
                      !(connection.inNode is MultipleChoiceSceneImage)
                select connection.inNode as MultipleChoiceNode;

            _currentSoundEvents = (
                    from connection in outPoint.connections
                    where connection.inNode is MultipleChoicePlaySound
                    select connection.inNode as MultipleChoicePlaySound)
                .ToList();

            _currentActorAnimationEvents = (
                    from connection in outPoint.connections
                    where connection.inNode is MultipleChoiceActorAnimation
                    select connection.inNode as MultipleChoiceActorAnimation)
                .ToList();

            _currentSceneAnimationEvents = (
                    from connection in outPoint.connections
                    where connection.inNode is MultipleChoiceSceneAnimation
                    select connection.inNode as MultipleChoiceSceneAnimation)
                .ToList();

            // Image nodes live only for this call; unlike the three lists above, they receive no
            // Exit when the graph moves on.
            var animationNodes = (
                    from connection in outPoint.connections
                    where connection.inNode is MultipleChoiceSceneImage
                    select connection.inNode as MultipleChoiceSceneImage)
                .ToList();
    
            // Side effects are processed before the next node, so sounds and animations started
            // here are already running when the new node processes.
            foreach (var entry in _currentSoundEvents)
            {
                entry.Process(this);
            }
            
            foreach (var entry in _currentActorAnimationEvents)
            {
                entry.Process(this);
            }
            
            foreach (var entry in _currentSceneAnimationEvents)
            {
                entry.Process(this);
            }
            
            foreach (var entry in animationNodes)
            {
                entry.Process(this);
            }
            
            // For example, an out point wired to one decision node plus two sound nodes passes.
            // One wired to two decision nodes, or only to sound nodes, throws, and by then the new
            // side effects have already been processed.
            if (nextNode.Count() != 1)
                throw new Exception("Invalid next node in graph");

            _currentNode = nextNode.First();
            _currentNode.Process(this);
        }

        /// <summary>
        /// Rebuilds the button list for a decision. Entry i of choiceIds pairs with outPoints[i]
        /// and with inPoints[i + 1], so inPoints carries one extra leading point, and both lists
        /// must be long enough for every choice.
        /// </summary>
        public void AddChoices(string assignmentTitleId, string assignmentTextId, List<string> choiceIds,
            List<ConnectionPoint> inPoints, List<ConnectionPoint> outPoints)
        {
            View.SetAssignment("choices."+_choiceId+".texts."+assignmentTitleId, "choices."+_choiceId+".texts."+assignmentTextId);
            View.RemoveChoices();

            for (int i = 0; i < choiceIds.Count; i++)
            {
                // choiceId is a fresh local on each iteration, so each button's listener reports
                // its own id rather than the last one.
                var choiceId = choiceIds[i];
                var choice = View.CreateChoiceButton(choiceId, "choices."+_choiceId+".texts."+choiceId);
                // Custom path to the ID of choices (take choice_id as reference):
                // e.g. { "choices": { "ghost_chicken_fight_02": { "texts": { "choice_task_00a": "A correct answer" } }
                choice.button.onClick.AddListener(
                    () => { SelectChoice(choiceId); }
                );

                // Outcome
                if (outPoints[i].connections[0].inNode is MultipleChoiceOutcomeEvent)
                {
                    // Only the first connection of each out point is inspected. When it leads to
                    // an outcome event node, that event's type is shown as a badge on the button.
                    var outcomeType = ((MultipleChoiceOutcomeEvent) outPoints[i].connections[0].inNode).Type;
                    choice.ShowOutcomeEvent(outcomeType);
                }

                // Prerequisite
                var prerequisite =
                    inPoints[i + 1].connections.FirstOrDefault(connection =>
                        connection.outNode is MultipleChoicePrerequisite);
                // A choice is clickable only when the current progress scope already holds the
                // required loot. In either case a choiceShow analytics event records "true" or
                // "false" for the prerequisite, or "null" when the choice has none.
                if (prerequisite != null)
                {
                    var node = (MultipleChoicePrerequisite) prerequisite.outNode;
                    choice.ShowPrerequisite(node.Type, node.Value);

                    var interactible = CheckPrerequisite(node.Type, node.CharacterId, node.Value);
                    choice.SetInteractible(interactible);
                    AnalyticsService.Instance.CustomData("choiceShow",
                        new Dictionary<string, object>
                            { { "itemId", choiceId }, { "prerequisite", interactible.ToString().ToLower() } });
                }
                else
                {
                    choice.SetInteractible(true);
                    AnalyticsService.Instance.CustomData("choiceShow",
                        new Dictionary<string, object> { { "itemId", choiceId }, { "prerequisite", "null" } });
                }
            }
            // Pointer input stays blocked until RevealCoroutine has faded the new buttons in and
            // sets this back to true.
            View.choicesGroup.blocksRaycasts = false;
        }

        public void SelectChoice(string choiceId)
        {
            // Ignores clicks that arrive before any graph is loaded.
            if (_currentNode == null)
                return;

            // Reset comibed loot items
            lootedItems.Clear();
            
            // Records the selection, then hands the id to the current node, cast to a decision
            // node.
            AnalyticsService.Instance.CustomData("choiceSelect",
                new Dictionary<string, object>
                    { { "itemId", choiceId } });
            ((MultipleChoiceDecision) _currentNode).SelectChoice(this, choiceId);
        }

        /// <summary>
        /// Ends the event and optionally picks the map branch. When name is non-empty, every text
        /// option of the active heist event node whose trimmed text equals the trimmed name appends
        /// that option's first outgoing connection to the team's path; for example, " Escape "
        /// matches "Escape". Several equal options would each append a connection, and a null or
        /// empty name appends none.
        /// </summary>
        public void FinalizeNode(string name)
        {
            if (name != null && name.Length > 0)
            {
                var progress = MainControl.HeistProgress().GetActiveTeam();
                Logic.Graph.Nodes.Map.HeistEvent node = (Logic.Graph.Nodes.Map.HeistEvent) progress.activeDataNode;
                for (int i = 0; i < node.TextOptions.Count; i++)
                {
                    if (node.TextOptions[i].text?.Trim() == name?.Trim())
                    {
                        progress.currentNodePath.Add(node.OutPoints[i].connections[0]);
                    }
                }
            }

            // exit the event.
            MainControl.FinishActiveNode();
        }

        /// <summary>
        /// True when the current progress scope already holds loot of this type, character and
        /// value.
        /// </summary>
        private bool CheckPrerequisite(Loot.LootType type, string characterId, string value)
        {
            return MainControl.CurrentProgressScope().HasLoot(type, characterId, value);
        }

        /// <summary>
        /// Applies one loot node to global progress at once and lists it as an outcome. Value is
        /// parsed as an integer for alertness, money and HP, so those nodes need numeric text. Card
        /// and asset loot keep Value as text, and any other type throws.
        /// </summary>
        public void AddLoot(MultipleChoiceLoot lootNode)
        {
            // The outcome panel appears with the first loot granted on this screen.
            if (!lootOutcomesObject.activeSelf)
            {
                lootOutcomesObject.SetActive(true);
            }

            lootedItems.Add(lootNode);
            
            LootItem loot;
            switch (lootNode.Type)
            {
                case Loot.LootType.Alertness:
                    loot = new LootItemAlertness(int.Parse(lootNode.Value), lootNode.Positive);
                    break;
                case Loot.LootType.Card:
                    loot = new LootItemCard(lootNode.CharacterId, lootNode.Value, lootNode.Positive);
                    break;
                case Loot.LootType.Money:
                    loot = new LootItemMoney(int.Parse(lootNode.Value), lootNode.Positive);
                    break;
                case Loot.LootType.Asset:
                    loot = new LootItemAsset(lootNode.Value, lootNode.Positive);
                    break;
                case Loot.LootType.HP:
                    loot = new LootItemHP(lootNode.CharacterId, int.Parse(lootNode.Value), lootNode.Positive);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Progress is updated before the outcome row is built, so the character check below
            // already sees the new state.
            MainControl.GlobalProgress().ApplyLootItem(MainControl, loot);

            var control = Instantiate(lootOutcomePrefab, lootOutcomesRoot.transform);
            outcomeListItems.Add(control);
            control.SetLootItem(lootItemList,
                new CALRIVAN.Serialization.Loot
                {
                    lootPositive = lootNode.Positive, lootValue = lootNode.Value, characterId = lootNode.CharacterId,
                    lootType = lootNode.Type
                });
            control.SetHoverSide(OutcomeListItemControl.HoverSide.Left);
            // If the characters no longer pass the check after this loot, a failure helper screen
            // opens; its main button rolls the run back first and then fails the node.
            if (!MainControl.CurrentProgressScope().CheckCharacters())
            {
                MainControl.SetHelperScreen(failedScreenHelper).mainButton.onClick.AddListener(() =>
                {
                    MainControl.HeistProgress().RollbackRun();
                    FailNode();
                });
            }
        }

        public void ChoicesVisibility(bool visibility)
        {
            choicesGameObject.SetActive(visibility);
        }

        public string ChoiceId()
        {
            return _choiceId;
        }

        public ActorControl ActorById(string id)
        {
            // First throws InvalidOperationException when no actor's GameObject name equals id.
            return actors.First(actor => actor.name == id);
        }

        public void StartAnimation(string animationName)
        {
            animations[animationName].Play();
        }

        public void ExitAnimation(string animationName)
        {
            // Stops the director and evaluates it at time 0, so bound objects return to the first
            // frame instead of keeping their last pose.
            var director = animations[animationName];
            director.Stop();
            director.time = 0;
            director.Evaluate();
        }

        /// <summary>
        /// Cross-fades by binding the director's first output to the current image's Animator and
        /// its second output to the new image's Animator, then playing. The asset needs at least
        /// two outputs, and newImageName must name a direct child of imagesTransform.
        /// </summary>
        public void SetImage(string newImageName)
        {
            Transform newImage = imagesTransform.Find(newImageName);
 
            var bindings = imageSwitchDirector.playableAsset.outputs.ToList();
            var fromAnimation = bindings[0].sourceObject;
            var toAnimation = bindings[1].sourceObject;

            imageSwitchDirector.SetGenericBinding(fromAnimation,currentImage.GetComponent<Animator>());
            imageSwitchDirector.SetGenericBinding(toAnimation,newImage.GetComponent<Animator>());
            imageSwitchDirector.Play();

            // Remembering the new image makes the next call fade out from it.
            currentImage = newImage;
        }

        /// <summary>
        /// Fades the choices in. When the current control scheme is Gamepad, it also selects the
        /// first interactable button.
        /// </summary>
        public void TextDrawn() {
            View.RevealChoices();
            if (MainControl.MainPlayerInput().currentControlScheme == "Gamepad") {
                var choice = View.choiceButtons.FirstOrDefault(listItem => listItem.button.interactable == true);
                if (choice != null) {
                    SetSelected(choice.button.gameObject);
                }
            }
        }
    }

	public class ChoiceView : View<ChoiceControl>
	{
		public Translate assignmentTitleTranslate;
		public TextDrawer assignmentTextDrawer;

		public VerticalLayoutGroup choicesContent;
        public List<ChoiceListItemControl> choiceButtons = new List<ChoiceListItemControl>();
        public ChoiceListItemControl choiceButtonPrefab;

        public CanvasGroup choicesGroup;
        /// <summary>
        /// Handle of the running fade, kept so RemoveChoices can stop it before resetting alpha.
        /// </summary>
        private Coroutine revealCoroutine;

        public void SetAssignment(string title, string assignment)
        {
            assignmentTitleTranslate.SetTextId(title);
            assignmentTextDrawer.DrawText(assignment);
        }

        public ChoiceListItemControl CreateChoiceButton(string choiceId, string choiceTranslationId)
        {
            var go = Instantiate(choiceButtonPrefab, choicesContent.transform);
            choiceButtons.Add(go);
            go.Init(choiceId, choiceTranslationId);
            return go;
        }

        public void RemoveChoices()
        {
            // Destroys items from the front until the list is empty. Unity defers the actual
            // Destroy to the end of the frame, but the list is cleared at once.
            while (choiceButtons.Count > 0)
            {
                Destroy(choiceButtons[0].gameObject);
                choiceButtons.RemoveAt(0);
            }
            // The old fade is stopped before alpha is zeroed, so it can't brighten a freshly
            // rebuilt list.
            if (revealCoroutine != null) StopCoroutine(revealCoroutine);
            choicesGroup.alpha = 0;
        }

        public void RevealChoices() {
            revealCoroutine = StartCoroutine(RevealCoroutine());
        }

        /// <summary>
        /// Linear fade over 0.2 s where alpha is elapsed / 0.2, so 0.05 s in gives 0.25. The loop
        /// can end with the timer past 0.2, so alpha is set to exactly 1 afterwards, and only then
        /// does the group accept pointer input again.
        /// </summary>
        private IEnumerator RevealCoroutine() {
            var animationDuration = 0.2f;
            var timer = 0f;

            while (timer <= animationDuration) {
                var progress = timer / animationDuration;
                choicesGroup.alpha = progress;

                yield return null;
                timer += Time.deltaTime;
            }

            choicesGroup.alpha = 1;
            choicesGroup.blocksRaycasts = true;
        }
    }
}
