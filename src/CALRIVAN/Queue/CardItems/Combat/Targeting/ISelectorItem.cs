/*
 * Targeting item contract that reports a static or mouse-following activation mode and confirms a
 * selection.
 */
namespace CALRIVAN.Queue.CardItems.Combat.Targeting
{
    public interface ISelectorItem
    {
        ActivationMode GetActivationMode();

        void Confirm();

        public enum ActivationMode
        {
            Static,
            MouseFollow,
        }
    }
}
