/*
 * Drives one card instance: it forwards selection and submit input from its view to subscribed
 * listeners, keeps the interactable and activation flags in step between stats and view, and
 * recomputes modifiers by walking the card's Queue child. It also runs the card's animations:
 * AnimationStart registers a CardAnimation, Update advances all of them each frame, and each view
 * property is moved to the target of the most recently started animation that drives it before
 * finished animations are removed and their callbacks run. Awake must run before UpdateModifiers,
 * because it creates the queue walker and the update queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using FMODUnity;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Queue;
using CALRIVAN.Queue.CardItems.Combat.Basic;
using CALRIVAN.Queue.CardItems.Combat.Targeting;
using AlvoNia;
using AlvoNia.Agents.Common.Cards;
using AlvoNia.Logic.AI;
using JetBrains.Annotations;
using Logic.Turn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.Common.Cards.CardInstance
{
  public class CardInstanceControl : Control<CardInstanceStats, CardInstanceView>,
    IPointerEnterHandler, IPointerExitHandler
  {
    public delegate void CardClicked(CardInstanceControl selection, BaseEventData pointerEventData);

    public delegate void CardSelectionChange(bool selected, CardInstanceControl selection, BaseEventData pointerEventData);

    public delegate void UpdateModifiersDelegate(CardsBaseState baseState);

    public static readonly string UpdateModifiersAdrenalineSurgeId = "adrenaline_surge";
    public static readonly int UpdateModifiersAdrenalineSurgePriority = 0;

    public static readonly string UpdateModifiersHandCannonId = "hand_cannon";
    public static readonly int UpdateModifiersHandCannonPriority = 10;

    public static readonly string UpdateModifiersGaussGunId = "gauss_gun";
    public static readonly int UpdateModifiersGaussGunPriority = 11;
    
    public static readonly string UpdateModifiersBurnId = "burn";
    public static readonly int UpdateModifiersBurnPriority = 12;

    public string cardId;
    /// <summary>
    /// Definition this card was made from; CleanCopy instantiates it, or this card itself when it
    /// is null.
    /// </summary>
    public CardInstanceControl prefab;

    // Esta instância da carta deve ter um método que inscreva um callback no evento abaixo.
    public CardClicked OnSubmitEvent;
    public CardSelectionChange OnSelectionChangedEvent;
    
    [CanBeNull] public StudioEventEmitter clickEmitter;
    [CanBeNull] public StudioEventEmitter clickDisabledEmitter;
    [CanBeNull] public StudioEventEmitter hoverEmitter;
    [CanBeNull] public StudioEventEmitter hoverDisabledEmitter;

    /// <summary>
    /// Created in Awake with this card and walked against a base state in UpdateModifiers.
    /// </summary>
    private QueueWalker _queueWalker;

    public UpdateQueue<CardInstanceControl, object> updateModifiersQueue;

    public IntentControl intentPrefab;
    public AICardControl AICardControl;

    public EquipmentItem equipmentItem;
    public float AnimationAttachingDuration = .33f;

    public bool MouseFollowMode;
    private Vector2 _lastMousePosition;


    private Vector3 _activationTarget;
    private Animation.Callback _activationCallback;
    
    /// <summary>
    /// Per-frame states returned by the running animations, rebuilt on every AnimationsUpdate.
    /// </summary>
    private List<CardAnimationState> _animationStates;
    /// <summary>
    /// Each state minus a snapshot of the view, in the same order as _animations; AnimateProperty
    /// reads these.
    /// </summary>
    private List<CardAnimationState> _animationDiffs = new List<CardAnimationState>();
    /// <summary>
    /// Running animations, oldest first; AnimationStart appends and AnimationsUpdate removes the
    /// finished ones.
    /// </summary>
    private List<CardAnimation> _animations = new List<CardAnimation>();

    /// <summary>
    /// Runs the base Awake first, then builds the walker and the queue named after this object, and
    /// points the view's canvas at the main camera.
    /// </summary>
    void Awake()
    {
      base.Awake();

      _queueWalker = new QueueWalker(this);
      updateModifiersQueue = new UpdateQueue<CardInstanceControl, object>("Update Modifiers Queue for " + name, this);
      View.canvas.worldCamera = MainControl.mainCamera;
    }

    public void SetOwner(ICardsPlayerControl owner)
    {
      Model.owner = owner;
    }

    void Start()
    {
      View.name = "View (" + name + ")";
    }

    /// <summary>
    /// Only player cards react. Selecting needs the card to be interactable, but deselecting always
    /// goes through, so a card made non-interactable while selected can still be released.
    /// </summary>
    public void OnSelectionChanged(bool selected, BaseEventData pointerEventData)
    {
      if (!Model.playersCard)
        return;

      if (selected && !Model.interactable)
        return;

      OnSelectionChangedEvent?.Invoke(selected, this, pointerEventData);

      View.UpdateView();
    }

    /// <summary>
    /// Listeners run first; Reset on the event data comes only after every listener has handled it.
    /// </summary>
    public void OnSubmit(BaseEventData baseEventData)
    {
      if (!Model.interactable)
        return;

      OnSubmitEvent?.Invoke(this, baseEventData);

      baseEventData.Reset();
    }

    /// <summary>
    /// Disabling the view's GraphicRaycaster along with the selectable stops pointer raycasts
    /// hitting the view's graphics; the view must carry a GraphicRaycaster or this throws.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
      Model.interactable = interactable;

      View.selectable.interactable = interactable;

      var graphicRaycaster = View.GetComponent<GraphicRaycaster>();
      graphicRaycaster.enabled = interactable;

      View.dockFill.gameObject.SetActive(interactable);
    }

    /// <summary>
    /// The card is activable only when both the user flag and the argument allow it; with
    /// userActivable false the argument has no effect.
    /// </summary>
    public void SetActivable(bool activable)
    {
      Model.activable = Model.userActivable && activable;

      View.UpdateView();
    }

    public void EvtSetActivated(bool activated)
    {
      Model.activated = activated;

      View.UpdateView();
    }

    public CardInstanceStats ObtainStats()
    {
      return Model;
    }

    /// <summary>
    /// Appends under a lock; from the second concurrent animation on, the older ones are set to
    /// blend out.
    /// </summary>
    public void AnimationStart(CardAnimation animation)
    {
      Debug.Log(name + " " + animation.name + " started");

      lock(_animations)
      {
        _animations.Add(animation);

        if (_animations.Count > 1)
          AnimationInitBlending();
      }
    }

    /// <summary>
    /// Cuts every older animation short so that it ends within a blend window. The window is the
    /// newest animation's remaining time, capped at 0.5/6*1000 = 83.33 in the units RemainingTime
    /// returns. Example: the newest has 300 left, so the window is 83.33; an older one with 200
    /// left blends over 83.33 and has its duration reset to end 83.33 from now, while one with 50
    /// left blends over its own 50 and keeps its duration.
    /// </summary>
    private void AnimationInitBlending()
    {
      var last = _animations.Last();

      var longerThanMeDuration = last.RemainingTime();
      longerThanMeDuration = System.Math.Min(longerThanMeDuration, 0.5f / 6f * 1000f);

      foreach (var anterior in _animations)
      {
        if (anterior == last) continue;

        var previousRemainingTime = anterior.RemainingTime();

        if (anterior.RemainingTime() > longerThanMeDuration)
        {
          anterior.blendingDurationTime = longerThanMeDuration;
          anterior.blendingElapsedTime = 0;
          anterior.durationTime = anterior.elapsedTime + longerThanMeDuration;
        }
        else
        {
          anterior.blendingDurationTime = previousRemainingTime;
          anterior.blendingElapsedTime = 0;
        }
      }
    }

    /// <summary>
    /// Writes one property of the view from the differences flagged for it. Every difference but
    /// the last is multiplied by zero, so only the most recently started animation that drives the
    /// property is applied; a difference is target minus current, so adding it lands exactly on
    /// that target. Example: current holder x is 5 and diffs 2 and 3 are flagged, giving 5 + 0*2 +
    /// 1*3 = 8.
    /// </summary>
    private void AnimateProperty(CardAnimationState.Property property)
    {
      List<float> weights = new List<float>();
      List<string> names = new List<string>();
      
      switch (property)
      {
        case CardAnimationState.Property.ViewPosition:
        {
          var data = new List<Vector3>();

          for (var i = 0; i < _animationDiffs.Count; i++)
          {
            var s = _animationDiffs[i];
            
            if (s.targetViewPosition.Item1)
            {
              data.Add(s.targetViewPosition.Item2);
              weights.Add(s.weight);
              names.Add(s.name);
            }
          }

          // No animation drives this property, so the view is left untouched.
          if (data.Count == 0) return;

          for (var i = 0; i < data.Count; i++)
          {
            var last = i == data.Count - 1;
            View.transform.position += data[i] * (last ? 1f : 0f);
          }

          break;
        }
          
        case CardAnimationState.Property.HolderPosition:
        {
          var data = new List<Vector3>();

          for (var i = 0; i < _animationDiffs.Count; i++)
          {
            var s = _animationDiffs[i];
            
            if (s.targetHolderPosition.Item1)
            {
              data.Add(s.targetHolderPosition.Item2);
              weights.Add(s.weight);
              names.Add(s.name);
            }
          }

          if (data.Count == 0) return;

          for (var i = 0; i < data.Count; i++)
          {
            var last = i == data.Count - 1;
            View.viewHolder.localPosition += data[i] * (last ? 1f : 0f);
          }

          break;
        }

        case CardAnimationState.Property.Rotation:
        {
          var data = new List<Vector3>();

          for (var i = 0; i < _animationDiffs.Count; i++)
          {
            var s = _animationDiffs[i];
            
            if (s.targetRotation.Item1)
            {
              data.Add(s.targetRotation.Item2);
              weights.Add(s.weight);
              names.Add(s.name);
            }
          }

          if (data.Count == 0) return;

          for (var i = 0; i < data.Count; i++)
          {
            var last = i == data.Count - 1;
            View.viewHolder.localEulerAngles += data[i] * (last ? 1f : 0f);
          }

          break;
        }

        case CardAnimationState.Property.Scale:
        {
          var data = new List<Vector3>();

          for (var i = 0; i < _animationDiffs.Count; i++)
          {
            var s = _animationDiffs[i];
            
            if (s.targetScale.Item1)
            {
              data.Add(s.targetScale.Item2);
              weights.Add(s.weight);
              names.Add(s.name);
            }
          }
          
          if (data.Count == 0) return;

          for (var i = 0; i < data.Count; i++)
          {
            var last = i == data.Count - 1;

            var viewHolder = View.viewHolder;
            
            View.SetViewHolderScale(viewHolder.localScale + data[i] * (last ? 1f : 0f));
          }

          break;
        }

        case CardAnimationState.Property.CardOpacity:
        {
          var data = new List<float>();

          for (var i = 0; i < _animationDiffs.Count; i++)
          {
            var s = _animationDiffs[i];
            
            if (s.targetCardOpacity.Item1)
            {
              data.Add(s.targetCardOpacity.Item2);
              weights.Add(s.weight);
              names.Add(s.name);
            }
          }
          
          if (data.Count == 0) return;

          // Opacity starts from the front side's alpha, the same value the snapshot subtracted,
          // and the total is written to both sides.
          float newValue = View.frontSide.alpha;
          
          for (var i = 0; i < data.Count; i++)
          {
            var last = i == data.Count - 1;
            newValue += data[i] * (last ? 1f : 0f);
          }
          
          View.SetBothSidesAlpha(newValue);
          
          break;
        }

        default:
          throw new ArgumentOutOfRangeException(nameof(property), property, null);
      }
    }

    /// <summary>
    /// The view snapshot is taken once, before any property is written, so every difference is
    /// measured from the same pose. Animate is called once per animation per frame with deltaTime.
    /// </summary>
    private void AnimationsUpdate(float deltaTime)
    {
      if (_animations.Count == 0) return;

      _animationStates = _animations
        .Select(animation => animation.Animate(deltaTime)).ToList();
      
      _animationDiffs.Clear();

      var viewState = new CardAnimationState(View);

      // With a single state its weight is not copied, so the difference keeps the default weight
      // of 1; with several states, each difference carries its state's weight.
      if (_animationStates.Count() == 1)
        _animationDiffs.Add(_animationStates.First() - viewState);
      
      else
        foreach (var state in _animationStates)
        {
          var result = state - viewState;
          result.weight = state.weight;
          _animationDiffs.Add(result);
        }

      AnimateProperty(CardAnimationState.Property.ViewPosition);
      AnimateProperty(CardAnimationState.Property.HolderPosition);
      AnimateProperty(CardAnimationState.Property.Rotation);
      AnimateProperty(CardAnimationState.Property.Scale);
      AnimateProperty(CardAnimationState.Property.CardOpacity);
      
      for (var i = 0; i < _animations.Count(); i++)
      {
        var animation = _animations[i];
        
        if (animation.RemainingTime() > 0) continue;
        
        // Removing the animation and stepping i back keeps the loop on the element that slid into
        // this index. Removal happens before the callback, so the callback sees a list without
        // this animation.
        _animations.Remove(animation);
        i--;
          
        animation.callback?.Invoke();
        
        Debug.Log(name + " " + animation.name + " finished");
        Debug.Log(new CardAnimationState(View));
      }
    }

    public CardInstanceView ObtainView()
    {
      return View;
    }

    public void OnSubmitSubscribe(CardClicked listener)
    {
      OnSubmitEvent += listener;
    }

    public void OnSubmitUnsubscribe(CardClicked listener)
    {
      OnSubmitEvent -= listener;
    }

    public void OnSelectionChangedSubscribe(CardSelectionChange listener)
    {
      OnSelectionChangedEvent += listener;
    }

    public void OnSelectionChangedUnsubscribe(CardSelectionChange listener)
    {
      OnSelectionChangedEvent -= listener;
    }

    /// <summary>
    /// Item components on a child named Queue, or null when there is no such child.
    /// </summary>
    public Item[] Queue()
    {
      var queueTransform = transform.Find("Queue");
      return queueTransform == null ? null : queueTransform.GetComponents<Item>();
    }

    /// <summary>
    /// Stats are reset from baseState first, then the queue walker and the update-modifiers queue
    /// run, and the view refreshes only after both.
    /// </summary>
    public void UpdateModifiers(CardsBaseState baseState)
    {
      ObtainStats().ResetModifiers(baseState);

      _queueWalker.Iterate(baseState);

      updateModifiersQueue.Execute(null, null);

      View.UpdateView();
    }

    /// <summary>
    /// Returns null when no intent prefab is set. The tooltip is moved under a separate parent,
    /// keeping its local values, and is shown at once.
    /// </summary>
    public IntentControl GenerateIntent(Transform indicatorsGroupTransform, Transform indicatorsTooltipsParent)
    {
      if (intentPrefab == null)
        return null;

      var intentControl = Instantiate(intentPrefab, indicatorsGroupTransform);
      intentControl.tooltip.transform.SetParent(indicatorsTooltipsParent, false);
      intentControl.tooltip.OnHover(true);

      return intentControl;
    }

    public bool HasActiveAbility()
    {
      return ObtainStats().ModifiersOfType<CardInstanceStats.CardStatsModifier>()
        .Any(modifier => modifier.Ability);
    }

    /// <summary>
    /// Translation key; a cardId of "strike" gives "cards.instances.strike.title".
    /// </summary>
    public string TitleId()
    {
      return "cards.instances." + cardId + ".title";
    }

    public string TranslatedTitle()
    {
      return I18n.translation.ById(TitleId());
    }

    public override string ToString()
    {
      return $"Card - {name} - {cardId} | {Model}";
    }

    /// <summary>
    /// Creates a fresh instance of the definition prefab, or of this card when prefab is null, and
    /// carries over only owner, deck id and card usage. The copy's prefab is set to this card's
    /// prefab, so copies of copies point to the same definition.
    /// </summary>
    public CardInstanceControl CleanCopy(Transform parent)
    {
      var deckId = ObtainStats().deckId;

      var clean = Instantiate(prefab == null ? this : prefab, parent, false);
      clean.AfterInstantiate(prefab);
      clean.SetOwner(Model.owner);
      var cleanStats = clean.ObtainStats();
      cleanStats.deckId = deckId;
      cleanStats.cardUsage = ObtainStats().cardUsage;
      
      return clean;
    }

    public void AfterInstantiate(CardInstanceControl definitionCardPrefab)
    {
      prefab = definitionCardPrefab;
    }

    /// <summary>
    /// Starts from the item's HP damage and returns it unchanged when the item opts out of
    /// modifiers. Otherwise the modifiers apply in list order, each one getting the unmodified HP
    /// damage and the running total. With two modifiers, the second works on the first's output
    /// while both see the same base.
    /// </summary>
    public int CalculateHitDamage
      ( DamageItem damageItem
      , CombatPlayerControl attacker
      , CombatPlayerControl target
      , List<CardInstanceStats.DamageModifier> modifiers
      )
    {
      var damage = damageItem.DamageHp();
      
      if (!damageItem.UseDamageModifier())
      {
        return damage;
      }

      foreach (var damageModifier in modifiers)
        damage = damageModifier.Apply(attacker, target, damageItem.DamageHp(), damage);

      return damage;
    }

    void Update()
    {
      AnimationsUpdate(Time.deltaTime);
    }

    public ISelectorItem.ActivationMode GetActivationMode()
    {
      return GetInitSelectorItem().GetActivationMode();
    }

    /// <summary>
    /// Assumes a Queue child whose first Item implements ISelectorItem; otherwise the lookup or the
    /// cast throws.
    /// </summary>
    public ISelectorItem GetInitSelectorItem()
    {
      return (ISelectorItem)Queue()[0];
    }

    /// <summary>
    /// Hovering selects the card's view in the EventSystem, but only when the card is enabled, not
    /// activated and its selectable is interactable.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
      if (!isActiveAndEnabled)
        return;
      
      if (ObtainStats().activated)
        return;
      
      if (ObtainView().selectable.interactable)
        EventSystem.current.SetSelectedGameObject(ObtainView().gameObject);
    }
    
    /// <summary>
    /// Clears the selection only when this card's view holds it; with a gamepad on, the selection
    /// is kept.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
      if (!isActiveAndEnabled)
        return;

      if (ObtainStats().activated)
        return;
      
      var selectedGameObject = EventSystem.current.currentSelectedGameObject == ObtainView().gameObject;
      var gamepadOn = MainControl.IsGamepadOn();
      if (selectedGameObject && !gamepadOn) EventSystem.current.SetSelectedGameObject(null);
    }
  }
}
