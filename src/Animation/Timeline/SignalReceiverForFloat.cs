/*
 * Receives float emitters and passes their parameter to the matching events.
 */
namespace Animation.Timeline
{
    public class SignalReceiverForFloat : ParameterizedReceiver<float> { }
}
