/*
 * Shows a read-only view of a side's deck and garbage piles. Counts go into two text fields, and
 * each card appears as a non-interactive copy placed in a grid. Show and Hide fade the whole panel
 * and switch its input through the CanvasGroup.
 */
using UnityEngine;
using TMPro;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.UI.Components;
using UnityEngine.UI;

namespace Agents.HeistEvents.Combat.DeckScreen
{
    public class DeckScreenView : CALRIVAN.Generics.View<DeckScreenControl>
    {
        public enum Tab
        {
            Garbage,
            Deck,
        }

//unity links***************************************
        public Transform deckGrid;
        public Transform garbageGrid;

        public TextMeshProUGUI deckCount;
        public TextMeshProUGUI garbageCount;
        public Nameplate characterClass;
        public TextMeshProUGUI characterClassTMP;
        public CanvasGroup canvasGroup;
        public Vector3 cardScale;


        public void InitCounters(int deckCardsCount, int garbageCardsCount)
        {
            deckCount.text = deckCardsCount.ToString();
            garbageCount.text = garbageCardsCount.ToString();
        }

        //controller methods---------------------------------
        
        public CardInstanceControl InitCard(CardInstanceControl card, Transform parent)
        {
            // Clones the card under this view, then reparents it with worldPositionStays false so
            // the copy takes local values in the grid. Owner and cardUsage are copied, and the
            // copy is docked at zero, has no glow and cannot be interacted with.
            var cardControl = card.CleanCopy(this.transform);
            cardControl.transform.SetParent(parent, false);
            cardControl.SetOwner(card.ObtainStats().owner);
            cardControl.ObtainStats().cardUsage = card.ObtainStats().cardUsage;
            cardControl.ObtainView().SetScale(cardScale);
            cardControl.ObtainView().SetDockedPosition(Vector3.zero, Vector3.zero, Vector3.zero, false);
            cardControl.ObtainView().SetGlowColor(CardInstanceView.GlowColor.None);
            cardControl.SetInteractable(false);

            return cardControl;
        }

        public void Show(Tab initialTab)
        {   
            // Alpha, interactable and blocksRaycasts change together, so a hidden panel neither
            // shows nor catches clicks.
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }

        public void Hide()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        public void SetCharacterClass(string characterClass)
        {
            // Lowercases the class name into a text key, for example Rogue gives
            // ui.deck_inspect.labels.rogue_title.
            this.characterClass.SetTextId($"ui.deck_inspect.labels.{characterClass.ToLower()}_title");
        }
    }
}
