/*
 * Combat card view with no behaviour of its own beyond CALRIVAN.Generics.View.
 */
namespace Agents.HeistEvents.Combat.Players.Cards
{
    public class CardsView : CALRIVAN.Generics.View
    {
    }
}
