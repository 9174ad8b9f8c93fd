/*
 * Passes a speech bubble's colour, side and text id straight to its view, which does all the
 * styling.
 */
namespace Agents.HeistEvents.Dialogue.Text
{
    public class TextBubbleControl : CALRIVAN.Generics.Control<
        CALRIVAN.Generics.Model,
        TextBubbleView>
    {
        public void SetProperties(Actor.ActorColor color, Actor.ActorSide side, string textId)
        {
            View.SetProperties(color, side, textId);
        }
    }
}
