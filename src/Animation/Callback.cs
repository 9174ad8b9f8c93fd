/*
 * Holds one parameterless delegate to fire later; invoking with none set does nothing.
 */
namespace Animation
{
    public class Callback
    {
        public delegate void CallbackEvent();
        event CallbackEvent CallbackDelegate;

        public Callback(CallbackEvent callbackDelegate) { CallbackDelegate = callbackDelegate; }
        public void Invoke() { CallbackDelegate?.Invoke(); }
    }
}
