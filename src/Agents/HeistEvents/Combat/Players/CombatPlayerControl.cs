/*
 * Runs one combatant, player or enemy, in the card combat: it holds the stats model, view and the
 * PlayerController component that makes turn decisions. Seven UpdateQueues created in Awake let
 * status effects hook into turn start, a one-time cyberware pass, turn control, turn end and the
 * activation, deactivation and playing of cards, in the priority slots reserved below. A turn runs
 * TurnInit (card refresh, AP refill, turn-init queue, cyberware queue on the first turn only, then
 * a stun check that either skips the turn or hands control to the controller) and later TurnEnd
 * (turn-end queue, then balance draw and handing control back, both through ActionQueue). TakeHit
 * applies stealth, stun, shield, HP and payback rules. Animation signals are forwarded to the
 * combat director, and selection and hover input is gated on the model's Interactable flag.
 */
using System;
using System.Collections;
using Agents.Common;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using Animation;
using Cards;
using Combat;
using CALRIVAN.Effects.Combat;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using AlvoNia.ScriptableObjects.Animations;
using Logic.Characters;
using Logic.Player;
using Logic.Turn;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.EventSystems;

namespace Agents.HeistEvents.Combat.Players
{
    public class CombatPlayerControl : ChildControl<CombatControl, CombatState, CombatPlayerStats, CombatPlayerView>, ICardsPlayerControl
    {
        #region Private Fields

        /// <summary>
        /// Set only by SetPlayerController; the turn, card and selection methods below call it
        /// without a null check, so a controller must be attached before the first turn starts.
        /// </summary>
        private PlayerController _playerPlayerController;

        #endregion
        
        #region Public Members

        /// <summary>
        /// Invoked by PassTurnControl once the controller has been told its turn ended.
        /// </summary>
        public delegate void EndTurnCallback();

        /// <summary>
        /// Most card operations here (turn refresh, play bookkeeping, main flag, manipulation
        /// events, end-of-turn draw) are forwarded to this component, and CardsControl exposes it
        /// through ICardsControl.
        /// </summary>
        public Combat.Players.Cards.CombatCardsControl combatCardsControl;
        public delegate void PlayerClicked(CombatPlayerControl player, BaseEventData pointerEventData);
        public delegate void PlayerSelectionChange(bool selected, CombatPlayerControl player, BaseEventData pointerEventData);

        public CombatBottomPanelControl bottomPanelPrefab;

        public DeckDefinition deckDefinition;
        public DeckDefinition commonCards;
        public PlayerClicked OnSubmitEvent;
        public PlayerSelectionChange OnSelectionChangedEvent;
        
        /// <summary>
        /// Each queue gets its owner in Awake; the CombatState queues receive RootModel as payload,
        /// the card queues receive the card that triggered them.
        /// </summary>
        public UpdateQueue<CombatPlayerControl, CombatState> turnInitQueue;

        public UpdateQueue<CombatPlayerControl, CombatState> cyberwareQueue;
        public UpdateQueue<CombatPlayerControl, CombatState> turnControlQueue;
        public UpdateQueue<CombatPlayerControl, CombatState> turnEndQueue;
        /// <summary>
        /// Set the first time InitCyberwareEffects runs, so TurnInit builds and runs the cyberware
        /// queue only on this combatant's first turn.
        /// </summary>
        private bool _cyberwareInitiated;

        public UpdateQueue<CombatPlayerControl, CardInstanceControl> cardActivatedQueue;
        public UpdateQueue<CombatPlayerControl, CardInstanceControl> cardDeactivatedQueue;
        public UpdateQueue<CombatPlayerControl, CardInstanceControl> cardPlayedQueue;

        #region Update Queue Priority Reservations
        
        /*
         * To keep things organized, we export a set of priorities to this control for subscribing to our update queues.
         * These provide reserved ranges of priority for plugging into the queues, as well as note what ID is expected,
         * if one is necessary.
         *
         * If you need to create a new effect that hooks into one of these queues, make sure your effect has a static
         * priority value that greater or equal to the relevant constants here, and make sure the id used is as expected.
         *
         * Failure to do this may result in unexpected subscription into the queues.
         */
        
        //Initialization hooks
        
        public static readonly int TurnInitPriorityBase = 0;
        /// <summary>
        /// Each turn-init hook sits at base plus its index plus 9, which puts poison at 10 and the
        /// gauss gun hook at 18.
        /// </summary>
        public static readonly string TurnInitPoisonId = "poison";
        public static readonly int TurnInitPoisonPriority = TurnInitPriorityBase + 1 + 9;
        public static readonly string TurnInitStunId = "stun";
        public static readonly int TurnInitStunPriority = TurnInitPriorityBase + 2 + 9;
        public static readonly string TurnInitSlowId = "slow";
        public static readonly int TurnInitSlowPriority = TurnInitPriorityBase + 3 + 9;
        public static readonly string TurnInitHasteId = "stun";
        public static readonly int TurnInitHastePriority = TurnInitPriorityBase + 4 + 9;
        public static readonly string TurnInitPaybackId = "payback";
        public static readonly int TurnInitPaybackPriority = TurnInitPriorityBase + 5 + 9;
        public static readonly string TurnInitStealthId = "stealth";
        public static readonly int TurnInitStealthPriority = TurnInitPriorityBase + 6 + 9;
        public static readonly string TurnInitBleedId = "bleed";
        public static readonly int TurnInitBleedPriority = TurnInitPriorityBase + 7 + 9;
        public static readonly string TurnInitFletcherId = "fletcher";
        public static readonly int TurnInitFletcherPriority = TurnInitPriorityBase + 8 + 9;
        public static readonly string TurnIniGaussGunId = "gauss_gun";
        public static readonly int TurnIniGaussGunPriority = TurnInitPriorityBase + 9 + 9;

