/*
 * Receives string emitters and passes their parameter to the matching events.
 */
namespace Animation.Timeline
{
    public class SignalReceiverForString : ParameterizedReceiver<string> { }
}
