/*
 * Contract that only declares a nested void selection callback type with no arguments.
 */
namespace CALRIVAN.Interaction
{
    public interface ISelector
    {
        delegate void SelectionEvent();
    }
}