        //Cyberware initialization hooks
        
        public static readonly string CyberwareToxicId = "CyberwareToxic";
        /// <summary>
        /// The cyberware hooks step by ten: 10 for toxic, 20 for stun, and so on up to 80.
        /// </summary>
        public static readonly int CyberwareToxicPriority = TurnInitPriorityBase + 9 + 1;
        public static readonly string CyberwareStunId = "CyberwareStun";
        public static readonly int CyberwareStunPriority = TurnInitPriorityBase + 10 * 2;
        public static readonly string CyberwareSlowId = "CyberwareSlow";
        public static readonly int CyberwareSlowPriority = TurnInitPriorityBase + 10 * 3;
        public static readonly string CyberwareHasteId = "CyberwareHaste";
        public static readonly int CyberwareHastePriority = TurnInitPriorityBase + 10 * 4;
        public static readonly string CyberwarePaybackId = "CyberwarePayback";
        public static readonly int CyberwarePaybackPriority = TurnInitPriorityBase + 10 * 5;
        public static readonly string CyberwareStealthId = "CyberwareStealth";
        public static readonly int CyberwareStealthPriority = TurnInitPriorityBase + 10 * 6;
        public static readonly string CyberwareBleedId = "CyberwareBleed";
        public static readonly int CyberwareBleedPriority = TurnInitPriorityBase + 10 * 7;
        public static readonly string CyberwareBurnId = "CyberwareBurn";
        public static readonly int CyberwareBurnPriority = TurnInitPriorityBase + 10 * 8;
        public static readonly string CyberwareInjuryId = "CyberwareInjury";
        /// <summary>
        /// Injury also resolves to 80 (10 * 8).
        /// </summary>
        public static readonly int CyberwareInjuryPriority = TurnInitPriorityBase + 10 * 8;
        
        
        // End Turn hooks
        
        public static readonly int TurnEndPriorityBase = 0;
        
        public static readonly string TurnEndStunId = "stun";
        /// <summary>
        /// Stun and payback end-of-turn hooks take 10 and 11.
        /// </summary>
        public static readonly int TurnEndStunPriority = TurnEndPriorityBase + 1 + 9;
        public static readonly string TurnEndPaybackId = "payback";
        public static readonly int TurnEndPaybackPriority = TurnEndPriorityBase + 2 + 9;
        
        // Catch-all to reset these hooks
        public static readonly string TurnEndShieldingStormId = "shielding_storm";
        /// <summary>
        /// These three sit at the base priority 0, below the stun and payback hooks.
        /// </summary>
        public static readonly int TurnEndShieldingStormPriority = TurnEndPriorityBase;
        public static readonly string TurnEndCombatStimId = "combat_stim";
        public static readonly int TurnEndCombatStimPriority = TurnEndPriorityBase;
        public static readonly string TurnEndAdrenalineSurgeId = "adrenaline_surge";
        public static readonly int TurnEndAdrenalineSurgePriority = TurnEndPriorityBase;
        
        // Card Activated hooks
        
        public static readonly string CardActivatedBurnId = "burn";
        /// <summary>
        /// All three burn hooks use priority 1 in their own queues and the shared id "burn".
        /// </summary>
        public static readonly int CardActivatedBurnPriority = 1;
        
        // Card Deactivated hooks
        
        public static readonly string CardDeactivatedBurnId = "burn";
        public static readonly int CardDeactivatedBurnPriority = 1;
        
        // Card Played hooks
        
        public static readonly string CardPlayedBurnId = "burn";
        public static readonly int CardPlayedBurnPriority = 1;
        
        public static readonly string CardPlayedOldFaithfulId = "old_faithful";
        /// <summary>
        /// These resolve to 10 and 11 while CardPlayedPriorityBase is 0.
        /// </summary>
        public static readonly int CardPlayedOldFaithfulPriority = CardPlayedPriorityBase + 1 + 9;
        public static readonly string CardPlayedHandCannonId = "hand_cannon";
        public static readonly int CardPlayedHandCannonPriority = CardPlayedPriorityBase + 2 + 9;
        
        // Catch-all to reset these hooks
        public static readonly int CardPlayedPriorityBase = 0;
        public static readonly string CardPlayedShieldingStormId = "shielding_storm";
        public static readonly int CardPlayedShieldingStormPriority = CardPlayedPriorityBase;
        public static readonly string CardPlayedCombatStimId = "shielding_storm";
        public static readonly int CardPlayedCombatStimPriority = CardPlayedPriorityBase;
        
        #endregion

        #endregion
        
        #region Is Main

        /// <summary>
        /// Returned by IsMain and mirrored onto the cards control by SetMain.
        /// </summary>
        private bool _isMain;

