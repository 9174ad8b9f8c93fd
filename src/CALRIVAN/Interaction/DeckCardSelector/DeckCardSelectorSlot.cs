/*
 * One card in the deck picker. It keeps the deck's card as originalCard and shows a small visible
 * copy made with CleanCopy. SetState records the state, shows the marker only when Selected and
 * dims the copy to half alpha when Unavailable or SelectionComplete.
 */
using System;
using Agents.Common.Cards.CardInstance;
using AlvoNia.Agents.Common;
using CALRIVAN.Generics;
using UnityEngine;

namespace CALRIVAN.Interaction.DeckCardSelector
{
  public class DeckCardSelectorSlot : Control
  {
    public enum State
    {
      Unavailable = 1,
      Available = 2,
      SelectionComplete = 3,
      Selected = 4
    }

    private static readonly float UnavailableAlpha = 0.5f;

    public CardInstanceControl originalCard;
    public CardInstanceControl visibleCard;

    public State state;

    public CardSlotControl innerSlot;
    public GameObject selectionMarker;

    public void SetCard(CardInstanceControl cardInstanceControl)
    {
      // Uses the CardSlotControl on this object, not the innerSlot field, to supply the pointer
      // the copy is created under.
      var innerSlot = GetComponent<CardSlotControl>();
      originalCard = cardInstanceControl;
      visibleCard = cardInstanceControl.CleanCopy(innerSlot.pointer);

      var cardView = visibleCard.ObtainView();
      cardView.canvas.overrideSorting = false;
      cardView.SetSizeSmall();
      cardView.Visibility(true); 
    }

    public void ClearCard()
    {
      Destroy(visibleCard);
      originalCard = null;
    }

    /// <summary>
    /// Example: SetState(Selected) shows selectionMarker and restores full alpha;
    /// SetState(SelectionComplete) hides the marker and sets alpha to 0.5.
    /// </summary>
    public void SetState(State newState)
    {
      state = newState;
      var cardView = visibleCard.ObtainView();
      
      selectionMarker.SetActive(state == State.Selected);

      switch (state)
      {
        case State.Unavailable:
          cardView.SetFrontAlpha(UnavailableAlpha);
          break;
        case State.Available:
          cardView.SetFrontAlpha(1);
          break;
        case State.SelectionComplete:
          cardView.SetFrontAlpha(UnavailableAlpha);
          break;
        case State.Selected:
          cardView.SetFrontAlpha(1);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
