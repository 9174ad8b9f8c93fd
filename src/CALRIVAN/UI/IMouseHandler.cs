/*
 * Contract for objects told when the mouse enters or leaves them.
 */
namespace CALRIVAN.UI
{
    public interface IMouseHandler
    {
        void OnMouseEnter();

        void OnMouseExit();
    }
}