        #endregion

        #region Death

        /// <summary>
        /// Last alive value seen by OnStatsChange; comparing it with the new value detects the
        /// moment of death rather than every update made while dead.
        /// </summary>
        private bool _isAlive;

        #endregion

        #region Character Definition

        public PlayerCharacterDef characterDef;

        #endregion

        #region Base MonoBehaviour
        
        /// <summary>
        /// Unity calls this before Start, so the queues exist by the time any effect tries to add
        /// hooks to them.
        /// </summary>
        private void Awake()
        {
            // Runs the base class setup before anything reads Model, which the name line below
            // does.
            base.Awake();
            
            _isAlive = true;

            // Renames the GameObject after the nickname; SetNickName repeats this so the two stay
            // in step.
            name = "Player (" + GetNickName() + ")";

            turnInitQueue = new UpdateQueue<CombatPlayerControl, CombatState>("Turn Init", this);
            
            cyberwareQueue = new UpdateQueue<CombatPlayerControl, CombatState>("Cyberware", this);
            
            turnControlQueue = new UpdateQueue<CombatPlayerControl, CombatState>("Turn Control", this);
            
            turnEndQueue = new UpdateQueue<CombatPlayerControl, CombatState>("Turn End", this);

            cardPlayedQueue = new UpdateQueue<CombatPlayerControl, CardInstanceControl>("Card Played", this);
            
            cardActivatedQueue = new UpdateQueue<CombatPlayerControl, CardInstanceControl>("Card Activated", this);
            
            cardDeactivatedQueue = new UpdateQueue<CombatPlayerControl, CardInstanceControl>("Card Deactivated", this);
        }

        private void Start()
        {
            // Subscribes before the first view refresh, so any later stat change redraws the view
            // through OnStatsChange.
            Model.SubscribeStatsChange(OnStatsChange);

            View.UpdateState(Model);
        }

        /// <summary>
        /// Redraws the view on every stat change and records death statistics only on the
        /// alive-to-dead transition.
        /// </summary>
        private void OnStatsChange(PlayerStatsModel stats)
        {
            var model = stats as CombatPlayerStats;
            View.UpdateState(model);

            // True only when the cached value was alive and the new one is not; for example the
            // first update with alive false gives true, and a later one while still dead gives
            // false because _isAlive is already false.
            var playerDied = _isAlive && _isAlive != stats.alive;


            if (stats.side == CardsBaseState.Side.Player)
            {
                
                if (playerDied)
                {
                    TrackAchievement("flatline", true);
                }
            }
            else
            {
                // On the enemy side the method returns here when no death occurred, so _isAlive is
                // written only on the player side or after a death.
                if (!playerDied) return;

                // Only Human and Robot kinds are counted; any other kind throws
                // ArgumentOutOfRangeException from inside the stats-change callback.
                switch (model.characterClass.kind)
                {
                    case AbstractCharacter.CharacterKind.Human:
                        TrackStat("combat_defeated_human_enemies_count", true, 1, true);
                        break;
                    case AbstractCharacter.CharacterKind.Robot:
                        TrackStat("combat_defeated_robot_enemies_count", true, 1, true);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Cached last, so the checks above compare against the value from the previous change.
            _isAlive = stats.alive;
        }
        #endregion
        
        #region Player Getters/Setters

        public void HideAvatarAfterDeath()
        {
            ObtainView().HideAvatar();
        }

        public string GetNickName()
        {
            return Model.nickName;
        }

        public void SetNickName(string newNickName)
        {
            Model.nickName = newNickName;
            name = "Player (" + GetNickName() + ")";
        }

        public void SetAsCurrent(bool state)
        {
            Model.Current = state;
        }

        public void SetSide(CardsBaseState.Side newSide)
        {
            Model.side = newSide;
        }
        
        /// <summary>
        /// Adds a new T component each call and wires it with the root control, the root state and
        /// this control; the returned reference replaces any earlier one, but earlier components
        /// stay on the GameObject.
        /// </summary>
        public void SetPlayerController<T>() where T: PlayerController
        {
            _playerPlayerController = (PlayerController) gameObject.AddComponent<T>();
            _playerPlayerController.combatControl = RootControl;
            _playerPlayerController.combatState = RootModel;
            _playerPlayerController.playerControl = this;
        }

        public PlayerController GetPlayerController()
        {
            return _playerPlayerController;
        }

        #endregion
        
        #region Character Class

        /// <summary>
        /// Fills the model from the saved character with this id: HP is taken as saved, while AP
        /// starts full at MaxAP, shield at its start value and hand size at its maximum.
        /// </summary>
        public void LoadCharacterSaveData(string id)
        {
            // The character id is also stored on the model, and InitCyberwareEffects later uses it
            // to read the same save entry.
            var characterSave = MainControl.CurrentProgressScope().GetCharacter(id);
            Model.characterId = id;
            Model.characterClassName = characterSave.className;
            Model.HP = characterSave.HP;
            
            Model.MaxHP = characterSave.MaxHP;


            Model.AP = characterSave.MaxAP;
            Model.MaxAP = characterSave.MaxAP;

            Model.Shield = characterSave.StartShield;
            
            Model.handSize = characterSave.MaxHandSize;
        }

        /// <summary>
        /// Adds one cyberware hook for each start value above zero on the saved character; nothing
        /// runs until cyberwareQueue.Execute, which TurnInit calls straight after this method.
        /// </summary>
        public void InitCyberwareEffects()
        {
            // The flag is set before the id check, so a combatant without a character id also
            // counts as initialised and is never retried.
            _cyberwareInitiated = true;
            
            if (Model.characterId == null || Model.characterId.Length <= 0) return;
            // The hooks capture this characterState, so they use the values as they were when the
            // hook was built.
            var characterState = MainControl.CurrentProgressScope().GetCharacter(Model.characterId);

            // Each hook builds a fresh effect definition, initialises it on this combatant and
            // then calls queue.Next with the payload; the injury hook defers that call.
            if (characterState.StartToxic > 0)
                cyberwareQueue.AddHook(new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                    CyberwareToxicId,
                    CyberwareToxicPriority,
                    (owner, queue, payload) =>
                    {
                        var toxic = new ToxicDefinition();
                        toxic.points = characterState.StartToxic;
                        // Toxic lasts as many turns as it has points, so StartToxic 3 gives 3
                        // points over 3 turns.
                        toxic.turns = characterState.StartToxic;
                        toxic.Init(this);
                        queue.Next(payload);
                    }));

            if (characterState.StartStun > 0)
                cyberwareQueue.AddHook(new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                    CyberwareStunId,
                    CyberwareStunPriority,
                    (owner, queue, payload) =>
                    {
                        var stun = new StunDefinition();
                        stun.points = characterState.StartStun;
                        stun.turns = characterState.StartStun;
                        stun.Init(this);
                        queue.Next(payload);
                    }));

            if (characterState.StartSlow > 0)
                cyberwareQueue.AddHook(new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                    CyberwareSlowId,
                    CyberwareSlowPriority,
                    (owner, queue, payload) =>
                    {
                        var slow = new SlowDefinition();
                        slow.points = characterState.StartSlow;
                        // Slow always lasts one turn whatever its strength.
                        slow.turns = 1;
                        slow.Init(this);
                        queue.Next(payload);
                    }));

