/*
 * Objective classification: none, primary, secondary or undetermined.
 */
namespace CALRIVAN.Serialization
{
    public enum ObjectiveType
    {
        None,
        Primary,
        Secondary,
        Undetermined
    }
}
