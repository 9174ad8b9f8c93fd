/*
 * Receives bool emitters and passes their parameter to the matching events.
 */
namespace Animation.Timeline
{
    public class SignalReceiverForBool : ParameterizedReceiver<bool> { }
}
