/*
 * Team choices for a heist; None is first, so it is the default value.
 */
namespace Logic.Heist
{
    public enum HeistTeam
    {
        None,
        TeamA,
        TeamB
    }
}