            if (characterState.StartHaste > 0)
                cyberwareQueue.AddHook(new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                    CyberwareHasteId,
                    CyberwareHastePriority,
                    (owner, queue, payload) =>
                    {
                        // Haste sets only points; no turn count is assigned here.
                        var haste = new HasteDefinition();
                        haste.points = characterState.StartHaste;
                        haste.Init(this);
                        queue.Next(payload);
                    }));

            if (characterState.StartPayback > 0)
                cyberwareQueue.AddHook(new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                    CyberwarePaybackId,
                    CyberwarePaybackPriority,
                    (owner, queue, payload) =>
                    {
                        var payback = new PaybackDefinition();
                        payback.points = characterState.StartPayback;
                        payback.turns = characterState.StartPayback;
                        payback.Init(this);
                        queue.Next(payload);
                    }));

            if (characterState.StartStealth > 0)
                cyberwareQueue.AddHook(new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                    CyberwareStealthId,
                    CyberwareStealthPriority,
                    (owner, queue, payload) =>
                    {
                        // Stealth is a fixed one point for one turn, however large StartStealth
                        // is.
                        var stealth = new StealthDefinition();
                        stealth.points = 1;
                        stealth.turns = 1;
                        stealth.Init(this);
                        // The idle animation is re-applied after stealth is added, presumably so
                        // the visible pose matches the new effect.
                        View.viewScene.SetIdleAnimation();
                        queue.Next(payload);
                    }));
            
            if (characterState.StartBleed > 0)
                cyberwareQueue.AddHook(new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                    CyberwareBleedId,
                    CyberwareBleedPriority,
                    (owner, queue, payload) =>
                    {
                        var bleed = new BleedDefinition();
                        bleed.points = characterState.StartBleed;
                        bleed.Init(this);
                        queue.Next(payload);
                    }));

            if (characterState.StartBurn > 0)
                cyberwareQueue.AddHook(new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                    CyberwareBurnId,
                    CyberwareBurnPriority,
                    (owner, queue, payload) =>
                    {
                        var burn = new BurnDefinition();
                        burn.points = characterState.StartBurn;
                        burn.Init(this);
                        queue.Next(payload);
                    }));
            
            if (characterState.StartInjury > 0)
                cyberwareQueue.AddHook(new UpdateQueue<CombatPlayerControl, CombatState>.UpdateHook(
                    CyberwareInjuryId,
                    CyberwareInjuryPriority,
                    (owner, queue, payload) =>
                    {
                        // The counter is local to each run of this hook, so every execution starts
                        // again from zero.
                        var injuryCardsDrawn = 0;
                        var callback = new Callback(() =>
                        {
                            // The injury effect calls back once per card drawn; only the call that
                            // brings the count to StartInjury calls queue.Next. With StartInjury 2
                            // the first callback leaves the count at 1 and the second advances the
                            // queue.
                            lock (this)
                            {
                                injuryCardsDrawn++;
                                if(injuryCardsDrawn >= characterState.StartInjury) queue.Next(payload);
                            }
                        });
                        var injury = new InjuryDefinition();
                        injury.points = characterState.StartInjury;
                        injury.Init(this, RootModel, callback);
                    }));
        }

        /// <summary>
        /// Sets the class and resets HP, AP, shield and hand size to the class's starting values,
        /// with maximums equal to the starting values; unlike LoadCharacterSaveData, this also
        /// stores the class object itself.
        /// </summary>
        public void SetCharacterClass(AbstractCharacter newCharacter)
        {
            Model.characterClass = newCharacter;
            Model.characterClassName = newCharacter.characterClassName;
            Model.HP = newCharacter.initHP;
            Model.MaxHP = newCharacter.initHP;
            Model.AP = newCharacter.initAP;
            Model.MaxAP = newCharacter.initAP;
            Model.Shield = newCharacter.initShield;
            Model.handSize = newCharacter.initHandSize;
        }

        #endregion

        #region Cards Controls

        /// <summary>
        /// Stores the definition so GetDeckDefinition returns it, then hands the card list and
        /// optional deck id to the cards control.
        /// </summary>
        public void GenerateCards(DeckDefinition cardsToGenerate, string definitionDeckId = null)
        {
            deckDefinition = cardsToGenerate;
            combatCardsControl.GenerateCards(this, cardsToGenerate.cards, definitionDeckId);
        }
        /// <summary>
        /// Creates one extra card from a definition: it is instantiated under the deck's transform,
        /// owned by this combatant, added to the deck, face up, flagged as the player's card when
        /// this combatant is on the player side, unused, tagged with deck id "common", not
        /// interactable, and registered with the combat table.
        /// </summary>
        public CardInstanceControl GenerateCard(CardDefinitionItem cardDefinition, CombatState state)
        {
            var deck = CardsControl().Deck();
            var card = Instantiate(cardDefinition.cardPrefab, deck.Transform());
            // AfterInstantiate receives the prefab the card was cloned from.
            card.AfterInstantiate(cardDefinition.cardPrefab);
            card.SetOwner(this);
            deck.AddCard(card, null);
            card.ObtainStats().visibleFront = true;
            card.ObtainStats().playersCard = Model.side == CardsBaseState.Side.Player;
            card.ObtainStats().cardUsage = 0;
            card.ObtainStats().deckId = "common";
            card.SetInteractable(false);
            state.combatControl.combatTableControl.RegisterCard(card);
            return card;
        }
        
        #region Avatar

        public void UpdateAvatar()
        {
            View.UpdateState(Model);
        }
        
        #endregion
        
        #endregion
        
        #region Combat Related Controls

        /// <summary>
        /// Resolves one hit on this combatant in order: attacker stealth, receiver stealth, stun
        /// removal on damage, shield and HP, the stun flags, then payback. Set animated when the
        /// hit comes from an animation, because it suppresses both the idle reset after a new stun
        /// and payback.
        /// </summary>
        public void TakeHit(CombatPlayerControl attacker, int damage, bool ignoreShield = false, bool ignoreStealth = false, bool applyPayback = false, bool giveStun = false, bool keepStun = false, bool attackerKeepStealth = false, bool animated = false)
        {
            Debug.Log($"TakeHit - attacker {(attacker == null ? "x" : attacker.name)} / receiver {name} / damage {damage} / ignore shield {ignoreShield} / payback {applyPayback} / animated {animated}");

            // Damage from an attacker whose character id equals the constant id is added to a
            // global stat and to a running combat total, which unlocks an achievement once it
            // reaches the threshold constant. This runs before the alive and stealth checks, so it
            // also counts hits that miss or land on a dead receiver.
            if (attacker != null && attacker.characterDef.character != null && attacker.characterDef.character.characterId == Constants.AlexCharacterId)
            {
                MainControl.TrackStat("combat_total_damage_sum", true, damage, false);
                RootModel.trackingDamage += damage;

                if (RootModel.trackingDamage >= Constants.SteamAchievementBurnDamageSum)
                {
                    MainControl.TrackAchievement("burn", true);
                }
            }
            
            var stats = Model;

            // Hits on a dead receiver change nothing beyond the tracking above.
            if(!stats.Alive) return;
            int actualDamage = 0;
            //0. stealth effect binary

            if (!attackerKeepStealth && attacker != null)
            {
                attacker.Model.CurrentEffect<StealthDefinition>()?.Remove();
            }
                
            var stealth = stats.CurrentEffect<StealthDefinition>();
            // A stealthed receiver shows a miss and takes no damage, no stun change and no
            // payback, unless ignoreStealth is set.
            if(stealth != null && stealth.points > 0 && !ignoreStealth)
            {
                ObtainView().viewHUD.DisplayNotification("Miss", null);
                return;
            }

            //1. remove stun on any damage
            if (damage > 0 && attacker != null)
            {
                var stun = stats.CurrentEffect<StunDefinition>();
                if (stun != null && stun.points > 0)
                {
                    stun.Remove();
                }
            }

            //2. bypass shield if necessary
            if (ignoreShield)
            {
                // With shield bypassed, damage equal to or above HP kills: HP 4 and damage 4 calls
                // SetAsDead, and actualDamage stays 0, so no HP notification appears for the
                // killing blow.
                if (stats.HP <= damage)
                    stats.SetAsDead();
                else
                {
                    stats.HP -= damage;
                    actualDamage = damage;
                }
                
                
            }
            else
            {
                // The shield absorbs first: shield 3 and damage 5 gives diff -2, the shield drops
                // to 0 and the remaining 2 reach HP; shield 6 and damage 5 leaves shield 1 and HP
                // unchanged.
                var diff = stats.Shield - damage;
                stats.Shield = Mathf.Max(diff, 0);
                
                if (diff < 0)
                {
                    // The overflow kills when it is at least the current HP; otherwise adding the
                    // negative diff lowers HP by that amount.
                    if (-1 * diff >= stats.HP)
                        stats.SetAsDead();
                    else
                    {
                        stats.HP += diff;
                        actualDamage = -1 * diff;
                    }
                        
                }
            }
            
            // Shown only when HP actually fell; hits fully absorbed by the shield, or fatal ones,
            // show nothing here.
            if (actualDamage > 0)
            {
                ObtainView().viewHUD.DisplayNotification("HP--negative", "-" + actualDamage.ToString());
            }

            // Only player-side receivers trigger the director's damage animation.
            if(stats.side == CardsBaseState.Side.Player) RootModel.CombatDirector.PlayerDamageAnimation();
            
            //3. interaction with stun effect
            var stunEffect = stats.CurrentEffect<StunDefinition>();
            if (giveStun)
            {
                // giveStun adds a one-point, one-turn stun only when none is present; an existing
                // stun is left as it is.
                if (stunEffect == null)
                {
                    var stunDefinition = new StunDefinition();
                    stunDefinition.points = 1;
                    stunDefinition.turns = 1;
                    stunDefinition.Init(this);
                    if (!animated) ObtainView().viewScene.SetIdleAnimation();
                }
            }
            else if (!keepStun)
            {
                if (stunEffect != null)
                {
                    stunEffect.Remove();
                }
            }

            // Payback runs only if the receiver survived the hit.
            if (Model.Alive)
            {
                // 4.payback
                var effect = stats.CurrentEffect<PaybackDefinition>();
                // Payback deals damage equal to its points to the attacker, through the attacker's
                // shield, with no attacker of its own. It passes keepStun so the attacker's stun
                // stays, and does not pass applyPayback, so payback never bounces back. If the
                // attacker kept its stealth through attackerKeepStealth, this return hit misses.
                if (effect != null && effect.points > 0 && applyPayback && attacker != null && !animated)
                    attacker.GetComponent<CombatPlayerControl>()
                        .TakeHit(null, effect.points, false, false, false, false, true, false, false);
            }
        }

        /// <summary>
        /// Adds shield only to living combatants; there is no upper limit here.
        /// </summary>
        public void GiveShield(int points)
        {
            if (!Model.Alive)
            {
                return;
            }

            Model.Shield += points;
        }

        /// <summary>
        /// Starts this combatant's turn. Cards refresh and AP refills to MaxAP first, then the
        /// turn-init queue runs; when it finishes, the first turn also builds and runs the
        /// cyberware queue, and only after that does the stun check run and turnInitCallback fire.
        /// </summary>
        public void TurnInit(Callback turnInitCallback)
        {
            combatCardsControl.TurnInit();
            Model.AP = Model.MaxAP;
            
            turnInitQueue.Execute((owner, queue, payload) =>
            {
                Debug.Log("turn init queue ended");

                if (!_cyberwareInitiated)
                {
                    InitCyberwareEffects();
                    cyberwareQueue.Execute(((player, cyberwareQueue, combatState) =>
                    {
                        Debug.Log("cyberware queue ended");
                        // If the game ended during the queues the stun check and controller
                        // hand-off are skipped, but the callback still fires so the turn sequence
                        // can continue.
                        if (!RootModel.gameFinished)
                            TurnInitStunEffect(player, combatState);
                        turnInitCallback?.Invoke();
                    }), RootModel);
                }
                else
                {
                    if (!RootModel.gameFinished)
                        TurnInitStunEffect(owner, payload);
                    turnInitCallback?.Invoke();
                }
            }, RootModel);
        }

        /// <summary>
        /// A dead or stunned combatant passes its turn and shows "Pass"; otherwise the controller
        /// prepares its turn and the root control is told that this player has control.
        /// </summary>
        private void TurnInitStunEffect(CombatPlayerControl owner, CombatState combatState)
        {
            var stats = owner.Model;
            var stun = stats.CurrentEffect<StunDefinition>();
            // && binds tighter than ||, so this reads as dead, or stunned with points above zero.
            if (!stats.Alive || stun != null && stun.points > 0)
            {
                //Skip Turn
                RootControl.EvtTriggerSkipTurn();
                owner.ObtainView().viewHUD.DisplayNotification("Pass", null);
                return;
            }

            //Control Turn
            _playerPlayerController.TurnInit();
            RootControl.EvtTriggerPlayerControl();
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public void DrawCard(Callback callback)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tells the controller which card is active, then runs the activation hooks with the card
        /// as payload; the end of the queue only logs.
        /// </summary>
        public void CardActivated(CardInstanceControl card)
        {
            _playerPlayerController.CardActivated(card);
            
            cardActivatedQueue.Execute(((owner, queue, playload) =>
            {
                Debug.Log("Activated card queue ended");
            }), card);
        }

        public void CardDeactivated(CardInstanceControl card)
        {
            // Passing null to CardActivated is how the controller is told no card is active.
            _playerPlayerController.CardActivated(null);
            
            cardDeactivatedQueue.Execute(((owner, queue, playload) =>
            {
                Debug.Log("Deactivated card queue ended");
            }), card);
        }

        public void CardPlayed(CardInstanceControl card, Callback callback)
        {
            // This check runs before the card is recorded, so Contains is true only when the same
            // card was already played this turn.
            if (Model.side == CardsBaseState.Side.Player)
            {
                if (combatCardsControl.CardsPlayedThisTurn().Contains(card))
                    TrackAchievement("bolt_snap_bolt", true);
            }
            
            combatCardsControl.CardPlayed(card);
            
            if (Model.side == CardsBaseState.Side.Player)
            {
                // Checked after recording, so it unlocks on exactly the tenth play of a turn by a
                // player-side combatant.
                if (combatCardsControl.CardsPlayedThisTurn().Count == 10)
                    TrackAchievement("like_a_storm", true);
            }
            
            // The caller's callback fires only after every card-played hook has passed the queue
            // along.
            cardPlayedQueue.Execute(((owner, queue, payload) =>
            {
                Debug.Log("Last played card queue ended");
                callback?.Invoke();
            }), card);
        }

        public bool IsMain()
        {
            return _isMain;
        }

        /// <summary>
        /// Keeps the flag and the cards control's main state in step.
        /// </summary>
        public void SetMain(bool main)
        {
            _isMain = main;
            combatCardsControl.SetMain(main);
        }

        public CardInstanceControl LastPlayedCard()
        {
            return Model.LastPlayedCard;
        }

        public DeckDefinition GetDeckDefinition()
        {
            return deckDefinition;
        }

        public ICardsControl CardsControl()
        {
            return combatCardsControl;
        }

        public RectTransform Transform()
        {
            return transform as RectTransform;
        }

        public void TurnControl()
        {
            _playerPlayerController.TurnControl();
        }

        /// <summary>
        /// Runs the turn-end hooks, then queues the end-of-turn balance draw and the hand-over on
        /// ActionQueue, so the controller and callback are notified only after the draw coroutine
        /// has been enqueued ahead of them.
        /// </summary>
        public void TurnEnd(EndTurnCallback callback)
        {
            turnEndQueue.Execute((owner, queue, payload) =>
            {
                Debug.Log("Turn end queue ended");
                ActionQueue.Enqueue(combatCardsControl.EndTurnBalanceDraw());
                ActionQueue.Enqueue(PassTurnControl(callback));
            }, RootModel);
        }

        /// <summary>
        /// Coroutine run from ActionQueue: it ends the controller's turn, invokes the callback and
        /// then yields once.
        /// </summary>
        private IEnumerator PassTurnControl(EndTurnCallback callback)
        {
            _playerPlayerController.TurnEnd();
            callback?.Invoke();
            yield return null;
        }

        public void QueueEnded()
        {
            _playerPlayerController.QueueEnded();
        }

        public void PlayerSelection()
        {
            _playerPlayerController.PlayerSelection();
        }

        public void DeckCardSelection()
        {
            _playerPlayerController.DeckCardSelection();
        }

        public void HandCardSelection()
        {
            _playerPlayerController.HandCardSelection();
        }

        public void PayAP(int points)
        {
            // AP is lowered with no lower bound applied here.
            Model.AP -= points;
        }

        public void GainAP(int points)
        {
            Model.AP += points;
        }

        /// <summary>
        /// Heals only the living and never past MaxHP: HP 7 of 10 healed by 5 gains 3 and shows
        /// "+3"; at full HP the gain is 0 and "+0" is still shown.
        /// </summary>
        public void HealHP(int points)
        {
            if (!Model.Alive)
            {
                return;
            }

            var gain = Math.Min(Model.MaxHP - Model.HP, points);

            Model.HP += gain;

            ObtainView().viewHUD.DisplayNotification("HP--positive", "+" + gain);
        }

        public CombatPlayerView ObtainView()
        {
            return View;
        }

        public void CardManipulationSubscribe(CardManipulationEvent manipulationEvent)
        {
            combatCardsControl.CardManipulationSubscribe(manipulationEvent);
        }

        public void CardManipulationUnsubscribe(CardManipulationEvent manipulationEvent)
        {
            combatCardsControl.CardManipulationUnsubscribe(manipulationEvent);
        }

        /// <summary>
        /// Listeners are attached to the model, the same list Start uses for OnStatsChange.
        /// </summary>
        public void StatsChangeSubscribe(PlayerStatsModel.OnStatsChangeDelegate listener)
        {
            Model.SubscribeStatsChange(listener);
        }

        public void StatsChangeUnsubscribe(PlayerStatsModel.OnStatsChangeDelegate listener)
        {
            Model.UnsubscribeStatsChange(listener);
        }

        #endregion

        #region Animation Signals

        /// <summary>
        /// The animation signal handlers below cast their properties with as and pass them to the
        /// combat director or root control; a properties object of another type arrives as null.
        /// </summary>
        public void OnSignalHit(ScriptableObject properties)
        {
            var hitProperties = properties as HitProperties;
            // The director receives this combatant as the one whose attack animation reached the
            // hit frame.
            RootModel.CombatDirector.AttackHitAnimation(this, hitProperties, null);
        }

        public void OnSignalVFX(ScriptableObject properties)
        {
            var vfxProperties = properties as VFXProperties;
            RootModel.CombatDirector.VFXAnimation(vfxProperties);
        }

        public void OnSignalPayback(ScriptableObject properties)
        {
            var hitProperties = properties as HitProperties;
            // Like OnSignalHit, but hands off to the director's payback animation.
            RootModel.CombatDirector.SignalPaybackAnimation(this, hitProperties, null);
        }

        public void OnSignalMoveToBase(ScriptableObject properties)
        {
            var moveProperties = properties as CharacterMovementProperties;
            RootModel.CombatDirector.MoveToBaseAnimation(moveProperties.duration);
            Debug.Log("Moving to base position");
        }

        public void OnSignalMoveToTarget(ScriptableObject properties)
        {
            var moveProperties = properties as CharacterMovementProperties;
            RootModel.CombatDirector.MoveToTargetAnimation(moveProperties.duration);
            Debug.Log("Moving to attack target position");
        }

        public void OnSignalCameraShake(ScriptableObject properties)
        {
            var shakeProperties = properties as CameraShakeProperties;
            RootControl.CameraShake(shakeProperties.duration,shakeProperties.magnitude);
        }

        public void OnSignalCameraMove(ScriptableObject properties)
        {
            var cameraProperties = properties as CameraMoveProperties;
            RootControl.CameraMovement(cameraProperties.duration, cameraProperties.targetPosition, cameraProperties.targetScale);
        }

        
        public void OnSignalStealth()
        {
            View.viewScene.ToggleStealth(true);
        }

        public void OnSignalSetAttachment(ScriptableObject properties)
        {
            var attachment = properties as AttachmentProperties;
            View.viewScene.SetAttachment(attachment.slotName, attachment.attachmentName);
        }

        public void OnSignalArenaAnimation(ScriptableObject properties)
        {
            var animationProperties = properties as ArenaAnimationProperties;
            // Plays the first arena animation whose name equals the signalled animation id.
            RootModel.arenaAnimations.Find(director => director.name == animationProperties.animationId).Play();
        }

        public void OnSignalKillMe()
        {
            // Hands this combatant to the director's KillMe.
            RootModel.CombatDirector.KillMe(this);
        }

        #endregion

        #region Cluster Event Distribution

        public override string ToString()
        {
            return "Player - " + Model.nickName;
        }

        /// <summary>
        /// TakeHit reads the character definition's character id for damage tracking.
        /// </summary>
        public void SetCharacterDefinition(PlayerCharacterDef definition)
        {
            characterDef = definition;
        }
        #endregion
        
        /// <summary>
        /// Ignored while not interactable; otherwise listeners are told first, then the outline
        /// follows the selection and the view is refreshed.
        /// </summary>
        public void OnSelectionChanged(bool selected, BaseEventData pointerEventData)
        {
            if (!Model.Interactable)
            {
                return;
            }

            OnSelectionChangedEvent?.Invoke(selected, this, pointerEventData);

            var playerScene = ObtainView().viewScene;
            playerScene.ToggleOutline(selected);
            View.UpdateState(Model);
        }

        /// <summary>
        /// Submits are dropped while not interactable, so listeners never see a dead or locked
        /// combatant.
        /// </summary>
        public void OnSubmit(BaseEventData baseEventData)
        {
            if (!Model.Interactable)
            {
                return;
            }

            OnSubmitEvent?.Invoke(this, baseEventData);
        }

        /// <summary>
        /// A dead combatant never becomes interactable, whatever is passed in. Disabling clears the
        /// outline, and enabling while the cursor is already over the avatar selects the HUD object
        /// at once, because OnHoverEnter skipped selection while it was locked.
        /// </summary>
        public void SetSelectable(bool interactable, bool allowTooltips)
        {
            Model.Interactable = interactable && Model.Alive;
            View.selectable.interactable = interactable && Model.Alive;

            View.viewHUD.allowTooltips = allowTooltips;
            if (!Model.Interactable)
            {
                var playerScene = ObtainView().viewScene;
                playerScene.ToggleOutline(false);
            }

            if (Model.Interactable && Model.Hovered)
            {
                RootControl.SetSelected(View.viewHUD.gameObject);
            }
        }

        public void SetSelected(bool selected)
        {
        }

        /// <summary>
        /// Hovered is recorded even while not interactable, so SetSelectable can select the HUD
        /// object when interaction is enabled later.
        /// </summary>
        public void OnHoverEnter()
        {
            Model.Hovered = true;
            View.viewHUD.cursorHover = true;
            if (Model.Interactable)
            {
                RootControl.SetSelected(View.viewHUD.gameObject);
            }
        }

        public void OnHoverExit()
        {
            Model.Hovered = false;
            View.viewHUD.cursorHover = false;
            // Selection is cleared only if this HUD object is the current one, so leaving the
            // avatar does not drop a selection made elsewhere.
            if (EventSystem.current.currentSelectedGameObject == View.viewHUD.gameObject)
            {
                RootControl.SetSelected(null);
            }
        }
    }
}
