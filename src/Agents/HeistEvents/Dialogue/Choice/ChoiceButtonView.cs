/*
 * Shows a dialogue choice's label by writing it into the assigned TextMeshPro text.
 */
using TMPro;

namespace Agents.HeistEvents.Dialogue.Choice
{
    public class ChoiceButtonView : CALRIVAN.Generics.View<
        ChoiceButtonControl>
    {
        public TextMeshProUGUI textTMP;

        public void SetText(string choiceText)
        {
            textTMP.text = choiceText;
        }
    }
}
