/*
 * Plays combat animations through Unity PlayableDirector timelines that are found by name under
 * each player's "Animations" child. Each PlayerAnimationData plays one timeline and, when its
 * director stops, unregisters itself from the CombatDirector and raises its own callback.
 * CombatDirector holds at most one attack in progress at a time. The attacker's timeline, the
 * targets' hit and death reactions and any payback counterattacks each set a completion flag and
 * then call AttackAnimationMoveToNext, which only advances once every flag is set. Shield
 * timelines are counted until all targets finish, and moves toward a target or back to base are
 * queued as per-frame interpolation coroutines. AttackAnimation must start an attack before the
 * payback and move calls, since those read the current attack without a null check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using AlvoNia.ScriptableObjects.Animations;
using CALRIVAN.Effects.Combat;
using CALRIVAN.Queue.CardItems.Combat.Basic;
using UnityEngine;
using UnityEngine.Playables;
using AvatarSceneView = Agents.HeistEvents.Combat.Players.Avatars.Instance.AvatarSceneView;
using DamageModifier = Agents.Common.Cards.CardInstance.CardInstanceStats.DamageModifier;
using CombatPlayersModifier = Agents.Common.Cards.CardInstance.CardInstanceStats.CombatPlayersModifier;
using AnimationCallback = System.Action;

namespace Agents.HeistEvents.Combat
{
    /// <summary>
    /// Receives the finished playback instance, so handlers can reach its player and timeline name.
    /// </summary>
    public delegate void PlayerAnimationCallback(PlayerAnimationData animationData);

    /// <summary>
    /// A single playback of one named timeline on one player, reporting completion once that
    /// timeline's director stops.
    /// </summary>
    public class PlayerAnimationData
    {
        public event PlayerAnimationCallback AnimationCallbackEvent;

        /// <summary>
        /// Name of a child under the player's "Animations" transform, such as "Hit--Light", "Death"
        /// or one entry of a VFX list.
        /// </summary>
        public string timeline;
        public CombatPlayerControl player;
        /// <summary>
        /// Stays null until TriggerAnimation looks the director up.
        /// </summary>
        public PlayableDirector director;
        
        // Holds reference until removing from the director queue
        private CombatDirector _combatDirector;

        /// <summary>
        /// Raises AnimationCallbackEvent with this instance; when there are no subscribers nothing
        /// happens.
        /// </summary>
        public void TriggerCallback()
        {
            AnimationCallbackEvent?.Invoke(this);
        }

        public void TriggerAnimation(CombatDirector combatDirector)
        {
            // Kept so that Callback can remove this instance from the same CombatDirector that
            // started it.
            _combatDirector = combatDirector;
            director = GetAnimationDirector(player, timeline);
            Debug.Log("Triggering animation " + timeline);
            
            // Clears the skeleton's loop flag before the timeline plays.
            player.View.viewScene.skeleton.loop = false;
            // Subscribed before Play, so the stop that ends this playback reaches Callback.
            director.stopped += Callback;
            director.Play();
        }

        /// <summary>
        /// The director belongs to the player's child object and is reused by later playbacks of
        /// the same timeline. Unsubscribing first keeps a replay from calling this finished
        /// instance back again. The instance is then dropped from the director list before its
        /// handlers run.
        /// </summary>
        private void Callback(PlayableDirector director)
        {
            director.stopped -= Callback;
            _combatDirector.RemoveAnimation(this);
            TriggerCallback();
        }

        /// <summary>
        /// Looks up "Animations/&lt;name&gt;" relative to the player's transform and returns null
        /// when no such child exists.
        /// </summary>
        private PlayableDirector GetAnimationDirector(CombatPlayerControl player, string name)
        {
            var animation = player.transform.Find("Animations/" + name);
            return animation == null ? null : animation.GetComponent<PlayableDirector>();
        }
    }

    /// <summary>
    /// Base type for multi-step animations that report completion to their owner through Callback.
    /// </summary>
    public class DirectorAnimation
    {
        public event AnimationCallback Callback;

        public void TriggerCallback()
        {
            Callback?.Invoke();
        }
    }

    /// <summary>
    /// One player hit by an attack. Each flag stays false while its animation is pending.
    /// AttackAnimationMoveToNext needs all three flags to be true on every target before it moves
    /// on.
    /// </summary>
    public class AttackTarget
    {
        public CombatPlayerControl targetPlayerControl;

        public bool hitFinished;
        public bool deathFinished;
        public bool paybackHitFinished;
        
        public CombatPlayerStats Model()
        {
            return targetPlayerControl.Model;
        }

        public CombatPlayerView View()
        {
            return targetPlayerControl.View;
        }
    }

    /// <summary>
    /// Holds the state of one attack: who attacks, with which card and damage item, against which
    /// targets, and progress flags for the attacker and any payback.
    /// </summary>
    public class AttackAnimation : DirectorAnimation
    {
        public CombatPlayerControl attacker;
        public CardInstanceControl card;
        /// <summary>
        /// Used only in sequential mode to pick the one target that is hit. AttackAnimationPlay
        /// treats an index at or past targets.Count as done; for example, 2 targets with index 2
        /// finishes the attack.
        /// </summary>
        public int attackTargetIndex;
        public List<AttackTarget> targets;
        public List<DamageModifier> damageModifiers;
        public DamageItem damageItem;
        /// <summary>
        /// True hits only targets[attackTargetIndex]; false hits every target at the same time.
        /// </summary>
        public bool sequential;
        /// <summary>
        /// Set by AttackAnimationMoveToNext once all hits and paybacks are over, so the next
        /// AttackAnimationPlay takes its finishing branch.
        /// </summary>
        public bool completed;
        
        /// <summary>
        /// Targets queued to counterattack, which play one at a time from index 0. currentPaybacker
        /// is the one whose Payback timeline is running, and it is also the character that the move
        /// methods move.
        /// </summary>
        public List<AttackTarget> paybackers;
        public AttackTarget currentPaybacker;

        public bool currentAttackAnimationFinished;
        public bool attackerDeathFinished;
        public bool currentPaybackerFinished;
        
        /// <summary>
        /// Kept so that a self-hit that kills the attacker can stop the attacker's timeline early.
        /// </summary>
        public PlayerAnimationData currentAttackAnimation;
        
        /// <summary>
        /// Dumps the damage item settings and the flags of the attack and of each target. Debug.Log
        /// prints it when the attack advances.
        /// </summary>
        public override string ToString()
        {
            var data = "AttackAnimation Data\n" +
                       $" timeline {damageItem.AnimationTimeline()} | attacker {attacker.name} |" +
                       $" attackTargetIndex {attackTargetIndex} |" +
                       $" damageHp {damageItem.DamageHp()} |" +
                       $" ignoreShield {damageItem.IgnoreShield()} |" +
                       $" ignoreStealth {damageItem.IgnoreStealth()} |" +
                       $" ignorePayback {damageItem.IgnorePayback()} |" +
                       $" keepStealth {damageItem.AttackerKeepStealth()} |" +
                       $" sequential {sequential} |" +
                       $" sequential {damageItem.GiveStun()} |" +
                       $" currentAttackAnimationFinished {currentAttackAnimationFinished} |" +
                       $" attackerDeathFinished {attackerDeathFinished} + \n";

            foreach (var target in targets)
            {
                data += "AttackAnimation Target " + target.targetPlayerControl.name + " |" +
                        $" hitFinished {target.hitFinished} |" +
                        $" deathFinished {target.deathFinished} + \n";
            }

            data += "------------------------------------------\n";

            return data;
        }
    }

    /// <summary>
    /// targetCount counts the shield timelines that have finished. It is only incremented, and
    /// Callback fires when it equals targets.Count.
    /// </summary>
    public class ShieldAnimation : DirectorAnimation
    {
        public int targetCount;
        public string timeline;
        public List<CombatPlayerControl> targets;
    }

    public class CombatDirector
    {
        /// <summary>
        /// Every playback started through TriggerAnimation; each entry is removed when its director
        /// stops.
        /// </summary>
        private List<PlayerAnimationData> _animations = new List<PlayerAnimationData>();

        private CombatState _combatState;

        /// <summary>
        /// The single attack in progress, or null when there is none. Hit and VFX calls with no
        /// attack fall back to the last targeted player.
        /// </summary>
        private AttackAnimation _attackData;
        private ShieldAnimation _shieldData;

        /// <summary>
        /// Parent of scene-wide timelines such as "PlayerDamage".
        /// </summary>
        private Transform _combatAnimations;

        public CombatDirector(CombatState combatState, Transform combatAnimations)
        {
            _combatState = combatState;
            _combatAnimations = combatAnimations;
        }

        /// <summary>
        /// Replaces any current attack with the given one and starts it right away.
        /// </summary>
        public void AttackAnimation(AttackAnimation attackAnimationData)
        {
            _attackData = attackAnimationData;
            AttackAnimationPlay();
        }

        /// <summary>
        /// Chooses one of three outcomes: a dead attacker ends the attack, a completed or exhausted
        /// attack returns the attacker to idle and ends, and otherwise the attacker's timeline
        /// plays. _attackData is copied first and cleared before the callback fires. This way a
        /// callback that starts a new attack is not wiped out afterwards.
        /// </summary>
        private void AttackAnimationPlay()
        {
            var animationCallback = _attackData;
            // A dead attacker ends the attack without being set back to idle.
            if (!_attackData.attacker.Model.Alive)
            {
                Debug.Log("Attack animation " + _attackData.damageItem.AnimationTimeline() + " play / player dead");
                _attackData = null;
                animationCallback.TriggerCallback();
            }
            else if (_attackData.completed || _attackData.attackTargetIndex >= _attackData.targets.Count)
            {
                Debug.Log("Attack animation " + _attackData.damageItem.AnimationTimeline() + " play / player to idle");
                _attackData.attacker.View.viewScene.SetIdleAnimation();
                _attackData = null;
                animationCallback.TriggerCallback();
            }
            else
            {
                Debug.Log("Attack animation " + _attackData.damageItem.AnimationTimeline() + " play / next target");

                // Reset so that MoveToNext waits until this new attacker timeline has ended.
                _attackData.currentAttackAnimationFinished = false;

                var animationData = new PlayerAnimationData
                {
                    player = _attackData.attacker,
                    timeline = _attackData.damageItem.AnimationTimeline()
                };
                animationData.AnimationCallbackEvent += AttackAnimationCallback;

                _attackData.currentAttackAnimation = animationData;
                TriggerAnimation(animationData);
            }
        }

        /// <summary>
        /// Runs when the attacker's timeline stops, whether it ends on its own or is stopped by a
        /// self-kill. It sets idle, marks the attack timeline finished and tries to advance.
        /// </summary>
        private void AttackAnimationCallback(PlayerAnimationData director)
        {
            lock (_attackData)
            {
                _attackData.attacker.View.viewScene.SetIdleAnimation();
                _attackData.currentAttackAnimationFinished = true;
                AttackAnimationMoveToNext();
            }
        }

        /// <summary>
        /// The single gate that every completion handler calls. It does nothing until all target
        /// flags, the attack timeline, the attacker's death and the current payback are finished.
        /// It then retires the finished paybacker and starts the next one, or marks the attack
        /// completed. Example: two targets both queue a payback, giving [A, B]. A plays, then its
        /// hit on the attacker finishes, then A is removed and B starts. After B the list is empty
        /// and the attack completes.
        /// </summary>
        private void AttackAnimationMoveToNext()
        {
            if (_attackData.targets.All(target => target.hitFinished && target.deathFinished && target.paybackHitFinished)
                && _attackData.currentAttackAnimationFinished && _attackData.attackerDeathFinished && _attackData.currentPaybackerFinished)
            {
                Debug.Log("attack data:");
                Debug.Log(_attackData);
                
                // A paybacker is removed only after both its Payback timeline and its hit on the
                // attacker have finished.
                if (_attackData.currentPaybacker != null && (_attackData.currentPaybackerFinished && _attackData.currentPaybacker.paybackHitFinished))
                {
                    _attackData.paybackers.Remove(_attackData.currentPaybacker);
                    _attackData.currentPaybacker = null;
                }

                if (!_attackData.attacker.Model.Alive)
                {
                    // A dead attacker can't be paid back, so any remaining paybacks are dropped.
                    _attackData.paybackers.Clear();
                }

                if (_attackData.paybackers.Count > 0)
                {
                    Debug.Log("Start Payback");

                    AttackTarget paybacker = _attackData.paybackers[0];

                    // Both flags are cleared, and because the paybacker is also in targets, the
                    // gate stays closed until its Payback timeline and its hit both report back.
                    _attackData.currentPaybackerFinished = false;
                    _attackData.currentPaybacker = paybacker;
                    paybacker.paybackHitFinished = false;
                    
                    AttackPaybackAnimation(paybacker);
                }
                else
                {
                    Debug.Log("Attack Completed");
                    _attackData.completed = true;
                    // With completed now true, this call takes the finishing branch of
                    // AttackAnimationPlay.
                    AttackAnimationPlay();
                }
            }
        }

        /// <summary>
        /// Plays the hit reactions of the current attack. With no attack in progress, it plays a
        /// plain "Hit" on the first player of the last CombatPlayersModifier in the queue handler's
        /// card modifiers, together with its VFX, and then returns.
        /// </summary>
        public void AttackHitAnimation(CombatPlayerControl originator, HitProperties hitProperties, AnimationCallback hitCallback)
        {
            if (_attackData == null)
            {
                var animation = "Hit";
                var attacker = _combatState.QueueHandler().CardModifiers<CombatPlayersModifier>().Last().players[0];
                var animationData = new PlayerAnimationData
                {
                    player = attacker,
                    timeline = animation
                };
                animationData.AnimationCallbackEvent += animationData =>
                {
                    animationData.player.View.viewScene.SetIdleAnimation();
                    hitCallback?.Invoke();
                };
                
                // The shield state is read before the timeline starts, so it decides the VFX
                // offset for this hit.
                var shield = attacker.Model.Shield > 0 && !hitProperties.ignoreShield;
                TriggerAnimation(animationData);
                PlayHitVFX(attacker, hitProperties.vfx, shield);
                return;
            }

            lock (_attackData)
            {
                var attacker = _attackData.attacker;

                // Sequential attacks hit only the current target; otherwise every target reacts at
                // once, each with its own callback.
                if (_attackData.sequential)
                {
                    var target = _attackData.targets[_attackData.attackTargetIndex];
                    TriggerHitAnimation(attacker, target, hitProperties, hitCallback);
                }
                else
                {
                    foreach (var target in _attackData.targets)
                    {
                        TriggerHitAnimation(attacker, target, hitProperties, hitCallback);
                    }
                }
            }
        }

        /// <summary>
        /// Plays only the VFX timelines, choosing targets the same way as AttackHitAnimation. VFX
        /// are shifted to the shield offset when the target has shield and the properties don't
        /// ignore it.
        /// </summary>
        public void VFXAnimation(VFXProperties properties)
        {
            if (_attackData == null)
            {
                var target = _combatState.QueueHandler().CardModifiers<CombatPlayersModifier>().Last().players[0];
                var hasShield = target.Model.Shield > 0;
                
                PlayHitVFX(target, properties.vfx, hasShield && !properties.ignoreShield);
                return;
            }
            
            if (_attackData.sequential)
            {
                var target = _attackData.targets[_attackData.attackTargetIndex].targetPlayerControl;
                var hasShield = target.Model.Shield > 0;
                
                PlayHitVFX(target, properties.vfx, hasShield && !properties.ignoreShield);
            }
            else
            {
                foreach (var attackTarget in _attackData.targets)
                {
                    var target = attackTarget.targetPlayerControl;
                    var hasShield = target.Model.Shield > 0;
                    
                    PlayHitVFX(target, properties.vfx, hasShield && !properties.ignoreShield);
                }
            }
        }
        
        /// <summary>
        /// Applies one hit and plays the target's reaction. Stun, stealth and payback are read
        /// before damage: stealth counts unless the damage item ignores it, and payback counts only
        /// with points above zero and when not ignored. A stealthed target is missed, loses its
        /// stun and takes no damage. Otherwise the card computes damage with the modifiers, TakeHit
        /// applies it, and the before and after values decide hpLost, shield and shieldDestroyed.
        /// </summary>
        private void TriggerHitAnimation(CombatPlayerControl attacker, AttackTarget target, HitProperties hitProperties,
            AnimationCallback hitCallback)
        {
            var targetStunEffect = target.targetPlayerControl.Model.CurrentEffect<StunDefinition>();
            var stealth = target.targetPlayerControl.Model.CurrentEffect<StealthDefinition>() != null
                          && !_attackData.damageItem.IgnoreStealth();
            var payback = target.targetPlayerControl.Model.CurrentEffect<PaybackDefinition>();
            var targetPlayerPayback = payback != null && payback.points > 0 && !_attackData.damageItem.IgnorePayback();
            
            var targetControl = target.targetPlayerControl;

            var hpLost = false;
            var shield = false;
            var shieldDestroyed = false;

            // Attacking removes the attacker's own stealth unless the damage item keeps it.
            if (!_attackData.damageItem.AttackerKeepStealth())
            {
                var attackerStealth = attacker.Model.CurrentEffect<StealthDefinition>();
                attackerStealth?.Remove();
            }
            
            if (stealth)
            {
                targetStunEffect?.Remove();
                targetControl.ObtainView().viewHUD.DisplayNotification("Miss");
            }
            else
            {
                var hp = targetControl.Model.HP;
                var shieldModel = targetControl.Model.Shield;
                var damage = _attackData.card.CalculateHitDamage(_attackData.damageItem, _attackData.attacker,
                    targetControl, _attackData.damageModifiers);

                targetControl.TakeHit(attacker, damage, _attackData.damageItem.IgnoreShield(),
                    _attackData.damageItem.IgnoreStealth(), false, _attackData.damageItem.GiveStun(),
                    false, _attackData.damageItem.AttackerKeepStealth(), true);

                // hpLost compares HP before and after; for example, 10 before and 10 after gives
                // false, so a "Hit--Light" reaction is chosen.
                hpLost = hp > targetControl.Model.HP;
                shield = !_attackData.damageItem.IgnoreShield() && (shieldModel > 0);
                // shield only means the target had shield before the hit and it wasn't ignored;
                // destroyed means that shield is now 0.
                shieldDestroyed = shield && targetControl.Model.Shield == 0;
            }
            
            // A killed target skips the hit reaction. Its hit counts as done at once, and its
            // death is tracked by DeathAnimation instead.
            if (!target.targetPlayerControl.Model.Alive)
            {
                target.hitFinished = true;

                // keep the attacker alive to be completed last, other animations can't complete if they are not on pause
                if (target.targetPlayerControl == attacker)
                {
                    _attackData.attackerDeathFinished = false;
                    // Stopping the director raises its stopped event, so AttackAnimationCallback
                    // marks the attack timeline finished while the death plays.
                    _attackData.currentAttackAnimation.director.Stop();
                }
                else
                {
                    // Stays false until DeathAnimation's callback finds this target and sets it.
                    target.deathFinished = false;
                }
                
                DeathAnimation(target.targetPlayerControl, target.targetPlayerControl.HideAvatarAfterDeath);
                
                hitCallback?.Invoke();
                
                PlayShieldAnimation(target.targetPlayerControl, shield, shieldDestroyed);
                PlayHitVFX(target.targetPlayerControl, hitProperties.vfx, shield);

                return;
            }

            // "Hit--Stealth" marks a miss, "Hit--Light" a hit that left HP unchanged, and plain
            // "Hit" one that lowered HP.
            var animation = "Hit";
            if (stealth)
            {
                animation += "--Stealth";
            }
            else if (!hpLost)
            {
                animation += "--Light";
            }

            var animationData = new PlayerAnimationData
            {
                player = target.targetPlayerControl,
                timeline = animation
            };
            // targetStunEffect is the target's stun from before the hit. Payback is queued only
            // when the target had payback, had no stun before and has none now, so a stun given by
            // this hit also blocks it. The paybacker is added before hitFinished is set and
            // MoveToNext runs, so the gate sees the full list.
            animationData.AnimationCallbackEvent += animationData =>
            {
                lock (_attackData)
                {
                    var atackerHadStun = targetStunEffect != null;
                    var targetHasStun = target.targetPlayerControl.Model.CurrentEffect<StunDefinition>() != null;
                    
                    if (targetPlayerPayback && !atackerHadStun && !targetHasStun)
                    {
                        _attackData.paybackers.Add(target);
                    }
                         
                    animationData.player.View.viewScene.SetIdleAnimation();
                    hitCallback?.Invoke();
                    target.hitFinished = true;

                    AttackAnimationMoveToNext();
                }
            };
            TriggerAnimation(animationData);
            PlayShieldAnimation(target.targetPlayerControl, shield, shieldDestroyed);
            PlayHitVFX(target.targetPlayerControl, hitProperties.vfx, shield);
        }

        /// <summary>
        /// Plays the "Payback" timeline on the counterattacking target. The damage itself is
        /// applied by SignalPaybackAnimation. When the timeline ends, currentPaybackerFinished is
        /// set and the gate is checked again.
        /// </summary>
        public void AttackPaybackAnimation(AttackTarget paybacker)
        {
            lock (_attackData)
            {
                _attackData.currentPaybacker = paybacker;

                var animationData = new PlayerAnimationData
                {
                    player = paybacker.targetPlayerControl,
                    timeline = "Payback"
                };
                animationData.AnimationCallbackEvent += animationData =>
                {
                    lock (_attackData)
                    {
                        paybacker.targetPlayerControl.ObtainView().viewScene.SetIdleAnimation();

                        _attackData.currentPaybackerFinished = true;
                    }

                    AttackAnimationMoveToNext();
                };
                TriggerAnimation(animationData);
            }
        }

        /// <summary>
        /// Applies payback damage from originator to the current attacker, using the points of
        /// originator's payback effect, or 0 when it has none, and keeping any stun. The originator
        /// loses its stealth. If the attacker dies, the death callback marks the payback hit done
        /// and hides the avatar; otherwise a "Hit" or "Hit--Light" reaction does so when it ends.
        /// </summary>
        public void SignalPaybackAnimation(CombatPlayerControl originator, HitProperties hitProperties,
            AnimationCallback hitCallback)
        {
            lock (_attackData)
            {
                var attacker = originator;
                var targetPlayer = _attackData.attacker;
                var paybackEffect = attacker.Model.CurrentEffect<PaybackDefinition>();
                var hp = targetPlayer.Model.HP;
                var shield = targetPlayer.Model.Shield;

                targetPlayer.TakeHit(null, paybackEffect != null ? paybackEffect.points : 0, keepStun: true);

                var isShield = (shield > 0);
                // True only when shield dropped and is now 0; for example, 4 to 0 gives true,
                // while 0 to 0 gives false because nothing dropped.
                var shieldDestroyed = (shield - targetPlayer.Model.Shield > 0) && targetPlayer.Model.Shield == 0;
                var hpLost = hp - (targetPlayer.Model.HP) > 0;
                
                var attackerStealth = attacker.Model.CurrentEffect<StealthDefinition>();
                attackerStealth?.Remove();

                if (!targetPlayer.Model.Alive)
                {
                    DeathAnimation(targetPlayer, () =>
                    {
                        _attackData.currentPaybacker.paybackHitFinished = true;
                        targetPlayer.HideAvatarAfterDeath();
                        AttackAnimationMoveToNext();
                    });
                            
                    hitCallback?.Invoke();
                    
                    PlayShieldAnimation(targetPlayer, isShield, shieldDestroyed);
                    PlayHitVFX(targetPlayer, hitProperties.vfx, isShield);
                            
                    return;
                }

                var animation = "Hit";
                if (!hpLost)
                {
                    animation += "--Light";
                }
                
                var animationData = new PlayerAnimationData
                {
                    player = targetPlayer,
                    timeline = animation
                };
                animationData.AnimationCallbackEvent += animationData =>
                {
                    lock (_attackData)
                    {
                        _attackData.currentPaybacker.paybackHitFinished = true;

                        hitCallback?.Invoke();
                        AttackAnimationMoveToNext();
                    }
                };
                TriggerAnimation(animationData);
                        
                PlayShieldAnimation(targetPlayer, isShield, shieldDestroyed);
                PlayHitVFX(targetPlayer, hitProperties.vfx, isShield);
            }
        }
        
        /// <summary>
        /// Moves the attacker toward the current target, or the active paybacker toward the
        /// attacker. The offset between the two "Target" child anchors is added to the mover's
        /// position so its anchor lands on the target's anchor. Example: position (0,0), own anchor
        /// (1,2) and target anchor (5,2) give the point (4,0). The target's initial render order
        /// plus 5 draws the mover in front, and the motion is queued on the mover's ActionQueue.
        /// </summary>
        public void MoveToTargetAnimation(float duration)
        {
            CombatPlayerControl originCharacter;
            CombatPlayerControl targetCharacter;
            
            if (_attackData.currentPaybacker == null)
            {
                originCharacter = _attackData.attacker;
                targetCharacter = _attackData.targets[_attackData.attackTargetIndex].targetPlayerControl;
            }
            else
            {
                originCharacter = _attackData.currentPaybacker.targetPlayerControl;
                targetCharacter = _attackData.attacker;
            }
            
            var character = originCharacter.ObtainView().viewScene;
            var targetView = targetCharacter.ObtainView().viewScene;

            var originPoint = character.transform.position;
            var startCharacterPoint = character.transform.Find("Target").transform.position;
            var targetPositionOffset = targetView.transform.Find("Target").transform.position - startCharacterPoint;
            var targetPoint = originPoint + targetPositionOffset;
            var charScale = character.transform.localScale;
            var targetScale = targetCharacter.ObtainView().viewScene.transform.localScale;
            var initRenderOrder = (targetCharacter.ObtainView().initRenderOrder + 5);
            
            originCharacter.ActionQueue.Enqueue(MoveAnimationCoroutine(originCharacter, originPoint,
                targetPoint, charScale, targetScale, initRenderOrder, duration));
        }
        
        /// <summary>
        /// Returns the attacker, or the active paybacker, to its recorded initial position, scale
        /// and render order through its ActionQueue.
        /// </summary>
        public void MoveToBaseAnimation(float duration)
        {
            CombatPlayerControl originCharacter;
            
            if (_attackData.currentPaybacker == null)
            {
                originCharacter = _attackData.attacker;
            }
            else
            {
                originCharacter = _attackData.currentPaybacker.targetPlayerControl;
            }

            var characterView = originCharacter.ObtainView();
            var character = characterView.viewScene.transform;

            var targetPoint = characterView.initPosition.scenePosition;
            var targetScale = characterView.initPosition.scale;
            var originPoint = character.position;
            var originScale = character.localScale;
            var targetRenderOrder = characterView.initRenderOrder;
            
            originCharacter.ActionQueue.Enqueue(MoveAnimationCoroutine(originCharacter, originPoint, targetPoint,
                originScale, targetScale, targetRenderOrder, duration));
        }

        /// <summary>
        /// Interpolates position and scale linearly by timer/duration once per frame. The sorting
        /// order switches once, on the first frame at or past half the duration. The loop ends
        /// after timer passes duration without applying ratio 1, so the final values are set
        /// exactly afterwards. Example: duration 0.4 switches the order on the first frame with
        /// timer at least 0.2.
        /// </summary>
        private IEnumerator MoveAnimationCoroutine(CombatPlayerControl character, Vector3 originPoint, Vector3 targetPoint,
            Vector3 originScale, Vector3 targetScale, int targetRenderOrder, float duration)
        {
            var viewScene = character.ObtainView().viewScene;
            var transform = viewScene.transform;
            var scaleVector = targetScale - originScale;
            
            var renderOrderSwitched = false;
            var renderOrderSwitchTime = duration / 2;

            var timer = 0f;
            while (timer <= duration)
            {
                var ratio = timer / duration;
                var inverseRatio = 1 - ratio;

                var position = originPoint * inverseRatio + targetPoint * ratio;

                transform.position = position;
                transform.localScale = scaleVector * ratio + originScale;

                if (!renderOrderSwitched && timer >= renderOrderSwitchTime)
                {
                    viewScene.SetSortingOrder(targetRenderOrder);
                    renderOrderSwitched = true;
                }

                yield return null;
                timer += Time.deltaTime;
            }

            transform.position = targetPoint;
            transform.localScale = targetScale;
        }

        /// <summary>
        /// Plays the shield timeline on every target and replaces any earlier shield data. The
        /// callback fires once all of them have finished, or at once when the list is empty.
        /// </summary>
        public void ShieldAnimation(ShieldAnimation animationData)
        {
            _shieldData = animationData;
            
            foreach (var target in animationData.targets)
            {
                var shieldAnimationData = new PlayerAnimationData {
                    player = target,
                    timeline = _shieldData.timeline
                };
                shieldAnimationData.AnimationCallbackEvent += ShieldAnimationCallback;
                TriggerAnimation(shieldAnimationData);
            }

            if (animationData.targets.Count == 0)
            {
                _shieldData.TriggerCallback();
            }
        }

        /// <summary>
        /// Counts finished shield timelines, returns the player to idle, and fires the shared
        /// callback on the last one.
        /// </summary>
        private void ShieldAnimationCallback(PlayerAnimationData playerAnimationData)
        {
            _shieldData.targetCount++;
            playerAnimationData.player.View.viewScene.SetIdleAnimation();

            if (_shieldData.targets.Count == _shieldData.targetCount)
            {
                _shieldData.TriggerCallback();
            }
        }
        
        /// <summary>
        /// Plays "Death" on the player. When it ends, the caller's callback runs first. Then, if an
        /// attack is in progress, either the attacker's death or the matching target's death is
        /// marked finished and the gate is checked.
        /// </summary>
        public void DeathAnimation(CombatPlayerControl combatPlayerControl, AnimationCallback deathCallback)
        {
            Debug.Log($"Death animation / {combatPlayerControl}");

            var animationData = new PlayerAnimationData
            {
                timeline = "Death",
                player = combatPlayerControl
            };
            animationData.AnimationCallbackEvent += deadPlayerAnimationData =>
            {
                deathCallback?.Invoke();
                
                if (_attackData != null)
                {
                    lock (_attackData)
                    {
                        if (_attackData.attacker == combatPlayerControl)
                        {
                            _attackData.attackerDeathFinished = true;
                        }
                        else
                        {
                            var target = _attackData.targets.Find(target => target.targetPlayerControl == combatPlayerControl);
                            target.deathFinished = true;
                        }
                        
                        AttackAnimationMoveToNext();
                    }
                }
            };
            TriggerAnimation(animationData);
        }

        /// <summary>
        /// Registers the instance before starting it; the instance removes itself when its director
        /// stops.
        /// </summary>
        public void TriggerAnimation(PlayerAnimationData instance)
        {
            _animations.Add(instance);
            instance.TriggerAnimation(this);
        }

        public void RemoveAnimation(PlayerAnimationData instance)
        {
            _animations.Remove(instance);
        }

        /// <summary>
        /// Plays the scene-wide "PlayerDamage" timeline without any completion tracking.
        /// </summary>
        public void PlayerDamageAnimation()
        {
            var director = _combatAnimations.Find("PlayerDamage").GetComponent<PlayableDirector>();
            director.Play();
        }

        /// <summary>
        /// vfx is a ";"-separated list of timeline names, each played on the target; "A;B" plays
        /// two timelines. First, every offsetable VFX group is moved to the shield offset position
        /// when shield is true, and to zero otherwise.
        /// </summary>
        private void PlayHitVFX(CombatPlayerControl target, string vfx, bool shield)
        {
            if (vfx == null || vfx.Length == 0)
            {
                return;
            }

            var vfxList = vfx.Split(";");

            if (vfxList.Length != 0)
            {
                var offseted = shield ? target.ObtainView().viewScene.VFXShieldOffset.localPosition : Vector3.zero;
                foreach (var transform in target.ObtainView().viewScene.VFXGroupsOffsetable)
                {
                    transform.localPosition = offseted;
                }
            }

            foreach (var item in vfxList)
            {
                var animationData = new PlayerAnimationData
                {
                    player = target,
                    timeline = item
                };
                TriggerAnimation(animationData);
            }
        }

        /// <summary>
        /// Plays "Shield", or "Shield--Destroyed" when the hit emptied the shield. Nothing plays
        /// when showShield is false.
        /// </summary>
        private void PlayShieldAnimation(CombatPlayerControl target, bool showShield, bool shieldDestroyed)
        {
            if (!showShield)
            {
                return;
            }

            var animationData = new PlayerAnimationData
            {
                player = target,
                timeline = "Shield"
            };

            if (shieldDestroyed)
            {
                animationData.timeline += "--Destroyed";
            }

            TriggerAnimation(animationData);
        }

        /// <summary>
        /// Marks the player dead and hides its avatar at once, with no death animation and no
        /// change to attack flags.
        /// </summary>
        public void KillMe(CombatPlayerControl combatPlayerControl)
        {
            combatPlayerControl.Model.SetAsDead();
            combatPlayerControl.HideAvatarAfterDeath();
        }
    }
}
