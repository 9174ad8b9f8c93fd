/*
 * Styles a dialogue speech bubble. It picks the background and border sprites mapped to the
 * actor's colour in two inspector-filled dictionaries, then passes the text id to the Translate
 * component.
 */
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Agents.HeistEvents.Dialogue.Actor;
using Agents.UI.Components;

namespace Agents.HeistEvents.Dialogue.Text
{
    public class TextBubbleView : CALRIVAN.Generics.View<
        TextBubbleControl>
    {
        public Translate textTranslate;
        public Image backgroudImage;
        public Image borderImage;
        public GenericDictionary<ActorColor, Sprite> backgrounds = new();
        public GenericDictionary<ActorColor, Sprite> borders = new();

        public void SetProperties(ActorColor color, ActorSide side, string textId)
        {
            backgroudImage.sprite = backgrounds[color];
            borderImage.sprite = borders[color];
            textTranslate.SetTextId(textId);
        }
    }
}
