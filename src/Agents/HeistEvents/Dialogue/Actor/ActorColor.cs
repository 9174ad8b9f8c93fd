/*
 * Two-value colour choice for a dialogue actor: blue or red.
 */
namespace Agents.HeistEvents.Dialogue.Actor
{
    public enum ActorColor
    {
        Blue,
        Red
    }
}
