/*
 * The string form of ParameterizedEmitter; SignalReceiverForString receives its notifications.
 */
namespace Animation.Timeline
{
    public class SignalEmitterWithString : ParameterizedEmitter<string> { }
}
