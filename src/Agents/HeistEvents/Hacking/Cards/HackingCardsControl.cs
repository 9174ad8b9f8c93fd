/*
 * Card control for hacking that binds the generic card control to the hacking types and adds
 * nothing.
 */
using Agents.Common;
using Agents.Common.Cards;
using CALRIVAN.Generics;
using UnityEngine.EventSystems;

namespace Agents.HeistEvents.Hacking.Cards
{
  public class HackingCardsControl : CardsControl<HackingControl, HackingState, Model, View>
  {
  }
}
