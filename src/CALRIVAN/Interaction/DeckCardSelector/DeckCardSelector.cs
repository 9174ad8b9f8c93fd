/*
 * Lets a player pick cards from a combat deck, at most one per configured card type, or picks them
 * automatically. SetSelection stores a setup that StartSelection reads. Automatic setups take
 * cards from the front of each target player's deck and confirm at once. Manual setups build one
 * indicator per type and one slot per deck card, sorted by TitleId, and then show the picker.
 * ConfirmSelection invokes the selection event, FinishSelection hides the UI, and Clear destroys
 * the slots and indicators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.UI.Components;
using CALRIVAN.Generics;
using CALRIVAN.Interaction.DeckCardSelector;
using AlvoNia.Agents.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CALRIVAN.Interaction.DeckCardSelector
{
  public class DeckCardSelector : BaseSelector<Agents.HeistEvents.Combat.CombatControl,
    Agents.HeistEvents.Combat.CombatState>
  {
    /// <summary>
    /// One selectable card type. StartSelection fills its indicator and slots, and
    /// ToggleCardSelection walks the slots to update every slot of the type together.
    /// </summary>
    [Serializable]
    public class SelectionType
    {
      public CardInstanceStats.CardType cardType;
      public DeckCardSelectorIndicator indicator;
      public List<DeckCardSelectorSlot> slots = new List<DeckCardSelectorSlot>();
    }

    public enum Kind
    {
      TYPE,
      SIZE
    }

    public enum Cardinality
    {
      NONE,
      ONE,
      ALL,
      SIZE
    }

    /// <summary>
    /// Kind.TYPE works only for manual selection and Kind.SIZE only for automatic selection; size
    /// caps how many cards each target deck adds to an automatic selection.
    /// </summary>
    public class SelectionSetup
    {
      public Kind kind;
      public Cardinality cardinality;
      public int size;
      public bool automatic;
      public SelectionType[] cardTypes;
    }

    public TMPro.TextMeshProUGUI titleTMP;

    public Agents.UI.Components.HGButton confirmButton;
    public DeckCardSelectorSlot cardSlotPrefab;
    public DeckCardSelectorIndicator indicatorPrefab;
    public ScrollRect scrollView;
    public HorizontalLayoutGroup indicatorsGroup;

    private AlvoNia.GamepadLayout.GamepadBarState _gamepadBarState;
    List<DeckCardSelectorSlot> cardSlots = new List<DeckCardSelectorSlot>();
    private SelectionSetup _setup;
    /// <summary>
    /// Holds the deck's own card controls, not the visible copies shown in the slots.
    /// </summary>
    public List<CardInstanceControl> selectedCards = new List<CardInstanceControl>();

    /// <summary>
    /// The gamepad hint bar state is built once here; UpdateInputViews adds or removes it as the
    /// control scheme changes.
    /// </summary>
    public override void Awake()
    {
      base.Awake();
      GetComponent<Canvas>().worldCamera = MainControl.mainCamera;
      _gamepadBarState = new AlvoNia.GamepadLayout.GamepadBarState();
      _gamepadBarState.Add("Cards/SelectorConfirm", "deck_card_selector_confirm",
        AlvoNia.GamepadLayout.Side.Right, true);
      _gamepadBarState.Add("UI/Cancel", "deck_card_selector_clear",
        AlvoNia.GamepadLayout.Side.Right, true);
      _gamepadBarState.Add("UI/Navigate", "common_navigate", AlvoNia.GamepadLayout.Side.Right, true);
      _gamepadBarState.Add("UI/Submit", "common_select", AlvoNia.GamepadLayout.Side.Right, true);
    }

    /// <summary>
    /// Input handlers are subscribed only while resumed, and they also check _selecting.
    /// </summary>
    public override void OnResume(ScreenControl.ScreenResult result = null)
    {
      base.OnResume(result);
      MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
      InputActions().FindAction("Cards/SelectorClear").performed += OnSelectorClear;
      InputActions().FindAction("Cards/SelectorConfirm").performed += OnSelectorConfirm;
    }

    public override void OnPause()
    {
      base.OnPause();
      MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
      InputActions().FindAction("Cards/SelectorClear").performed -= OnSelectorClear;
      InputActions().FindAction("Cards/SelectorConfirm").performed -= OnSelectorConfirm;
    }

    public void SetSelection(SelectionSetup setup)
    {
      _setup = setup;
    }

    public override void StartSelection(ISelector.SelectionEvent selectionEvent)
    {
      base.StartSelection(selectionEvent);

      // Earlier picks are dropped before every selection, automatic ones included.
      selectedCards.Clear();

      if (_setup.automatic)
      {
        AutomaticSelection();
        return;
      }

      // A manual SIZE setup throws here, before any UI is built.
      if (_setup.kind == Kind.SIZE)
      {
        throw new NotImplementedException("This type of configuration is not yet supported");
      }

      // Prepare indicators
      foreach (var selectionType in _setup.cardTypes)
      {
        // Each configured type gets an indicator that starts empty and shows the type's icon. The
        // indicator is stored on the SelectionType so ToggleCardSelection can update it.
        var indicator = Instantiate(indicatorPrefab, indicatorsGroup.transform);
        selectionType.indicator = indicator;
        indicator.boxIndicator.SetState(BoxIndicator.State.Empty);
        indicator.iconImage.sprite = indicator.cardTypeIcons.sprites[selectionType.cardType];
      }

      // Get deck's current cards
      var cards = CurrentCards();
      // Case-insensitive TitleId order fixes the order of the slots on screen; List.Sort is
      // unstable, so equal titles have no guaranteed order.
      cards.Sort((card1, card2) => string.Compare(card1.TitleId(), card2.TitleId(),
        StringComparison.CurrentCultureIgnoreCase));

      // Prepare slots
      foreach (var card in cards)
      {
        var slotInstance = Instantiate(cardSlotPrefab, scrollView.content);
        cardSlots.Add(slotInstance);
        slotInstance.SetCard(card);
        var cardStats = card.ObtainStats();
        // Gives null for a card whose type has no SelectionType, which makes the slot Unavailable
        // below. If a type is listed twice, only its first entry gets slots.
        var selectionType = 
          _setup.cardTypes.FirstOrDefault(selectionType => selectionType.cardType == cardStats.type);
        slotInstance.visibleCard.SetInteractable(false);
        CardInstanceView view = slotInstance.visibleCard.ObtainView();
        view.ScrollRectParent(scrollView.viewport);

        slotInstance.innerSlot.OnSelected.AddListener(() =>
        {
          slotInstance.visibleCard.ObtainView().ToggleTooltip(true);

          if (MainControl.MainPlayerInput().currentControlScheme == "Gamepad")
            ScrollViewFocusFunctions.FocusOnItem(scrollView, slotInstance.transform as RectTransform);
        });
        slotInstance.innerSlot.OnDeselected.AddListener(() => { slotInstance.visibleCard.ObtainView().ToggleTooltip(false); });
        slotInstance.innerSlot.OnSubmitted.AddListener(() => { ToggleCardSelection(slotInstance); });
        slotInstance.innerSlot.OnLeftClick.AddListener(() => { ToggleCardSelection(slotInstance); });
        if (selectionType != null)
        {
          selectionType.slots.Add(slotInstance);
          slotInstance.SetState(DeckCardSelectorSlot.State.Available);
        }
        else
        {
          slotInstance.SetState(DeckCardSelectorSlot.State.Unavailable);
        }
      }

      // Start selection
      RootModel.currentPlayer.GetComponent<Agents.HeistEvents.Combat.Players.CombatPlayerControl>()
        .DeckCardSelection();
      // The current player has just been switched into deck card selection; showing the picker
      // also refreshes the input views for the active scheme.
      ShowPickerUI();
    }

    public override void FinishSelection(ISelector.SelectionEvent selectionEvent)
    {
      SelectionCompleteUnsubscribe(selectionEvent);
      HidePickerUI();
    }

    public override void Clear()
    {
      foreach (DeckCardSelectorSlot slot in cardSlots)
      {
        slot.ClearCard();
        Destroy(slot.gameObject);
      }

      cardSlots.Clear();

      // no more card selection types
      _setup.cardTypes = new List<SelectionType>().ToArray();

      // clear indicators
      foreach (Transform t in indicatorsGroup.transform)
        Destroy(t.gameObject);

      _selecting = false;
    }

    /// <summary>
    /// Keeps at most one selected card per type. Picking an Available or SelectionComplete slot
    /// deselects any Selected slot of that type, marks the other slots SelectionComplete and
    /// selects the picked one. Picking the Selected slot returns every slot of the type to
    /// Available. Example with slots A, B, C of one type: clicking B selects B and dims A and C;
    /// clicking A deselects B, dims B and C and selects A; clicking A again frees all three.
    /// </summary>
    private void ToggleCardSelection(DeckCardSelectorSlot slot)
    {
      var cardStats = slot.originalCard.ObtainStats();
      var selectionType = _setup.cardTypes.FirstOrDefault(
        selectionType => selectionType.cardType == cardStats.type);

      // Cards whose type has no SelectionType are ignored, which covers the Unavailable slots.
      if (selectionType == null) return;

      switch (slot.state)
      {
        case DeckCardSelectorSlot.State.Available:
        case DeckCardSelectorSlot.State.SelectionComplete:
          foreach (DeckCardSelectorSlot selectionSlot in selectionType.slots)
          {
            if (selectionSlot.originalCard.ObtainStats().type == cardStats.type)
            {
              if (selectionSlot.state == DeckCardSelectorSlot.State.Selected)
                DeselectCard(selectionSlot);

              // The clicked slot is skipped here so that SelectCard below sets it, after any
              // earlier pick of its type has left selectedCards.
              if (selectionSlot == slot)
                continue;
              selectionSlot.SetState(DeckCardSelectorSlot.State.SelectionComplete);
            }
          }

          selectionType.indicator.boxIndicator.SetState(BoxIndicator.State.Full);
          SelectCard(slot);
          break;

        case DeckCardSelectorSlot.State.Selected:
          foreach (DeckCardSelectorSlot selectionSlot in selectionType.slots)
          {
            if (selectionSlot.originalCard.ObtainStats().type == cardStats.type)
              selectionSlot.SetState(DeckCardSelectorSlot.State.Available);
          }

          selectionType.indicator.boxIndicator.SetState(BoxIndicator.State.Empty);
          DeselectCard(slot);
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void SelectCard(DeckCardSelectorSlot slot)
    {
      slot.SetState(DeckCardSelectorSlot.State.Selected);
      selectedCards.Add(slot.originalCard);
    }

    private void DeselectCard(DeckCardSelectorSlot slot)
    {
      slot.SetState(DeckCardSelectorSlot.State.Available);
      // Remove deletes only the first matching entry; that is enough because SelectCard is never
      // reached for a slot that is already Selected.
      selectedCards.Remove(slot.originalCard);
    }

    /// <summary>
    /// Accepts only Kind.TYPE and exactly one target player; the cards come from that player's deck
    /// cast to CombatDeckControl.
    /// </summary>
    private Agents.HeistEvents.Combat.Table.Deck.CombatDeckControl CurrentDeck()
    {
      if (_setup.kind != Kind.TYPE)
        throw new ArgumentException("Wrong kind of selection!");

      var targetPlayers = TargetPlayers();
      if (targetPlayers.Count != 1)
        throw new ArgumentException("Wrong number of target players - check queue!");

      return targetPlayers.First() // There will only be one :)
        .CardsControl()
        .Deck() as Agents.HeistEvents.Combat.Table.Deck.CombatDeckControl;
    }

    private List<CardInstanceControl> CurrentCards()
    {
      return CurrentDeck().Cards();
    }

    /// <summary>
    /// Uses the players of the last CombatPlayersModifier among the queue handler's modifiers; Last
    /// throws InvalidOperationException if there is none.
    /// </summary>
    private List<Agents.HeistEvents.Combat.Players.CombatPlayerControl> TargetPlayers()
    {
      var lastPlayersModifier = RootModel
        .QueueHandler()
        .queueModifiers
        .OfType<CardInstanceStats.CombatPlayersModifier>()
        .Last();
      var targetPlayers = lastPlayersModifier.players;
      return targetPlayers;
    }

    /// <summary>
    /// Shows the picker by activating every direct child of this object, then refreshes the input
    /// hints.
    /// </summary>
    private void ShowPickerUI()
    {
      foreach (Transform child in transform)
      {
        child.gameObject.SetActive(true);
      }

      UpdateInputViews();
    }

    private void HidePickerUI()
    {
      foreach (Transform child in transform)
      {
        child.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Subscribed while resumed, but acts only while a selection is in progress.
    /// </summary>
    private void OnControlsChanged(UnityEngine.InputSystem.PlayerInput playerInput)
    {
      if (!_selecting) return;
      UpdateInputViews();
    }

    private void OnSelectorClear(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
      if (!_selecting) return;

      // Toggling a Selected slot resets every slot of its type, so one pass clears the pick of
      // every type.
      foreach (DeckCardSelectorSlot slot in cardSlots)
      {
        if (slot.state == DeckCardSelectorSlot.State.Selected)
        {
          ToggleCardSelection(slot);
        }
      }
    }

    private void OnSelectorConfirm(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
      if (!_selecting) return;
      ConfirmSelection();
    }

    private void UpdateInputViews()
    {
      // Gamepad hides the confirm button, focuses the first slot if nothing is focused and shows
      // the hint bar. Keyboard and mouse show the button and remove the hint bar. Any other scheme
      // throws.
      switch (MainControl.MainPlayerInput().currentControlScheme)
      {
        case "Gamepad":
          confirmButton.Hide();

          if (EventSystem.current.currentSelectedGameObject == null && cardSlots.Count > 0)
            RootControl.SetSelected(cardSlots.First().gameObject);

          RootControl.GetGamepadLayout().AddState(_gamepadBarState);
          break;
        case "Keyboard&Mouse":
          confirmButton.Show();

          RootControl.GetGamepadLayout().RemoveState(_gamepadBarState);
          break;
        default:
          throw new InvalidCastException();
      }
    }

    /// <summary>
    /// Clearing _selecting before the event is invoked makes the input handlers ignore further
    /// presses from this point on.
    /// </summary>
    public void ConfirmSelection()
    {
      _selecting = false;
      _selectionEvent?.Invoke();
    }

    /// <summary>
    /// Each target player adds up to size cards from the front of their deck, in deck order.
    /// Example: size 2 with players holding 5 and 1 cards selects 2 + 1 = 3 cards, then confirms
    /// without showing any UI.
    /// </summary>
    public void AutomaticSelection()
    {
      if (_setup.kind == Kind.TYPE)
      {
        throw new NotImplementedException("This type of configuration is not yet supported");
      }

      // add first N cards to selected cards

      // Get deck's current cards
      var players = TargetPlayers();

      foreach (var player in players)
      {
        var deck = player.CardsControl().Deck();
        List<CardInstanceControl> cards = deck.Cards();
        for (var i = 0; i < _setup.size && i < cards.Count; i++)
        {
          selectedCards.Add(cards[i]);
        }
      }

      ConfirmSelection();
    }
  }
}
