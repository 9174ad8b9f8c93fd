/*
 * A clickable dialogue choice. Init stores its id and label and shows the label, and a pointer
 * click passes the id to the owning DialogueControl through SelectChoice.
 */
using UnityEngine.EventSystems;

namespace Agents.HeistEvents.Dialogue.Choice
{
    public class ChoiceButtonControl : CALRIVAN.Generics.ChildControl<
        DialogueControl,
        CALRIVAN.Generics.Model,
        CALRIVAN.Generics.Model,
        ChoiceButtonView>,
        IPointerClickHandler
    {
        public string choiceId;
        public string choiceText;

        public void Init(string newChoiceId, string newChoiceText)
        {
            choiceId = newChoiceId;
            choiceText = newChoiceText;
            View.SetText(choiceText);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            RootControl.SelectChoice(choiceId);
        }
    }
}
