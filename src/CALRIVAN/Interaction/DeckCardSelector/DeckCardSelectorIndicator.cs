/*
 * Inspector references for one card-type indicator: the empty or full box, its icon image and the
 * icon set.
 */
using Agents.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace CALRIVAN.Interaction.DeckCardSelector
{
  public class DeckCardSelectorIndicator : MonoBehaviour
  {
    public ScriptableObjects.CardTypeIcons cardTypeIcons;
    public BoxIndicator boxIndicator;
    public Image iconImage;
  }
}
