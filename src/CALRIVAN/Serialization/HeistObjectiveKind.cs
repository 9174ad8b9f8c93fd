/*
 * Objective categories: none, main or optional.
 */
namespace CALRIVAN.Serialization
{
    public enum HeistObjectiveKind
    {
        None,
        Main,
        Optional
    }
}
