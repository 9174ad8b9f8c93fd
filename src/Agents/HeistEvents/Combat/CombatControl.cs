/*
 * Runs one card-combat encounter as a screen: it spawns human and enemy characters from a combat
 * definition, moves turns between them and ends the encounter with a success or failure screen.
 * InitEncounter builds the table, then state-machine triggers fired on Model drive the turn cycle
 * through OnTurnInit, OnTurnControl, QueueEnded after each played card, and OnTurnEnd, which leads
 * to TurnEndAnimationCallback choosing the next living player. Most steps run inside animation
 * callbacks, so each phase starts only after the previous animation finishes. Update adds the
 * camera movement position to the shake offset each frame while the screen is resumed, and it
 * keeps the UI and scene scale in line with the camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.CharacterInspect;
using Agents.HeistEvents.Combat.Players;
using Agents.HeistEvents.Combat.Players.Avatars;
using Agents.HeistEvents.Combat.Table;
using Agents.HeistEvents.Combat.Tutorial;
using Agents.HeistEvents.Combat.EncounterResult;
using Agents.HeistEvents.Combat.DeckScreen;
using Agents.Main;
using Agents.UI;
using Agents.UI.Components;
using Agents.UI.ScreenHelpers;
using Animation;
using Cards;
using Combat;
using CALRIVAN.Queue;
using Logic.Graph.Nodes.Map;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Events;
using CALRIVAN.Generics;
using static CALRIVAN.Generics.ScreenControl;
using Unity.Services.Analytics;
using CALRIVAN.Serialization;
using Logic.Heist;
using AlvoNia;
using Logic.Graph;
using Logic.Player;
using CALRIVAN;
using Object = UnityEngine.Object;

namespace Agents.HeistEvents.Combat
{
    public class CombatControl : HeistEventScreenControl<CombatState, CombatView>, ICardQueueHandler, Common.ICardsScreenControl
    {
        private readonly Vector3 _defaultUIPosition = new Vector3(0, 0, -10);
        /// <summary>
        /// Base camera position that CameraMovementCoroutine animates; Update adds
        /// _cameraTempPosition to it each frame.
        /// </summary>
        private Vector3 _cameraMainPosition = _defaultCameraPositon;
        /// <summary>
        /// Scale set by ResolutionModifier from the aspect ratio; Update multiplies it with
        /// _sceneMainScale.
        /// </summary>
        private Vector3 _sceneBaseScale = Vector3.one;
        /// <summary>
        /// Scale that CameraMovementCoroutine animates, combined with _sceneBaseScale in Update.
        /// </summary>
        private Vector3 _sceneMainScale = Vector3.one;
        /// <summary>
        /// Shake offset written by CameraShakeCoroutine and reset to zero when the shake ends.
        /// </summary>
        private Vector3 _cameraTempPosition = Vector3.zero;

        private static readonly string[] _humanNames = { "H_A 0", "H_B 1" };
        private static readonly string[] _enemyNames = { "E_A 0", "E_B 1", "E_C 2" };
        private static readonly int _maxHumanCharacters = 2;
        private static readonly int _maxEnemyPlayers = 3;
        private static readonly Vector3 _defaultCameraPositon = new Vector3(0, 0, -20);

        public Transform playersTransform;
        public AvatarsControl avatarsControl;

        public CombatTableControl combatTableControl;
        public Tutorial.CombatTutorialControl combatTutorialControl;

        /// <summary>
        /// Character caps: NewHumanCharacter and NewAiCharacter skip any definition beyond these
        /// counts.
        /// </summary>
        private Coroutine _turnInitCoroutine;

        public float AIWaitTime;

        public CombatSuccessScreen successScreenHelper;
        public EventResultControl failedScreenHelper;
        public DeckScreenControl deckScreenHelper;
        
        private float parallaxMove;

        public TextAsset devGraph;
        public DevCombatControl devCombatControl;
        public CombatDefinition devCombatDefinition;
        private CombatDefinition _combatDefinition;

        public string tutorialTag;
        
        
        public CardInspectControl cardInspectPrefab;
        public EnemyInspectControl enemyInspectPrefab;

        public Transform sceneTransform;
        public Vector3 scenePosition;

        public TopPanelControl topPanelControl;

        private GamepadLayout.GamepadBarState _mainGamepadBarState;

        private Coroutine _cameraMovementCoroutine;
        private Coroutine _cameraShakeCoroutine;

        /// <summary>
        /// When set to true. The completion of this encounter will not be tracked with achievements.
        /// </summary>
        public bool ignoreAchievementTracking;

        /// <summary>
        /// Value of MainControl.achievementTracking saved in OnOpen and put back in OnClose, set
        /// only when ignoreAchievementTracking is true.
        /// </summary>
        private bool _achievementTrackingState;
        
        /// <summary>
        /// Binds the model to this control and gives the UI canvas the main camera. It then
        /// registers the main gamepad bar state, which OnTurnControl and OnAbilityInspect look up
        /// later.
        /// </summary>
        public void InitMain()
        {
            Model.Init(this);
            UI.GetComponent<Canvas>().worldCamera = MainControl.mainCamera;

            InitGamepadBar();
        }

        /// <summary>
        /// Opens the encounter tied to the active team's current graph node. The heist event is
        /// found by matching its eventName to that node's name.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();
            // Without heist progress or an active team there is no node to read, so the screen
            // opens with no encounter set up.
            if (MainControl.HeistProgress() == null || MainControl.HeistProgress().GetActiveTeam() == null)
            {
                return;
            }

            string eventNodeId = MainControl.HeistProgress().GetActiveTeam().activeDataNode.name;
            var heistEvent = MainControl.GetCurrentHeistDefinition().events.Find(x => x.eventName == eventNodeId);
            
            InitEncounter(heistEvent.combatDefinition);

            if (MainControl.development && devCombatControl.isActiveAndEnabled)
            {
                devCombatControl.InitDev();
            }

            // Achievement tracking is switched off for the whole encounter, and its earlier value
            // is kept so OnClose can restore it.
            if (ignoreAchievementTracking)
            {
                _achievementTrackingState = MainControl.achievementTracking;
                MainControl.achievementTracking = false;
            }
        }

        /// <summary>
        /// Ability-inspect handlers are attached here and detached in OnPause. Each resume/pause
        /// pair stays balanced, so a handler is never attached twice.
        /// </summary>
        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            Model.QueueHandler().Resume();
            InputActions().FindActionMap("Cards").Enable();
            InputActions().FindAction("Cards/AbilityInspect").Enable();
            // The same handler gets started, performed and canceled, which makes the ability
            // inspect a press-and-hold view.
            InputActions().FindAction("Cards/AbilityInspect").started += OnAbilityInspect;
            InputActions().FindAction("Cards/AbilityInspect").performed += OnAbilityInspect;
            InputActions().FindAction("Cards/AbilityInspect").canceled += OnAbilityInspect;
        }

        public override void OnPause()
        {
            base.OnPause();
            Model.QueueHandler().Pause();
            InputActions().FindActionMap("Cards").Disable();
            // Puts the shared main camera back at its default, so the next screen does not inherit
            // any combat shake or movement offset. Update stops writing the camera while the
            // screen is not resumed.
            MainControl.mainCamera.transform.position = _defaultCameraPositon;
            InputActions().FindAction("Cards/AbilityInspect").Disable();
            InputActions().FindAction("Cards/AbilityInspect").started -= OnAbilityInspect;
            InputActions().FindAction("Cards/AbilityInspect").performed -= OnAbilityInspect;
            InputActions().FindAction("Cards/AbilityInspect").canceled -= OnAbilityInspect;
        }

        public override void OnClose()
        {
            base.OnClose();
            if (ignoreAchievementTracking)
            {
                MainControl.achievementTracking = _achievementTrackingState;
            }
        }

        private void Awake()
        {
            base.Awake();
            InitMain();
        }

        /// <summary>
        /// Loads the prefabs, enemy decks and sound banks of the dev combat definition, then calls
        /// back once the loader has committed and finished.
        /// </summary>
        public override void DebugPreload(DebugPreloadCallback callback)
        {
            AsyncLoader loader = new AsyncLoader("debug-combat-preload", new Animation.Callback.CallbackEvent(() =>
            {
                callback?.Invoke();
            }));

            foreach (PlayerCharacterDef humanPlayer in devCombatDefinition.humanPlayers)
            {
                loader.AddReference<GameObject>(humanPlayer.character.playerPrefab);
                loader.AddSound(humanPlayer.character.soundBank);
            }

            foreach (EnemyCharacterDef aiPlayer in devCombatDefinition.aiPlayers)
            {
                loader.AddReference<GameObject>(aiPlayer.character.playerPrefab);
                loader.AddReference<DeckDefinition>(aiPlayer.deckDefinitionRef);
                loader.AddSound(aiPlayer.character.soundBank);
            }

            loader.Commit();
        }

        /// <summary>
        /// Builds a minimal heist in memory with one event named "Dev" and one debug team. It sets
        /// run state up in the same order as a real run: heist, active team, then InitRun. Progress
        /// calls made later during combat, such as card usage in QueueEnded, depend on that run.
        /// </summary>
        public void DebugInit()
        {
            var debugTeamDefinition = new HeistTeamState { teamDefinition = new TeamDefinition { name = "Debug" } };

            HeistDefinition heist = new HeistDefinition()
            {
                heistGraph = devGraph,
                events = new List<HeistEventDefinition> { new HeistEventDefinition
                {
                    eventName = "Dev",
                    combatDefinition = devCombatDefinition
                } },
                teams = new GenericDictionary<HeistTeam, TeamDefinition>
                {
                    {HeistTeam.TeamA, debugTeamDefinition.teamDefinition}
                }
            };
            MainControl.SetCurrentHeist(heist, false);
            MainControl.HeistProgress().SetActiveTeam(debugTeamDefinition);
            MainControl.HeistProgress().InitRun();

            InitEncounter(devCombatDefinition);
            if (devCombatControl.isActiveAndEnabled)
            {
                devCombatControl.InitDev();
            }
        }

        public void SuccessWithUpgrade()
        {
            StartCoroutine(SuccessWithUpgradeCoroutine());
        }

        /// <summary>
        /// Debug shortcut: starts the dev encounter, waits 2 unscaled seconds, records 10 uses of
        /// the first card in the first human's hand, then ends the combat as a success.
        /// </summary>
        private IEnumerator SuccessWithUpgradeCoroutine()
        {
            DebugInit();
            yield return new WaitForSecondsRealtime(2);
            var card = Model.humanCharacters.First().combatCardsControl.Hand().Cards().First();
            for (int i = 0; i < 10; i++)
            {
                // Each call raises the run's usage count for that card in that deck, so 10 calls
                // add 10 uses before the success screen is shown.
                MainControl.RunProgress().IncreaseCardUsage(_combatDefinition.humanPlayers[0].DeckId(), card.cardId,
                    card.ObtainStats());
            }

            GameOver(true);
        }

        /// <summary>
        /// Sets up the encounter. The steps must run in order: characters are created before
        /// avatars are positioned, and the first human is made current before cards are drawn and
        /// the first turn starts. The first human is read with First, so the definition must list
        /// at least one human player.
        /// </summary>
        public void InitEncounter(CombatDefinition encounter)
        {
            _combatDefinition = encounter;
            MainControl.SetCurrentMusic(encounter.soundEventName);
            foreach (var humanPlayer in encounter.humanPlayers)
            {
                NewHumanCharacter(humanPlayer);
            }

            foreach (var aiPlayer in encounter.aiPlayers)
            {
                NewAiCharacter(aiPlayer);
            }

            // Places avatars only after all characters exist, so the layout covers every player.
            avatarsControl.PositionAvatars();

            Model.gameStarted = true;

            Model.ActivableCard(true);
            SetCurrentPlayer(Model.humanCharacters.First(), CardsBaseState.Side.Player, 0);
            Model.GetInteractionState().SetState(false, false, false, false);
            EncounterInitDrawCards();
            // Enemy intents are computed once before the first turn; TurnEndAnimationCallback
            // refreshes them each time play returns to the player side.
            RoundStart();

            SideSwitch();

            // If the tutorial tag is already in global progress, the first turn starts now.
            // Otherwise the tutorial is shown, and ExitTutorial starts the turn later.
            if (MainControl.GlobalProgress().ContainsTag(tutorialTag))
            {
                Model.Fire(CardsBaseState.Trigger.StartTurn);
            }
            else
            {
                ShowTutorial();
            }
        }

        /// <summary>
        /// Asks every enemy's AI controller to recompute its intents for the coming round. The cast
        /// assumes each enemy was given an AIPlayerController in NewAiCharacter.
        /// </summary>
        public void RoundStart()
        {
            foreach (var enemy in Model.enemyCharacters)
            {
                ((AIPlayerController) enemy.GetPlayerController()).UpdateIntents();
            }
        }

        public void SideSwitch()
        {
            combatTableControl.SideSwitch();
        }

        /// <summary>
        /// Start-of-turn phase. The table animation runs first, then the current player's TurnInit,
        /// then the game-over check, so nothing after the check runs once the encounter is decided.
        /// </summary>
        public void OnTurnInit()
        {
            SetSelected(null);

            combatTableControl.OnTurnInit(new Animation.Callback(new Animation.Callback.CallbackEvent((() =>
            {
                Debug.Log("init turn callback");
                Model.currentCombatPlayerControl.TurnInit(new Animation.Callback(new Animation.Callback.CallbackEvent(() =>
                {
                    if (Model.CheckGameOver())
                    {
                        // Exit is fired only if the state machine is not already in GameOver, so a
                        // second game-over transition is never fired.
                        if (Model.CurrentState() != CardsBaseState.State.GameOver)
                        {
                            Model.Fire(CardsBaseState.Trigger.Exit);
                        }

                        return;
                    }

                    UpdateCardModifiers();

                    // With a gamepad, focus moves to the first card in the current hand, if the
                    // hand has any.
                    if (MainControl.IsGamepadOn())
                    {
                        var cards = Model.CurrentPlayersCardsControl().Hand().Cards();
                        if (cards.Count > 0)
                        {
                            SetSelected(cards[0].ObtainView().gameObject);
                        }
                    }
                })));
            }))));
        }

        /// <summary>
        /// Control phase: the table and current player take control, and interaction state is
        /// reset. The gun-inspect bar entry is enabled only on the player side when the current
        /// character id is "Werner".
        /// </summary>
        public void OnTurnControl()
        {
            combatTableControl.OnTurnControl();
            Model.currentCombatPlayerControl.TurnControl();
            Model.ResetInteractionState();
            
            ToggleTopPanelNavigation(true);
            
            _mainGamepadBarState.ById("combat_inspect_gun").SetEnabled(Model.CurrentSideIsPlayer() &&
                                                                       Model.currentCombatPlayerControl.Model
                                                                           .characterId == "Werner");

            if (MainControl.IsGamepadOn())
            {
                var obj = GetInitSelection();
                // Selection is set only when it differs, so the current focus is not reselected.
                if (obj != EventSystem.current.currentSelectedGameObject)
                {
                    SetSelected(obj);
                }
            }
        }

        /// <summary>
        /// Leaving control disables the gun-inspect entry and closes any open ability inspect.
        /// </summary>
        public void OnTurnControlExit()
        {
            _mainGamepadBarState.ById("combat_inspect_gun").SetEnabled(false);
            HideAbilityInspect();
        }

        /// <summary>
        /// Chooses the next living player after the turn-end animation. It walks the players
        /// transform's children from currentPlayerIndex, and it relies on child order matching the
        /// index order of humans followed by enemies. Example: 2 humans and 3 enemies give count 5,
        /// and with index 4 the first candidate is (4 + 1) % 5 = 0. When i equals count, the walk
        /// reaches the current player again, so a player who is the only one left alive plays
        /// again. If nobody is alive, Exit is fired.
        /// </summary>
        public void TurnEndAnimationCallback()
        {
            var count = Model.humanCharacters.Count + Model.enemyCharacters.Count;
            var listPlayers = playersTransform.gameObject;
            var currentSide = Model.currentCombatPlayerControl.Model.side;

            for (int i = 1; i <= count; i++)
            {
                int nextIndex = (Model.currentPlayerIndex + i) % count;

                GameObject player = listPlayers.transform.GetChild(nextIndex).gameObject;
                var combatPlayerControl = player.GetComponent<CombatPlayerControl>();
                var combatPlayerStats = player.GetComponent<CombatPlayerStats>();

                if (combatPlayerStats.Alive)
                {
                    SetCurrentPlayer(combatPlayerControl, combatPlayerStats.side, nextIndex);

                    // A change of side starts a new round. Enemy intents are refreshed only when
                    // play passes to the player side, and the table is switched in every case.
                    if (combatPlayerStats.side != currentSide)
                    {
                        if (combatPlayerStats.side == CardsBaseState.Side.Player)
                        {
                            RoundStart();
                        }

                        SideSwitch();
                    }

                    TurnSwitch();
                    return;
                }
            }

            Model.Fire(CardsBaseState.Trigger.Exit);
        }


        public void TurnSwitch()
        {
            Model.Fire(CardsBaseState.Trigger.StartTurn);
        }

        /// <summary>
        /// Only the current player's stats changes arrive here, through the subscription swapped in
        /// SetCurrentPlayer. They refresh which hand cards can be activated.
        /// </summary>
        public void OnCurrentPlayerStatsChange(PlayerStatsModel stats)
        {
            combatTableControl.UpdateHandActivable();
        }

        public void OnOtherPlayerStatsChange(PlayerStatsModel stats)
        {
        }

        public void EvtTriggerSkipTurn()
        {
            Model.Fire(CardsBaseState.Trigger.SkipTurn);
        }

        public void EvtTriggerPlayerEndTurn()
        {
            Model.Fire(CardsBaseState.Trigger.EndTurn);
        }

        public void EvtTriggerPlayerControl()
        {
            Model.Fire(CardsBaseState.Trigger.InitializeControl);
        }

        /// <summary>
        /// Creates a human character from its prefab under playersTransform. Definitions past
        /// _maxHumanCharacters are skipped. Cards can only be registered on the table after
        /// GenerateCards, which runs after the table control has been set up for this player.
        /// </summary>
        private void NewHumanCharacter(PlayerCharacterDef definition)
        {
            if (Model.humanCharacters.Count >= _maxHumanCharacters) return;

            var player =
                Instantiate((GameObject) definition.character.playerPrefab.Asset, playersTransform)
                    .GetComponent<CombatPlayerControl>();

            player.SetPlayerController<HumanPlayerController>();
            player.SetCharacterDefinition(definition);
            player.LoadCharacterSaveData(definition.character.characterId);
            // Nickname is the current human count plus the character name, e.g. "0_" followed by
            // the name for the first human.
            player.SetNickName($"{Model.humanCharacters.Count}_{definition.character.name}");
            player.SetSide(CardsBaseState.Side.Player);
            player.SetMain(true);

            Model.humanCharacters.Add(player);
            avatarsControl.AddAvatar(player);
            player.UpdateAvatar();
            combatTableControl.InitTableControlForPlayer(player);
            player.GenerateCards(MainControl.GetDeckDefinition(definition.DeckId()), definition.DeckId());

            foreach (var card in player.combatCardsControl.AllCards())
            {
                combatTableControl.RegisterCard(card);
            }

            // New players start on the "other player" handler; SetCurrentPlayer moves them to the
            // current-player handler when their turn begins.
            player.StatsChangeSubscribe(OnOtherPlayerStatsChange);
        }

        /// <summary>
        /// Enemy counterpart of NewHumanCharacter, capped at _maxEnemyPlayers. It sets only the
        /// character class, and it takes its deck from the loaded asset of deckDefinitionRef rather
        /// than from a deck id.
        /// </summary>
        private void NewAiCharacter(EnemyCharacterDef definition)
        {
            if ((Model.enemyCharacters.Count >= _maxEnemyPlayers)) return;

            var player =
                Instantiate((GameObject) definition.character.playerPrefab.Asset, playersTransform)
                    .GetComponent<CombatPlayerControl>();

            player.SetPlayerController<AIPlayerController>();
            player.SetCharacterClass(definition.character);
            player.SetNickName($"{Model.enemyCharacters.Count}_{definition.character.name}");
            player.SetSide(CardsBaseState.Side.Enemy);
            player.SetMain(false);

            Model.enemyCharacters.Add(player);
            avatarsControl.AddAvatar(player);
            player.UpdateAvatar();
            combatTableControl.InitTableControlForPlayer(player);
            player.GenerateCards(
                (DeckDefinition) definition.deckDefinitionRef.Asset);

            foreach (var card in player.combatCardsControl.AllCards())
            {
                combatTableControl.RegisterCard(card);
            }

            player.StatsChangeSubscribe(OnOtherPlayerStatsChange);
        }


        /// <summary>
        /// Hands the turn to a player. The previous player goes back to the other-player stats
        /// handler, and the new one moves to the current-player handler, so only one player at a
        /// time refreshes hand activability. OnPlayerChanged is reported in two calls: first the
        /// old player leaving, then the new one arriving.
        /// </summary>
        private void SetCurrentPlayer(CombatPlayerControl combatPlayerControl, CardsBaseState.Side side, int index)
        {
            // Skipped on the very first call, when no current player has been set yet.
            if (Model.currentPlayer)
            {
                Model.currentCombatPlayerControl.StatsChangeUnsubscribe(OnCurrentPlayerStatsChange);
                Model.currentCombatPlayerControl.SetAsCurrent(false);
                Model.currentCombatPlayerControl.StatsChangeSubscribe(OnOtherPlayerStatsChange);
            }

            Model.OnPlayerChanged(Model.currentCombatPlayerControl, null);
            Model.SetCurrentPlayer(combatPlayerControl, side, index);
            combatPlayerControl.StatsChangeUnsubscribe(OnOtherPlayerStatsChange);
            combatPlayerControl.SetAsCurrent(true);
            combatPlayerControl.StatsChangeSubscribe(OnCurrentPlayerStatsChange);
            Model.OnPlayerChanged(null, combatPlayerControl);

            // Runs the refresh once straight away, so the new player's hand is up to date before
            // any stats change.
            OnCurrentPlayerStatsChange(combatPlayerControl.GetComponent<CombatPlayerStats>());
        }

        /// <summary>
        /// Deals the opening hands. A character whose id equals Constants.WernerCharacterId first
        /// draws the first Gun card from the deck, so that card is already in hand when InitHand
        /// runs. First requires the deck to contain such a card.
        /// </summary>
        private void EncounterInitDrawCards()
        {
            foreach (var character in Model.humanCharacters)
            {
                if (character.characterDef.character.characterId == Constants.WernerCharacterId)
                {
                    var cannon = character.combatCardsControl.Deck().Cards()
                        .First(card => card.Model.type == CardInstanceStats.CardType.Gun);
                    character.combatCardsControl.EvtDrawCard(cannon);
                }

                character.combatCardsControl.InitHand();
            }

            foreach (var character in Model.enemyCharacters)
            {
                character.combatCardsControl.InitHand();
            }
        }

        /// <summary>
        /// Runs when a played card's queue finishes. For the player side, the run's usage count for
        /// that card is raised and the new count is passed back to the character's cards. After the
        /// CardPlayed animation, per-card state is cleared and modifiers are recomputed.
        /// </summary>
        public void QueueEnded(QueueHandler queueHandler)
        {
            var currentPlayer = Model.currentCombatPlayerControl;
            var queueCard = queueHandler.queueCard;

            if (currentPlayer.Model.side == CardsBaseState.Side.Player)
            {
                int usageCount = MainControl.RunProgress().IncreaseCardUsage(currentPlayer.characterDef.DeckId(),
                    queueCard.cardId, queueCard.ObtainStats());
                currentPlayer.combatCardsControl.UpdateCardUsage(queueCard.cardId, usageCount);
            }

            currentPlayer.CardPlayed(queueCard,
                new Animation.Callback(new Animation.Callback.CallbackEvent(() =>
                {
                    Model.SetActivatedCard(null);
                    Model.ResetInteractionState();
                    UpdateCardModifiers();
                    // Clears the remembered selection so GetInitSelection does not bring back the
                    // view of the card that was just played.
                    lastSelected = null;

                    if (MainControl.IsGamepadOn())
                    {
                        SetSelected(GetInitSelection());
                    }


                    // On game over, EndTurn is fired here, whereas OnTurnInit fires Exit.
                    if (Model.CheckGameOver())
                    {
                        Model.Fire(CardsBaseState.Trigger.EndTurn);
                        return;
                    }

                    Model.currentPlayer.GetComponent<CombatPlayerControl>().QueueEnded();
                })));
        }

        /// <summary>
        /// Each resumed frame, the camera is placed at the movement position plus the shake offset,
        /// the scene scale is the animated scale times the aspect-ratio scale, and the UI follows
        /// the camera. It also records and logs each change of the EventSystem's selection.
        /// </summary>
        public override void Update()
        {
            if (state == ScreenControl.State.Resumed)
            {
                MainControl.mainCamera.transform.position = _cameraMainPosition + _cameraTempPosition;
                sceneTransform.localScale = Vector3.Scale(_sceneMainScale, _sceneBaseScale);
                UpdateUIPosition();
            }

            if (state == ScreenControl.State.Resumed && lastSelected != EventSystem.current.currentSelectedGameObject)
            {
                lastSelected = EventSystem.current.currentSelectedGameObject;
                Debug.Log("Selection changed to " + (lastSelected != null ? lastSelected.name : "null"));
            }
        }

        /// <summary>
        /// Does nothing when camera shake is off in the configuration. A new shake stops the one
        /// already running, so shakes replace each other instead of stacking.
        /// </summary>
        public void CameraShake(float duration, float magnitude)
        {
            if (!MainControl.Configuration.data.gameCameraShake) return;

            if (_cameraShakeCoroutine != null)
            {
                StopCoroutine(_cameraShakeCoroutine);
            }

            _cameraShakeCoroutine = StartCoroutine(CameraShakeCoroutine(duration, magnitude));
        }

        /// <summary>
        /// Does nothing when camera movement is off in the configuration. A new movement stops the
        /// running one and starts from wherever the camera is now.
        /// </summary>
        public void CameraMovement(float duration, Vector2 targetPosition, Vector2 targetScale)
        {
            if (!MainControl.Configuration.data.gameCameraMovement) return;

            if (_cameraMovementCoroutine != null)
            {
                StopCoroutine(_cameraMovementCoroutine);
            }

            _cameraMovementCoroutine = StartCoroutine(CameraMovementCoroutine(duration, targetPosition, targetScale));
        }

        /// <summary>
        /// Eases the base camera position and scene scale toward their targets with an ease-out
        /// quartic curve, 1 - (1 - t)^4. Example: at half the duration, eased time is 1 - 0.5^4 =
        /// 0.9375, so most of the distance is already covered. The loop stops before t reaches
        /// duration, so the values are snapped to the exact target afterwards; with a duration of 0
        /// they snap at once. Z values are kept.
        /// </summary>
        private IEnumerator CameraMovementCoroutine(float duration, Vector2 targetPosition, Vector2 targetScale)
        {
            var camera = MainControl.mainCamera.transform;

            // Starts from the camera's current position, which may include a shake offset at that
            // moment.
            Vector3 originalPos = camera.position;
            Vector3 originalScale = _sceneMainScale;

            Vector2 distance = targetPosition - (Vector2) originalPos;
            Vector2 scale = targetScale - (Vector2) originalScale;

            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                float normalizedTime = t / duration;
                double easedTime = 1f - System.Math.Pow(1 - normalizedTime, 4);

                System.Double newPosX = originalPos.x + distance.x * easedTime;
                System.Double newPosY = originalPos.y + distance.y * easedTime;

                System.Double newScaleX = originalScale.x + scale.x * easedTime;
                System.Double newScaleY = originalScale.y + scale.y * easedTime;

                _cameraMainPosition = new Vector3((float) newPosX, (float) newPosY, originalPos.z);
                _sceneMainScale = new Vector3((float) newScaleX, (float) newScaleY, originalScale.z);

                yield return null;
            }

            _cameraMainPosition = new Vector3(targetPosition.x, targetPosition.y, originalPos.z);
            _sceneMainScale = new Vector3(targetScale.x, targetScale.y, originalScale.z);
        }

        /// <summary>
        /// Sets a random offset each frame, within plus or minus magnitude times a quadratic
        /// damper. Example: halfway through, remaining is 0.5 and the damper is 0.25, so the offset
        /// stays within a quarter of magnitude. The offset is then reset to zero and the coroutine
        /// handle cleared.
        /// </summary>
        private IEnumerator CameraShakeCoroutine(float duration, float magnitude)
        {
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                float remaining = (duration - t) / duration;
                float damper = remaining * remaining;
                double newPosX = UnityEngine.Random.Range(-1f, 1f) * magnitude * damper;
                double newPosY = UnityEngine.Random.Range(-1f, 1f) * magnitude * damper;
                _cameraTempPosition = new Vector3((float) newPosX, (float) newPosY, 0);
                yield return null;
            }

            _cameraTempPosition = Vector3.zero;
            _cameraShakeCoroutine = null;
        }

        /// <summary>
        /// Recomputes card modifiers for every character, human and enemy, from the current combat
        /// model.
        /// </summary>
        private void UpdateCardModifiers()
        {
            foreach (var humanCharacter in Model.humanCharacters)
            {
                humanCharacter.combatCardsControl.UpdateCardModifiers(Model);
            }

            foreach (var enemyCharacter in Model.enemyCharacters)
            {
                enemyCharacter.combatCardsControl.UpdateCardModifiers(Model);
            }
        }

        /// <summary>
        /// Ends the encounter. An analytics event is sent with the active node's id and name, or
        /// "-" when there is none. On success, each human's HP is written back to progress before
        /// the loot screen opens. On failure, the button on the failure screen rolls the run back
        /// and then fails the node.
        /// </summary>
        public void GameOver(bool encounterSuccess)
        {
            var activeDataNode = MainControl.HeistProgress().GetActiveTeam()?.activeDataNode;

            if (encounterSuccess)
            {
                AnalyticsService.Instance.CustomData("combatSuccess", new Dictionary<string, object>
                {
                    {"itemId", activeDataNode?.id ?? "-"},
                    {"itemName", activeDataNode?.name ?? "-"}
                });
                foreach (var character in Model.humanCharacters)
                {
                    MainControl.CurrentProgressScope().GetCharacter(character.Model.characterId).SetHP(character.Model.HP);
                }
                MainControl.SetHelperScreen(successScreenHelper).Initialize(_combatDefinition.lootItems);
            }
            else
            {
                AnalyticsService.Instance.CustomData("combatFail", new Dictionary<string, object>
                {
                    {"itemId", activeDataNode?.id ?? "-"},
                    {"itemName", activeDataNode?.name ?? "-"}
                });
                MainControl.SetHelperScreen(failedScreenHelper).mainButton.onClick.AddListener(() =>
                {
                    MainControl.HeistProgress().RollbackRun();
                    FailNode();
                });
            }
        }

        /// <summary>
        /// Moves the UI to the camera's x and y but keeps its own z, so the UI stays centred
        /// through shake and movement.
        /// </summary>
        private void UpdateUIPosition()
        {
            Vector3 mainCameraPosition = MainControl.mainCamera.transform.position;
            Vector3 combatUIPosition = UI.transform.position;
            combatUIPosition.x = mainCameraPosition.x;
            combatUIPosition.y = mainCameraPosition.y;

            UI.transform.position = combatUIPosition;
            
        }

        private void ShowTutorial()
        {
            combatTutorialControl.gameObject.SetActive(true);
            combatTutorialControl.Show();
        }

        /// <summary>
        /// Records the tutorial tag in the current, heist and run progress, hides the tutorial, and
        /// starts the first turn that InitEncounter held back.
        /// </summary>
        public void ExitTutorial()
        {
            MainControl.currentProgress.AddTag(tutorialTag);
            MainControl.HeistProgress().AddTag(tutorialTag);
            MainControl.RunProgress().AddTag(tutorialTag);
            combatTutorialControl.gameObject.SetActive(false);
            TurnSwitch();
        }

        /// <summary>
        /// On success, the "deaths_shadow" achievement is tracked when any human has exactly 1 HP.
        /// This runs before GameOver stores HP into progress.
        /// </summary>
        public void OnGameOver()
        {
            if (Model.encounterSuccess)
            {
                if (Model.humanCharacters.Any(character => character.Model.HP == 1))
                {
                    TrackAchievement("deaths_shadow", true);
                }
            }
            
            GameOver(Model.encounterSuccess);
        }

        public GamepadLayout GetGamepadLayout()
        {
            return gamepadLayout;
        }

        public GamepadLayout.GamepadBarState MainGamepadBarState()
        {
            return _mainGamepadBarState;
        }

        public void ToggleTopPanelNavigation(bool navigationEnabled)
        {
            topPanelControl.ToggleNavigation(navigationEnabled);
        }

        /// <summary>
        /// Opens the card inspect dialog filled from the card's active state and its current usage
        /// count.
        /// </summary>
        public void ShowCardInspect(CardInstanceControl card)
        {
            
            DialogScreenHelper dialogHelper = MainControl.InitDialogScreenHelper(cardInspectPrefab);
            dialogHelper.GetDialog<CardInspectControl>().SetFromActiveState(card,card.ObtainStats().cardUsage);
            dialogHelper.ActivateDialog();
            
        }

        /// <summary>
        /// Opens the enemy inspect screen with all enemies loaded and selects the given player by
        /// its position in the enemy list.
        /// </summary>
        public void ShowPlayerInspect(CombatPlayerControl player)
        {
            var screenHelper = MainControl.SetHelperScreen(enemyInspectPrefab);
            screenHelper.InitEnemies(Model);
            screenHelper.SetEnemy(Model.enemyCharacters.IndexOf(player));
        }

        /// <summary>
        /// Chooses what gets gamepad focus, in this order: nothing while the tutorial is shown
        /// (after telling it the controls changed); then the last remembered selection; then the
        /// focused interactable card in the current human's hand; then the first interactable card;
        /// then the first character's HUD; otherwise null.
        /// </summary>
        public override GameObject GetInitSelection()
        {
            if (combatTutorialControl.isActiveAndEnabled)
            {
                combatTutorialControl.OnControlsChanged();//hack but gets it done
                return null;
            }
            //restore last selected if possible
            if (lastSelected != null)
            {
                return lastSelected;
            }


            var player = Model.currentCombatPlayerControl;
            if (player != null && player.Model.side == CardsBaseState.Side.Player)
            {
                var cards = player.combatCardsControl.Hand().Cards().Where(card => card.ObtainStats().interactable)
                    .ToList();
                var currentSelectedCard = cards.FirstOrDefault(card =>
                    card.ObtainView().gameObject == EventSystem.current.currentSelectedGameObject);

                if (currentSelectedCard != null)
                {
                    return currentSelectedCard.ObtainView().gameObject;
                }

                if (cards.Count > 0)
                {
                    return cards[0].ObtainView().gameObject;
                }
            }

            var characters = Model.AllCharacters();
            if (characters.Count > 0)
            {
                return characters[0].ObtainView().viewHUD.gameObject;
            }

            if (MainControl.IsGamepadOn())
            {
                Debug.Log("Setting to null!");
            }

            return null;
        }

        public void OnCardSelector()
        {
            ToggleTopPanelNavigation(false);
        }

        public void OnCardQueue()
        {
        }

        /// <summary>
        /// End-of-turn chain: the table's turn-end step, then the player's TurnEnd, then the
        /// table's end-turn animation, whose callback chooses the next player.
        /// </summary>
        public void OnTurnEnd()
        {
            combatTableControl.OnTurnEnd();
            Model.currentCombatPlayerControl.TurnEnd(new CombatPlayerControl.EndTurnCallback(() =>
            {
                combatTableControl.EndTurn(new Animation.Callback(
                    new Callback.CallbackEvent(TurnEndAnimationCallback)));
            }));
        }

        /// <summary>
        /// Builds the main gamepad bar. Entries are looked up by id later, so "combat_inspect_gun"
        /// must keep matching the id used in OnTurnControl and OnAbilityInspect.
        /// </summary>
        private void InitGamepadBar()
        {
            _mainGamepadBarState = new GamepadLayout.GamepadBarState();
            _mainGamepadBarState.Add("Cards/DeckInspect", "combat_deck_inspect", GamepadLayout.Side.Left, true);
            _mainGamepadBarState.Add("Cards/GarbageInspect", "combat_garbage_inspect", GamepadLayout.Side.Left, true);
            _mainGamepadBarState.Add("UI/Inspect", "common_inspect_card", GamepadLayout.Side.Left);
            _mainGamepadBarState.Add("Cards/AbilityInspect", "combat_inspect_gun", GamepadLayout.Side.Left);
            _mainGamepadBarState.Add("Cards/EndTurn", "combat_end_turn", GamepadLayout.Side.Right, true);
            _mainGamepadBarState.Add("UI/Navigate", "common_navigate", GamepadLayout.Side.Right, true);
            _mainGamepadBarState.Add("UI/Submit", "card_activate", GamepadLayout.Side.Right, false);

            gamepadLayout.AddState(_mainGamepadBarState);
        }


        protected override void PlayerInputInit(PlayerInput playerInput)
        {
            base.PlayerInputInit(playerInput);

            UpdateCursor();
        }

        /// <summary>
        /// Keyboard and mouse shows the cursor and gamepad hides it; any other control scheme
        /// throws NotSupportedException.
        /// </summary>
        public void UpdateCursor()
        {
            switch (MainControl.MainPlayerInput().currentControlScheme)
            {
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true,true,true);
                    break;
                case "Gamepad":
                    MainControl.Cursor().SetCursorMode(false,false,false);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// A 16:9 screen shrinks the scene to 0.93 in x and y, and 16:10 uses full scale. Other
        /// ratios leave the earlier base scale in place.
        /// </summary>
        public override void ResolutionModifier()
        {
            base.ResolutionModifier();
            var aspectRatio = MainControl.Configuration.screenAspectRatio;
            switch (aspectRatio)
            {
                case Config.AspectRatio.ratio_16_9:
                    _sceneBaseScale = new Vector3(0.93f,0.93f,1f);
                    sceneTransform.localScale = _sceneBaseScale;
                    break;
                case Config.AspectRatio.ratio_16_10:
                    _sceneBaseScale = Vector3.one;
                    sceneTransform.localScale = _sceneBaseScale;
                    break;
            }
        }

        /// <summary>
        /// Press or hold opens the ability inspect, but only while the main bar state is shown and
        /// its gun-inspect entry is enabled. Release always closes it, whatever the bar state.
        /// </summary>
        public void OnAbilityInspect(InputAction.CallbackContext callbackContext)
        {
            if (callbackContext.started || callbackContext.performed)
            {
                if (gamepadLayout.CurrentState() != _mainGamepadBarState)
                {
                    return;
                }
                
                if (!_mainGamepadBarState.ById("combat_inspect_gun").enabled)
                {
                    return;
                }
                
                ShowAbilityInspect();
            }

            if (callbackContext.canceled)
            {
                HideAbilityInspect();
            }
        }

        /// <summary>
        /// Shows the ability inspect on the current bottom panel, and does nothing when there is no
        /// panel.
        /// </summary>
        public void ShowAbilityInspect()
        {
            var bottomPanel = combatTableControl.View.CurrentBottomPanel();
            if (bottomPanel != null)
            {
                bottomPanel.ShowAbilityInspect();
            }
        }

        public void HideAbilityInspect()
        {
            var bottomPanel = combatTableControl.View.CurrentBottomPanel();
            if (bottomPanel != null)
            {
                bottomPanel.HideAbilityInspect();
            }
        }
    }
}
