/*
 * Abstract base view for hands; it adds nothing to CardView.
 */
namespace Agents.Common.Cards
{
    public abstract class HandView : CardView
    {
    }
}
