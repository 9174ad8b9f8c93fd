/*
 * Side a dialogue actor occupies: none, left or right.
 */
namespace Agents.HeistEvents.Dialogue.Actor
{
    public enum ActorSide
    {
        None,
        Left,
        Right
    }
}
